/// <summary>
/// Thirteen commands: driving, full and half turns, and arm poses.
/// </summary>
public enum CommandType {Forward, Backward, ClockwiseFull, CounterFull, ClockwiseHalf, CounterHalf, ArmsDown, ArmsOut, ArmsForward, LeftArmOut, LeftArmUp, ArmsUp, LeftArmDown}

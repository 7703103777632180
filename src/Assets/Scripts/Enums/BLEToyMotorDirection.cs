/// <summary>
/// Spin direction for a motor: forward (0) or reverse (1).
/// </summary>
public enum BLEToyMotorDirection
{
	Forward,
	Reverse
}

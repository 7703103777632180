namespace CuriousToyCore;

// The arm cam's major positions (the low bits of a MOTOR_M1_GOTO word).
public enum BLEToyCamPosition
{
	ArmsDown,
	ArmsOut,
	ArmsForward,
	LeftArmOut,
	LeftArmUp,
	ArmsUp,
	LeftArmDown
}

/// <summary>
/// Selects which motor to drive: the arm cam, one wheel, or both.
/// </summary>
public enum BLEToyMotor
{
	ArmsCam,
	LeftWheel,
	RightWheel,
	BothWheels
}

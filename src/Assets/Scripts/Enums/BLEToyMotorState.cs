/// <summary>
/// Motor state: run it, brake it, or let it coast.
/// </summary>
public enum BLEToyMotorState
{
	Run,
	Brake,
	Coast
}

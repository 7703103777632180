/// <summary>
/// Log severity levels ranked by underlying value, Verbose 0 through Error 3.
/// </summary>
public enum BLEToyLogLevel
{
	Verbose,
	Debug,
	Warning,
	Error
}

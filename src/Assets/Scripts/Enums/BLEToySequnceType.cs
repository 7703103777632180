/// <summary>
/// Sequence channels: LED, motor, high level, two audio channels, queue.
/// </summary>
public enum BLEToySequenceType
{
	LED = 0,
	Motor = 1,
	HighLevel = 2,
	AudioChannel1 = 3,
	AudioChannel2 = 4,
	Queue = 5
}

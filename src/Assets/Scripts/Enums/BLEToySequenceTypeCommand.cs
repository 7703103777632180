/// <summary>
/// Sequence type codes: type index shifted left by SEQ_TYPE_SHIFT bits, e.g. Motor
/// 1&lt;&lt;10=1024.
/// </summary>
public enum BLEToySequenceTypeCommand
{
	SEQ_TYPE_SHIFT = 10,
	SEQ_TYPE_HL = 2048,
	SEQ_TYPE_LED = 0,
	SEQ_TYPE_MOTOR = 1024
}

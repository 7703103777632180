/*
 * Single-bit stop flags that can be OR-combined; All sets all eight bits.
 */
namespace CuriousToyCore;

public enum BLEToyStopSequenceFlag
{
	HLSequence = 1,
	LEDSequence = 2,
	MotorSequence = 4,
	Motor1 = 8,
	NOT_USED = 0x10,
	AudioPlayList = 0x20,
	Motor2 = 0x40,
	Motor3 = 0x80,
	All = 0xFF
}

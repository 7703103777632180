namespace CuriousToyCore;

// Which way the cam turns to reach a goto position.
public enum BLEToyCamDirection
{
	Closest
}

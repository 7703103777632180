// The game PlayDrawnLine is playing for: each steps the doll and ends its dance its own way.
public enum Activity
{
	ConnectTheDots,
	BlockCoding,
	FreeDraw
}

// A line y = m * x + b.
public struct lineEquation
{
	public float m;
	public float b;
}

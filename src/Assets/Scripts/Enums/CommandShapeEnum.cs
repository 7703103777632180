/// <summary>
/// Command shape options: any, none, round or hex.
/// </summary>
public enum CommandShape {any, none, round, hex}

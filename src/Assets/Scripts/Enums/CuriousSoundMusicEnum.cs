/// <summary>
/// Sound or music choices, holding only the single member All.
/// </summary>
public enum CuriousSoundMusic {All}

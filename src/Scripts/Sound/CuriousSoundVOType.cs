/// <summary>
/// Wraps a CuriousSound so a SetID extension can set its VO ID.
/// </summary>
public class CuriousSoundVOType
{
    public CuriousSound curiousSound;

    public CuriousSoundVOType(CuriousSound _curiousSound)
    {
        curiousSound = _curiousSound;
    }
}

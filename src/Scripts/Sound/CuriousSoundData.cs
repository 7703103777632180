// What CuriousSound is playing on each channel, and one link of a VO chain.
public class CuriousSoundMusicData
{
    /// <summary>
    /// Starts empty rather than null, so a channel that has played nothing still has a name string.
    /// </summary>
    public string filename = string.Empty;
    public CuriousSoundMusic set;

    public CuriousSoundMusicData() { }
    public CuriousSoundMusicData(string _filename, CuriousSoundMusic _set) { filename = _filename; set = _set; }
}

public class CuriousSoundSFXData
{
    public string filename = string.Empty;
    public CuriousSoundSFX set;

    public CuriousSoundSFXData() { }
    public CuriousSoundSFXData(string _filename, CuriousSoundSFX _set) { filename = _filename; set = _set; }
}

public class CuriousSoundVOData
{
    public string filename = string.Empty;
    public CuriousSoundVO set;

    public CuriousSoundVOData() { }
    public CuriousSoundVOData(string _filename, CuriousSoundVO _set) { filename = _filename; set = _set; }
}

/// <summary>
/// One link of a VO chain: the file, its VO set, and the volume and delay given for it; this class
/// stores them and applies neither.
/// </summary>
public class CuriousSoundVOChain
{
    public string filename;
    public CuriousSoundVO set;
    public float volume;
    public float delay;

    public CuriousSoundVOChain(string _filename, CuriousSoundVO _set, float _volume, float _delay)
    {
        filename = _filename; set = _set; volume = _volume; delay = _delay;
    }
}

using UnityEngine;

// CuriousSound's settings asset (Resources/CuriousSoundSettings): where the bundles live and which are localized.
public class CuriousSound_Settings : ScriptableObject
{
    public string BundleVersion;
    public string DefaultAudioPath;
    public string RootFolder;
    public string AudioMusicFolder;
    public string AudioSFXFolder;
    public string AudioVOFolder;
    public string AudioSharedFolder;
    public bool UseLocalizedMusic;
    public bool UseLocalizedSFX;
    public bool UseLocalizedVO;
    public string DownloadURL;
}

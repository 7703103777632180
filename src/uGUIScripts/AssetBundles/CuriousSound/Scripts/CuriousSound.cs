using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// A singleton audio manager. It holds one music source, one SFX source and one VO source, plus one
/// extra source for each looping SFX. Clips come from three asset bundles and are stored per set.
/// </summary>
public class CuriousSound : MonoBehaviour
{
    /// <summary>
    /// This is the last ID passed to PlaySoundOverride, and IsSoundIDPlaying compares against it.
    /// It is set even when that call fails.
    /// </summary>
    [HideInInspector]public string CurrentSFXID;
    /// <summary>
    /// For a chain this is the last filename; for a single VO it is that VO's filename. Both
    /// completion events receive it.
    /// </summary>
    [HideInInspector]public string CurrentVOID;

    [HideInInspector]public bool IsMusicMuted;
    [HideInInspector]public bool IsSFXMuted;
    [HideInInspector]public bool IsVOMuted;

    /// <summary>
    /// The outer key is the set path, e.g. "ui/menu". The inner key is the clip name without its
    /// extension. A stored clip may be null if LoadAsset found nothing at the built path.
    /// </summary>
    [HideInInspector]public Dictionary<string, Dictionary<string, AudioClip>> StoredMusicSets = new Dictionary<string, Dictionary<string, AudioClip>>();
    [HideInInspector]public Dictionary<string, Dictionary<string, AudioClip>> StoredSFXSets = new Dictionary<string, Dictionary<string, AudioClip>>();
    [HideInInspector]public Dictionary<string, Dictionary<string, AudioClip>> StoredVOSets = new Dictionary<string, Dictionary<string, AudioClip>>();

    AssetBundle BundleMusic = null;
    AssetBundle BundleSFX = null;
    AssetBundle BundleVO = null;
    CuriousSound_Settings Settings = null;
    string Platform;
    string MusicLanguage;
    string SFXLanguage;
    string VOLanguage;

    AudioMixer CuriousSoundMixer = null;

    AudioSource MusicSource = null;
    AudioSource SFXSource = null;
    AudioSource VOSource = null;

    CuriousSoundMusicData CurrentMusic = new CuriousSoundMusicData();

    CuriousSoundSFXData CurrentSFX = new CuriousSoundSFXData();
    /// <summary>
    /// The key is the set path joined to the filename. Each value is an AudioSource component on
    /// this GameObject, created by PlaySoundLooping.
    /// </summary>
    Dictionary<string, AudioSource> LoopingSources = new Dictionary<string, AudioSource>();

    CuriousSoundVOData CurrentVO = new CuriousSoundVOData();
    /// <summary>
    /// Null or empty means no chain is running. Otherwise the head entry is the clip that is
    /// playing or about to play.
    /// </summary>
    List<CuriousSoundVOChain> VOChain = null;

    bool isSetup = false;

    #region Events

    public event System.Action<string> OnVOComplete;                // Complete - id
    public event System.Action<string> OnVOChainComplete;           // Chain Complete - id

    public event System.Action<float> OnAssetBundleProgress;        // Asset Bundle - 0 to 1
    public event System.Action<bool> OnAssetBundleComplete;        // Asset Bundle - Success

    #endregion

    static CuriousSound _instance = null;

    #region MonoBehaviour

    //Create Singleton Instance
    public static CuriousSound instance
    {
        get
        {
            // Unity's == also treats a destroyed instance as null, so a fresh GameObject is built
            // if the old one was destroyed.
            if ( _instance == null )
            {
                GameObject obj = new GameObject( "Curious Sound" );
                // Kept across scene loads so the stored clips, sources and loaded bundles survive
                // scene changes.
                DontDestroyOnLoad( obj );
                _instance = obj.AddComponent<CuriousSound>();
                // Setup is called here directly instead of through Awake or Start, so the instance
                // is ready as soon as the getter returns.
                _instance.Setup();
            }

            return _instance;
        }
    }

    [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.AfterSceneLoad )]
    static void Load()
    {
        // This creates the instance once the first scene has loaded. The getter has already run
        // Setup, so this call returns at the isSetup check.
        instance.Setup();
    }

    void Setup()
    {
        // Guards against a second call adding another listener and three more sources and loading
        // the bundles again.
        if ( isSetup )
            return;

        isSetup = true;

        gameObject.AddComponent<AudioListener>();

        MusicSource = gameObject.AddComponent<AudioSource>();
        SFXSource = gameObject.AddComponent<AudioSource>();
        VOSource = gameObject.AddComponent<AudioSource>();

        //Setup Channels
        CuriousSoundMixer = Resources.Load("Mixers/CuriousSoundMixer") as AudioMixer;
        // FindMatchingGroups returns every group matching the path, and the first one is used. An
        // empty result throws here.
        MusicSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups( "Music" )[0];
        SFXSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups( "SFX" )[0];
        VOSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups( "VO" )[0];

        //Load Settings
        Settings = Resources.Load( "CuriousSoundSettings" ) as CuriousSound_Settings;

        // Every platform other than iPhone uses the Android bundles, including the editor and
        // desktop players.
        Platform = "Android";
        if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            Platform = "iOS";
        }
        else if ( Application.platform == RuntimePlatform.Android )
        {
            Platform = "Android";
        }

        // These read Settings, so they must run after it is loaded. They set the default language
        // that set loads put into asset paths until DownloadAssetBundle chooses another.
        SetMusicLanguageFallback();
        SetSFXLanguageFallback();
        SetVOLanguageFallback();

        // The first bundles are always the DefaultAudioPath ones from streaming assets, e.g.
        // AssetBundles/BundleVersion/Android/DefaultAudioPath_music. DownloadAssetBundle may later
        // swap in localized bundles.
        BundleMusic = AssetBundle.LoadFromFile( Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + Settings.DefaultAudioPath + "_music" );
        BundleSFX = AssetBundle.LoadFromFile( Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + Settings.DefaultAudioPath + "_sfx" );
        BundleVO = AssetBundle.LoadFromFile( Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + Settings.DefaultAudioPath + "_vo" );
    }

    void SetMusicLanguageFallback()
    {
        MusicLanguage = Settings.DefaultAudioPath;
    }

    void SetSFXLanguageFallback()
    {
        SFXLanguage = Settings.DefaultAudioPath;
    }

    void SetVOLanguageFallback()
    {
        VOLanguage = Settings.DefaultAudioPath;
    }

    void SetMusicLanguage()
    {
        MusicLanguage = Settings.DefaultAudioPath;

        //Set Music Language
        MusicLanguage = CuriousLocalization.GetLanguage( true );
    }

    void SetSFXLanguage()
    {
        SFXLanguage = Settings.DefaultAudioPath;

        //Set SFX Language
        SFXLanguage = CuriousLocalization.GetLanguage( true );
    }

    void SetVOLanguage()
    {
        VOLanguage = Settings.DefaultAudioPath;

        //Set VO Language
        VOLanguage = CuriousLocalization.GetLanguage( true );
    }

    #endregion

    #region Load/Unload Full Sets

    public void LoadAllMusic()
    {
        // The manifest is a text asset in the bundle, named after the lowercased music folder plus
        // "-manifest.txt". Each line has the form "set/path/file.ext", and everything before the
        // last "/" is the set path.
        TextAsset manifest = BundleMusic.LoadAsset<TextAsset>( Settings.AudioMusicFolder.ToLower() + "-manifest.txt" );
        // Trim works on the whole text, so a trailing newline does not leave an empty last entry.
        // Entries are separated by "\n" alone.
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            // Every line must contain a "/". Otherwise LastIndexOf returns -1 and Substring
            // throws. Example: "ui/menu/click.wav" gives "ui/menu".
            string fileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );
            // The set path becomes an enum name by turning "/" into "__", so "ui/menu" becomes
            // ui__menu. Enum.Parse throws if no member has that name.
            CuriousSoundMusic music = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), fileURL.Replace( "/", "__" ) );
            // This is called once per manifest line, so a set with five files is loaded five
            // times. After the first pass, LoadMusicSet finds every clip already stored and adds
            // nothing.
            LoadMusicSet( music );
        }
    }

    public void LoadAllSFX()
    {
        TextAsset manifest = BundleSFX.LoadAsset<TextAsset>( Settings.AudioSFXFolder.ToLower() + "-manifest.txt" );
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            string fileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );
            // Same line rules as LoadAllMusic, applied to the SFX manifest and the CuriousSoundSFX
            // names.
            CuriousSoundSFX sfx = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), fileURL.Replace( "/", "__" ) );
            LoadSFXSet( sfx );
        }
    }

    public void LoadAllVO()
    {
        TextAsset manifest = BundleVO.LoadAsset<TextAsset>( Settings.AudioVOFolder.ToLower() + "-manifest.txt" );
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            string fileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );
            // Same line rules as LoadAllMusic, applied to the VO manifest and the CuriousSoundVO
            // names.
            CuriousSoundVO vo = (CuriousSoundVO)System.Enum.Parse( typeof( CuriousSoundVO ), fileURL.Replace( "/", "__" ) );
            LoadVOSet( vo );
        }
    }

    public void UnloadAllMusic()
    {
        // The keys are copied because UnloadMusicSet removes entries, and removing from the
        // dictionary while enumerating its keys would throw.
        List<string> allSets = StoredMusicSets.Keys.ToList();

        foreach ( var curSet in allSets )
        {
            // Stored keys use "/" and enum names use "__", so "ui/menu" parses back to ui__menu.
            CuriousSoundMusic music = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), curSet.Replace( "/", "__" ) );
            UnloadMusicSet( music );
        }
    }

    public void UnloadAllSFX()
    {
        List<string> allSets = StoredSFXSets.Keys.ToList();

        foreach ( var set in allSets )
        {
            CuriousSoundSFX sfx = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), set.Replace( "/", "__" ) );
            UnloadSFXSet( sfx );
        }
    }

    public void UnloadAllVO()
    {
        List<string> allSets = StoredVOSets.Keys.ToList();

        foreach ( var set in allSets )
        {
            CuriousSoundVO vo = (CuriousSoundVO)System.Enum.Parse( typeof( CuriousSoundVO ), set.Replace( "/", "__" ) );
            UnloadVOSet( vo );
        }
    }

    #endregion

    #region Load/Unload Music/SFX/VO By Set

    public void LoadMusicSet( CuriousSoundMusic set )
    {
        // Enum names use "__" in place of "/", so ui__menu becomes the set path "ui/menu". That
        // path is also the StoredMusicSets key.
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredMusicSets.ContainsKey( fileURL ) )
        {
            // The set entry is created even when no manifest line matches it, so such a set counts
            // as loaded with no clips.
            StoredMusicSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        TextAsset manifest = BundleMusic.LoadAsset<TextAsset>( Settings.AudioMusicFolder.ToLower() + "-manifest.txt" );
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            string curFileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );

            if ( curFileURL == fileURL )
            {
                // This takes the text between the last "/" and the last ".", dropping the
                // extension. For "ui/menu/click.wav" the slash is at 7 and the dot at 13, giving
                // Substring(8, 5) = "click". A name with no "." gives a negative length and
                // throws.
                string file = filename.Substring( filename.LastIndexOf( "/" ) + 1, ( filename.LastIndexOf( "." ) - 1 ) - filename.LastIndexOf( "/" ) );

                // Clips already stored are kept as they are, so loading a set twice only adds the
                // files it is missing.
                if ( !StoredMusicSets[fileURL].ContainsKey( file ) )
                {
                    // The asset path keeps the extension and uses the current MusicLanguage:
                    // Assets/RootFolder/language/music folder/ui/menu/click.wav. The dictionary
                    // key is the name without the extension.
                    StoredMusicSets[fileURL].Add( file, BundleMusic.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + filename ) );
                }
            }
        }
    }

    public void LoadSFXSet( CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            StoredSFXSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        TextAsset manifest = BundleSFX.LoadAsset<TextAsset>( Settings.AudioSFXFolder.ToLower() + "-manifest.txt" );
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            string curFileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );

            if ( curFileURL == fileURL )
            {
                string file = filename.Substring( filename.LastIndexOf( "/" ) + 1, ( filename.LastIndexOf( "." ) - 1 ) - filename.LastIndexOf( "/" ) );

                if ( !StoredSFXSets[fileURL].ContainsKey( file ) )
                {
                    // Same path layout as music, using SFXLanguage and the lowercased SFX folder.
                    StoredSFXSets[fileURL].Add( file, BundleSFX.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + filename ) );
                }
            }
        }
    }

    public void LoadVOSet( CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredVOSets.ContainsKey( fileURL ) )
        {
            StoredVOSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        TextAsset manifest = BundleVO.LoadAsset<TextAsset>( Settings.AudioVOFolder.ToLower() + "-manifest.txt" );
        string[] filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None );

        foreach ( var filename in filenames )
        {
            string curFileURL = filename.Substring( 0, filename.LastIndexOf( "/" ) );

            if ( curFileURL == fileURL )
            {
                string file = filename.Substring( filename.LastIndexOf( "/" ) + 1, ( filename.LastIndexOf( "." ) - 1 ) - filename.LastIndexOf( "/" ) );

                if ( !StoredVOSets[fileURL].ContainsKey( file ) )
                {
                    // Same path layout as music, using VOLanguage and the lowercased VO folder.
                    StoredVOSets[fileURL].Add( file, BundleVO.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + filename ) );
                }
            }
        }
    }

    public void UnloadMusicSet( CuriousSoundMusic set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( StoredMusicSets.ContainsKey( fileURL ) )
        {
            List<AudioClip> clips = StoredMusicSets[fileURL].Values.ToList();

            foreach ( var clip in clips )
            {
                // The null check also skips clips already destroyed, such as those from a bundle
                // unloaded with Unload(true), because Unity's == treats destroyed objects as null.
                if ( clip != null )
                {
                    // UnloadAudioData frees the sample data first, and then Resources.UnloadAsset
                    // drops the clip asset itself.
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }
            }

            StoredMusicSets.Remove( fileURL );
        }

        // This runs even when the set was not stored, so every call starts a sweep for unused
        // assets.
        Resources.UnloadUnusedAssets();
    }

    public void UnloadSFXSet( CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( StoredSFXSets.ContainsKey( fileURL ) )
        {
            List<AudioClip> clips = StoredSFXSets[fileURL].Values.ToList();

            foreach ( var clip in clips )
            {
                if ( clip != null )
                {
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }
            }

            StoredSFXSets.Remove( fileURL );
        }

        Resources.UnloadUnusedAssets();
    }

    public void UnloadVOSet( CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( StoredVOSets.ContainsKey( fileURL ) )
        {
            List<AudioClip> clips = StoredVOSets[fileURL].Values.ToList();

            foreach ( var clip in clips )
            {
                if ( clip != null )
                {
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }
            }

            StoredVOSets.Remove( fileURL );
        }

        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region Load/Unload Individual Music/SFX/VO

    #region Load/Unload Music By Clips

    /// <summary>
    /// Load a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to load</param>
    /// <param name="set">CuriousSoundMusic enum of the set you want to load the file from</param>
    public void LoadMusicClips( string filename, CuriousSoundMusic set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleMusic.LoadAsset<TextAsset>( Settings.AudioMusicFolder.ToLower() + "-manifest.txt" );
        List<string> filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        // Both checks run against the manifest lines. A failure logs and stores nothing.
        if ( !CuriousSoundExtensions.CheckSetExists( filenames, fileURL ) )
        {
            Log( "Music Set Does Not Exist: " + fileURL );
            return;
        }

        string fileMatch = CuriousSoundExtensions.CheckFileExists( filenames, filename );

        if ( string.IsNullOrEmpty( fileMatch ) )
        {
            Log( "Music File Does Not Exist: " + fileURL + "/" + filename );
            return;
        }

        //Load the clip specified by its file name.
        if ( !StoredMusicSets.ContainsKey( fileURL ) )
        {
            StoredMusicSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        // The clip is stored under the caller's filename, not under fileMatch. PlayMusic and
        // UnloadMusicClips must be given that same string.
        if ( !StoredMusicSets[fileURL].ContainsKey( filename ) )
        {
            // The path joins the set path with fileMatch, which is whatever CheckFileExists
            // returned for this filename.
            StoredMusicSets[fileURL].Add( filename, BundleMusic.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
        }
    }

    /// <summary>
    /// Load multiple AudioClips from specified Set
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="set">CuriousSoundMusic enum of the set you want to load the files from</param>
    public void LoadMusicClips( string[] filenames, CuriousSoundMusic set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleMusic.LoadAsset<TextAsset>( Settings.AudioMusicFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        for( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];

            // This check does not depend on the filename, so when the set is missing it logs once
            // for every entry in filenames.
            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "Music Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "Music File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredMusicSets.ContainsKey( fileURL ) )
            {
                StoredMusicSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredMusicSets[fileURL].ContainsKey( filename ) )
            {
                StoredMusicSets[fileURL].Add( filename, BundleMusic.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Load a multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="sets">CuriousSoundMusic enum array of the sets you want to load the files from</param>
    public void LoadMusicClips( string[] filenames, CuriousSoundMusic[] sets )
    {
        TextAsset manifest = BundleMusic.LoadAsset<TextAsset>( Settings.AudioMusicFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is read at the same index as filenames, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "Music Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "Music File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredMusicSets.ContainsKey( fileURL ) )
            {
                StoredMusicSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredMusicSets[fileURL].ContainsKey( filename ) )
            {
                StoredMusicSets[fileURL].Add( filename, BundleMusic.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + MusicLanguage + "/" + Settings.AudioMusicFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Unload a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to unload</param>
    /// <param name="set">CuriousSoundMusic enum of the set you want to unload the file from</param>
    public void UnloadMusicClips( string filename, CuriousSoundMusic set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredMusicSets.ContainsKey( fileURL ) )
        {
            //Free a file from memory if one is loaded
            if ( StoredMusicSets[fileURL].ContainsKey( filename ) )
            {
                AudioClip clip = StoredMusicSets[fileURL][filename];
                if ( clip != null )
                {
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }

                // The entry is removed even when its clip was already null or destroyed.
                StoredMusicSets[fileURL].Remove( filename );
            }

            //Free the set from memory if it's empty after free
            if ( StoredMusicSets[fileURL].Count <= 0 )
            {
                // A set left with no clips is dropped, so it no longer counts as loaded and
                // PlayMusic reports it missing.
                StoredMusicSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

/// <summary>
/// Unload multiple AudioClips from specified Set
/// </summary>
/// <param name="filenames">String array of the filenames you want to unload</param>
/// <param name="set">CuriousSoundMusic enum of the set you want to unload the files from</param>
    public void UnloadMusicClips( string[] filenames, CuriousSoundMusic set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredMusicSets.ContainsKey( fileURL ) )
        {
            foreach ( var filename in filenames )
            {
                //Free a file from memory if one is loaded
                if ( StoredMusicSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredMusicSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredMusicSets[fileURL].Remove( filename );
                }
            }

            //Free the set from memory if it's empty after free
            if ( StoredMusicSets[fileURL].Count <= 0 )
            {
                StoredMusicSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unload multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to unload</param>
    /// <param name="sets">CuriousSoundMusic enum array of the sets you want to unload the files from</param>
    public void UnloadMusicClips( string[] filenames, CuriousSoundMusic[] sets )
    {
        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is paired with filenames by index, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            //Unload clips that are not in use to free up memory.
            if ( StoredMusicSets.ContainsKey( fileURL ) )
            {
                //Free a file from memory if one is loaded
                if ( StoredMusicSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredMusicSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredMusicSets[fileURL].Remove( filename );
                }

                //Free the set from memory if it's empty after free
                if ( StoredMusicSets[fileURL].Count <= 0 )
                {
                    StoredMusicSets.Remove( fileURL );
                }
            }
        }

        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region Load/Unload SFX By Clips

    /// <summary>
    /// Load a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to load</param>
    /// <param name="set">CuriousSoundSFX enum of the set you want to load the file from</param>
    public void LoadSFXClips( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleSFX.LoadAsset<TextAsset>( Settings.AudioSFXFolder.ToLower() + "-manifest.txt" );
        List<string> filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        if ( !CuriousSoundExtensions.CheckSetExists( filenames, fileURL ) )
        {
            Log( "SFX Set Does Not Exist: " + fileURL );
            return;
        }

        string fileMatch = CuriousSoundExtensions.CheckFileExists( filenames, filename );

        if ( string.IsNullOrEmpty( fileMatch ) )
        {
            Log( "SFX File Does Not Exist: " + fileURL + "/" + filename );
            return;
        }

        //Load the clip specified by its file name.
        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            StoredSFXSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            StoredSFXSets[fileURL].Add( filename, BundleSFX.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
        }
    }

    /// <summary>
    /// Load multiple AudioClips from specified Set
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="set">CuriousSoundSFX enum of the set you want to load the files from</param>
    public void LoadSFXClips( string[] filenames, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleSFX.LoadAsset<TextAsset>( Settings.AudioSFXFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        foreach ( var filename in filenames )
        {
            // Independent of the filename, so a missing set logs once for every entry.
            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "SFX Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "SFX File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredSFXSets.ContainsKey( fileURL ) )
            {
                StoredSFXSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
            {
                StoredSFXSets[fileURL].Add( filename, BundleSFX.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Load a multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="sets">CuriousSoundSFX enum array of the sets you want to load the files from</param>
    public void LoadSFXClips( string[] filenames, CuriousSoundSFX[] sets )
    {
        TextAsset manifest = BundleSFX.LoadAsset<TextAsset>( Settings.AudioSFXFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is read at the same index as filenames, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "SFX Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "SFX File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredSFXSets.ContainsKey( fileURL ) )
            {
                StoredSFXSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
            {
                StoredSFXSets[fileURL].Add( filename, BundleSFX.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + SFXLanguage + "/" + Settings.AudioSFXFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Unload a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to unload</param>
    /// <param name="set">CuriousSoundSFX enum of the set you want to unload the file from</param>
    public void UnloadSFXClips( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredSFXSets.ContainsKey( fileURL ) )
        {
            //Free a file from memory if one is loaded
            if ( StoredSFXSets[fileURL].ContainsKey( filename ) )
            {
                AudioClip clip = StoredSFXSets[fileURL][filename];
                if ( clip != null )
                {
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }

                StoredSFXSets[fileURL].Remove( filename );
            }

            //Free the set from memory if it's empty after free
            if ( StoredSFXSets[fileURL].Count <= 0 )
            {
                StoredSFXSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unload multiple AudioClips from specified Set
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to unload</param>
    /// <param name="set">CuriousSoundSFX enum of the set you want to unload the files from</param>
    public void UnloadSFXClips( string[] filenames, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredSFXSets.ContainsKey( fileURL ) )
        {
            foreach ( var filename in filenames )
            {
                //Free a file from memory if one is loaded
                if ( StoredSFXSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredSFXSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredSFXSets[fileURL].Remove( filename );
                }
            }

            //Free the set from memory if it's empty after free
            if ( StoredSFXSets[fileURL].Count <= 0 )
            {
                StoredSFXSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unload multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to unload</param>
    /// <param name="sets">CuriousSoundSFX enum array of the sets you want to unload the files from</param>
    public void UnloadSFXClips( string[] filenames, CuriousSoundSFX[] sets )
    {
        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is paired with filenames by index, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            //Unload clips that are not in use to free up memory.
            if ( StoredSFXSets.ContainsKey( fileURL ) )
            {
                //Free a file from memory if one is loaded
                if ( StoredSFXSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredSFXSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredSFXSets[fileURL].Remove( filename );
                }

                //Free the set from memory if it's empty after free
                if ( StoredSFXSets[fileURL].Count <= 0 )
                {
                    StoredSFXSets.Remove( fileURL );
                }
            }
        }

        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region Load/Unload VO By Clips

    /// <summary>
    /// Load a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to load</param>
    /// <param name="set">CuriousSoundVO enum of the set you want to load the file from</param>
    public void LoadVOClips( string filename, CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleVO.LoadAsset<TextAsset>( Settings.AudioVOFolder.ToLower() + "-manifest.txt" );
        List<string> filenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        if ( !CuriousSoundExtensions.CheckSetExists( filenames, fileURL ) )
        {
            Log( "VO Set Does Not Exist: " + fileURL );
            return;
        }

        string fileMatch = CuriousSoundExtensions.CheckFileExists( filenames, filename );

        if ( string.IsNullOrEmpty( fileMatch ) )
        {
            Log( "VO File Does Not Exist: " + fileURL + "/" + filename );
            return;
        }

        //Load the clip specified by its file name.
        if ( !StoredVOSets.ContainsKey( fileURL ) )
        {
            StoredVOSets.Add( fileURL, new Dictionary<string, AudioClip>() );
        }

        if ( !StoredVOSets[fileURL].ContainsKey( filename ) )
        {
            StoredVOSets[fileURL].Add( filename, BundleVO.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
        }
    }

    /// <summary>
    /// Load multiple AudioClips from specified Set
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="set">CuriousSoundVO enum of the set you want to load the files from</param>
    public void LoadVOClips( string[] filenames, CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        TextAsset manifest = BundleVO.LoadAsset<TextAsset>( Settings.AudioVOFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        foreach ( var filename in filenames )
        {
            // Independent of the filename, so a missing set logs once for every entry.
            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "VO Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "VO File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredVOSets.ContainsKey( fileURL ) )
            {
                StoredVOSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredVOSets[fileURL].ContainsKey( filename ) )
            {
                StoredVOSets[fileURL].Add( filename, BundleVO.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Load a multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to load</param>
    /// <param name="sets">CuriousSoundVO enum array of the sets you want to load the files from</param>
    public void LoadVOClips( string[] filenames, CuriousSoundVO[] sets )
    {
        TextAsset manifest = BundleVO.LoadAsset<TextAsset>( Settings.AudioVOFolder.ToLower() + "-manifest.txt" );
        List<string> manifestFilenames = manifest.text.Trim().Split( new[] { "\n" }, System.StringSplitOptions.None ).ToList();

        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is read at the same index as filenames, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            if ( !CuriousSoundExtensions.CheckSetExists( manifestFilenames, fileURL ) )
            {
                Log( "VO Set Does Not Exist: " + fileURL );
                continue;
            }

            string fileMatch = CuriousSoundExtensions.CheckFileExists( manifestFilenames, filename );

            if ( string.IsNullOrEmpty( fileMatch ) )
            {
                Log( "VO File Does Not Exist: " + fileURL + "/" + filename );
                continue;
            }

            //Load the clip specified by its file name.
            if ( !StoredVOSets.ContainsKey( fileURL ) )
            {
                StoredVOSets.Add( fileURL, new Dictionary<string, AudioClip>() );
            }

            if ( !StoredVOSets[fileURL].ContainsKey( filename ) )
            {
                StoredVOSets[fileURL].Add( filename, BundleVO.LoadAsset<AudioClip>( "Assets/" + Settings.RootFolder + "/" + VOLanguage + "/" + Settings.AudioVOFolder.ToLower() + "/" + fileURL + "/" + fileMatch ) );
            }
        }
    }

    /// <summary>
    /// Unload a single AudioClip from specified Set
    /// </summary>
    /// <param name="filename">String of the filename you want to unload</param>
    /// <param name="set">CuriousSoundVO enum of the set you want to unload the file from</param>
    public void UnloadVOClips( string filename, CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredVOSets.ContainsKey( fileURL ) )
        {
            //Free a file from memory if one is loaded
            if ( StoredVOSets[fileURL].ContainsKey( filename ) )
            {
                AudioClip clip = StoredVOSets[fileURL][filename];
                if ( clip != null )
                {
                    clip.UnloadAudioData();
                    Resources.UnloadAsset( clip );
                }

                StoredVOSets[fileURL].Remove( filename );
            }

            //Free the set from memory if it's empty after free
            if ( StoredVOSets[fileURL].Count <= 0 )
            {
                StoredVOSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unload multiple AudioClips from specified Set
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to unload</param>
    /// <param name="set">CuriousSoundVO enum of the set you want to unload the files from</param>
    public void UnloadVOClips( string[] filenames, CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        //Unload clips that are not in use to free up memory.
        if ( StoredVOSets.ContainsKey( fileURL ) )
        {
            foreach ( var filename in filenames )
            {
                //Free a file from memory if one is loaded
                if ( StoredVOSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredVOSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredVOSets[fileURL].Remove( filename );
                }
            }

            //Free the set from memory if it's empty after free
            if ( StoredVOSets[fileURL].Count <= 0 )
            {
                StoredVOSets.Remove( fileURL );
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unload multiple AudioClips from specified Sets
    /// </summary>
    /// <param name="filenames">String array of the filenames you want to unload</param>
    /// <param name="sets">CuriousSoundVO enum array of the sets you want to unload the files from</param>
    public void UnloadVOClips( string[] filenames, CuriousSoundVO[] sets )
    {
        for ( int i = 0; i < filenames.Length; i++ )
        {
            string filename = filenames[i];
            // sets is paired with filenames by index, so it must be at least as long.
            string fileURL = sets[i].ToString().Replace( "__", "/" );

            //Unload clips that are not in use to free up memory.
            if ( StoredVOSets.ContainsKey( fileURL ) )
            {
                //Free a file from memory if one is loaded
                if ( StoredVOSets[fileURL].ContainsKey( filename ) )
                {
                    AudioClip clip = StoredVOSets[fileURL][filename];
                    if ( clip != null )
                    {
                        clip.UnloadAudioData();
                        Resources.UnloadAsset( clip );
                    }

                    StoredVOSets[fileURL].Remove( filename );
                }

                //Free the set from memory if it's empty after free
                if ( StoredVOSets[fileURL].Count <= 0 )
                {
                    StoredVOSets.Remove( fileURL );
                }
            }
        }

        Resources.UnloadUnusedAssets();
    }

    #endregion

    #endregion

    #region Play Music

    /// <summary>
    /// Play a single stored music clip from the shared folder, with optional volume and loop
    /// </summary>
    /// <param name="filename">String of filename to play</param>
    /// <param name="volume">Float Value of volume, default 1</param>
    public void PlayMusic( string filename, float volume = 1, bool isLooping = true )
    {
        // Settings.AudioSharedFolder must be an exact, case-sensitive CuriousSoundMusic member
        // name. Otherwise this logs and plays nothing.
        if ( !System.Enum.IsDefined( typeof( CuriousSoundMusic ), Settings.AudioSharedFolder ) )
        {
            Log( "Music Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundMusic set = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), Settings.AudioSharedFolder );

        PlayMusic( filename, set, volume, isLooping );
    }

    /// <summary>
    /// Play a single stored music clip with specified set, with optional volume and loop
    /// </summary>
    /// <param name="filename">String of filename to play</param>
    /// <param name="volume">Float Value of volume, default 1</param>
    public void PlayMusic( string filename, CuriousSoundMusic set, float volume = 1, bool isLooping = true )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredMusicSets.ContainsKey( fileURL ) )
        {
            Log( "Music Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredMusicSets[fileURL].ContainsKey( filename ) )
        {            
            Log( "Music File Not Loaded: " + filename );
            return;
        }

        // This is recorded before playback, so IsMusicPlaying and the cross-fade duplicate check
        // both see the new clip.
        CurrentMusic = new CuriousSoundMusicData( filename, set );

        MusicSource.clip = StoredMusicSets[fileURL][filename];
        // This sets the source volume directly. A fade coroutine that is still running keeps
        // moving it.
        MusicSource.volume = volume;
        MusicSource.loop = isLooping;
        MusicSource.Play();
    }

    /// <summary>
    /// Stop playing the current music
    /// </summary>
    public void StopMusic()
    {
        MusicSource.Stop();
        // Only the filename is cleared and the set stays. A cross-fade to an empty filename in the
        // same set is then treated as already stopped.
        CurrentMusic.filename = string.Empty;
    }

    /// <summary>
    /// Cross fades the music from current to new
    /// </summary>
    /// <param name="filename">Filename of song you are cross fading to</param>
    /// <param name="volume">Volume of song you are cross fading to</param>
    /// <param name="fadeOutSpeed">Speed at which the current song fades out</param>
    /// <param name="fadeInSpeed">Speed at which the new song fades in</param>
    public void PlayMusicCrossFade( string filename, float volume = 1, float fadeOutSpeed = 1, float fadeInSpeed = 1 )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundMusic ), Settings.AudioSharedFolder ) )
        {
            Log( "Music Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundMusic set = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), Settings.AudioSharedFolder );

        // Null becomes empty so that it compares equal to the empty filename left by StopMusic and
        // PlayMusicFadeOut.
        if( string.IsNullOrEmpty( filename ) ) { filename = string.Empty; }

        if ( CurrentMusic.filename == filename && CurrentMusic.set == set )
        {
            if( string.IsNullOrEmpty( filename ) )
            {
                Log( "No Crossfade. Music is stopped." );
            }
            else
            {
                Log( "No Crossfade. Already playing music: " + set + "/" + filename );
            }
            return;
        }

        // This is recorded before the fade starts, so calling again with the same clip during the
        // fade is ignored.
        CurrentMusic = new CuriousSoundMusicData( filename, set );

        // This stops every coroutine started on this component, which cancels any fade in
        // progress. DownloadAssetBundle is also cancelled if it was started on this component.
        StopAllCoroutines();
        StartCoroutine( MusicCrossFade( filename, set, volume, fadeOutSpeed, fadeInSpeed ) );
    }

    /// <summary>
    /// Cross fades the music from current to new
    /// </summary>
    /// <param name="filename">Filename of song you are cross fading to</param>
    /// <param name="set">CuriousSoundMusic set of song you are cross fading to</param>
    /// <param name="volume">Volume of song you are cross fading to</param>
    /// <param name="fadeOutSpeed">Speed at which the current song fades out</param>
    /// <param name="fadeInSpeed">Speed at which the new song fades in</param>
    public void PlayMusicCrossFade( string filename, CuriousSoundMusic set, float volume = 1, float fadeOutSpeed = 1, float fadeInSpeed = 1 )
    {
        // Null becomes empty so that it matches the cleared filename left by StopMusic.
        if ( string.IsNullOrEmpty( filename ) ) { filename = string.Empty; }

        if ( CurrentMusic.filename == filename && CurrentMusic.set == set )
        {
            if ( string.IsNullOrEmpty( filename ) )
            {
                Log( "No Crossfade. Music is stopped." );
            }
            else
            {
                Log( "No Crossfade. Already playing music: " + set + "/" + filename );
            }
            return;
        }

        CurrentMusic = new CuriousSoundMusicData( filename, set );

        StopAllCoroutines();
        StartCoroutine( MusicCrossFade( filename, set, volume, fadeOutSpeed, fadeInSpeed ) );
    }

    /// <summary>
    /// Coroutine that handles cross fading the music
    /// </summary>
    /// <param name="filename">Filename of song you are cross fading to</param>
    /// <param name="set">CuriousSoundMusic set of song you are cross fading to</param>
    /// <param name="volume">Volume of song you are cross fading to</param>
    /// <param name="fadeOutSpeed">Speed at which the current song fades out</param>
    /// <param name="fadeInSpeed">Speed at which the new song fades in</param>
    IEnumerator MusicCrossFade( string filename, CuriousSoundMusic set, float volume = 1, float fadeOutSpeed = 1, float fadeInSpeed = 1 )
    {
        //Fade out current audio
        while ( MusicSource.volume > 0 )
        {
            // MoveTowards changes the volume by fadeOutSpeed per second. From volume 1 the fade
            // takes about 1 s at speed 1 and about 2 s at speed 0.5. At speed 0 the volume never
            // moves and the loop never ends.
            MusicSource.volume = Mathf.MoveTowards( MusicSource.volume, 0, Time.deltaTime * fadeOutSpeed );
            yield return null;
        }
        MusicSource.volume = 0;

        //Play new music
        if ( string.IsNullOrEmpty( filename ) ) { StopMusic(); yield break; }

        // StopMusic clears CurrentMusic.filename and PlayMusic sets it back. If the clip is not
        // stored, PlayMusic only logs: CurrentMusic stays cleared and the fade-in below still runs
        // on the stopped source.
        StopMusic();
        // This starts at volume 0 so the loop below can raise it to the target.
        PlayMusic( filename, set, 0, true );

        //Fade in new audio
        while ( MusicSource.volume < volume )
        {
            MusicSource.volume = Mathf.MoveTowards( MusicSource.volume, volume, Time.deltaTime * fadeInSpeed );
            yield return null;
        }
        MusicSource.volume = volume;
    }

    /// <summary>
    /// Fades out the current music
    /// </summary>
    /// <param name="fadeOutSpeed">Speed at which the fade out is at</param>
    public void PlayMusicFadeOut( float fadeOutSpeed = 1 )
    {
        // Cleared at once so IsMusicPlaying reports false and a later cross-fade back to this clip
        // is not skipped. The source is only faded to 0, not stopped.
        CurrentMusic.filename = string.Empty;
        StopAllCoroutines();
        StartCoroutine( MusicFadeOut( fadeOutSpeed ) );
    }

    /// <summary>
    /// Coroutine that handles fading the out the current song
    /// </summary>
    /// <param name="fadeOutSpeed">Speed at which the fade out is at</param>
    IEnumerator MusicFadeOut( float fadeOutSpeed = 1 )
    {
        while ( MusicSource.volume > 0 )
        {
            MusicSource.volume = Mathf.MoveTowards( MusicSource.volume, 0, Time.deltaTime * fadeOutSpeed );
            yield return null;
        }
        MusicSource.volume = 0;
    }

    /// <summary>
    /// Fades the current music in to a specified volume
    /// </summary>
    /// <param name="volume">Volume you want the current song to fade in to</param>
    /// <param name="fadeInSpeed">Speed at which the fade in is at</param>
    public void PlayMusicFadeIn( float volume = 1, float fadeInSpeed = 1 )
    {
        // This fades the current source from its present volume without changing the clip. If the
        // volume is already at or above the target, it is simply set to the target.
        StopAllCoroutines();
        StartCoroutine( MusicFadeIn( volume, fadeInSpeed ) );
    }

    /// <summary>
    /// Coroutine that handles fading in the current song to a specified volume
    /// </summary>
    /// <param name="volume">Volume you want the current song to fade in to</param>
    /// <param name="fadeInSpeed">Speed at which the fade in is at</param>
    IEnumerator MusicFadeIn( float volume = 1, float fadeInSpeed = 1 )
    {
        while ( MusicSource.volume < volume )
        {
            MusicSource.volume = Mathf.MoveTowards( MusicSource.volume, volume, Time.deltaTime * fadeInSpeed );
            yield return null;
        }
        MusicSource.volume = volume;
    }

    /// <summary>
    /// Check if a music clip is playing
    /// </summary>
    /// <param name="filename">Filename of file you want to check</param>
    /// <returns>bool</returns>
    public bool IsMusicPlaying( string filename )
    {
        // AudioSharedFolder must name a CuriousSoundMusic member. This overload parses without
        // IsDefined, so Enum.Parse throws otherwise.
        CuriousSoundMusic set = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), Settings.AudioSharedFolder );

        return IsMusicPlaying( filename, set );
    }

    /// <summary>
    /// Check if a music clip is playing
    /// </summary>
    /// <param name="filename">Filename of file you want to check</param>
    /// <param name="set">CuriousSoundMusic of set the file is from</param>
    /// <returns>bool</returns>
    public bool IsMusicPlaying( string filename, CuriousSoundMusic set )
    {
        bool isPlaying = false;

        // All three conditions must hold, so the same filename in a different set does not count.
        if ( MusicSource.isPlaying && CurrentMusic.filename == filename && CurrentMusic.set == set )
        {
            isPlaying = true;
        }

        return isPlaying;
    }

    #endregion

    #region Play SFX

    /// <summary>
    /// Play a single sfx clip using default shared folder. Does not override any of the current playing sfxs.
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    public void PlaySound( string filename, float volume = 1, float pitch = 1 )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        PlaySound( filename, set, volume, pitch );
    }

    /// <summary>
    /// Play a single sfx clip from a specified set. Does not override any of the current playing sfxs.
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    /// <param name="set">CuriousSoundSFX of set the file is from</param>
    public void PlaySound( string filename, CuriousSoundSFX set, float volume = 1, float pitch = 1 )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return;
        }

        // Volume and pitch are set on the shared SFXSource. They also apply to the clip started by
        // PlaySoundOverride.
        SFXSource.volume = volume;
        SFXSource.pitch = pitch;
        // PlayOneShot leaves SFXSource.clip and CurrentSFX untouched, so IsSoundPlaying does not
        // track these sounds.
        SFXSource.PlayOneShot( StoredSFXSets[fileURL][filename] );
    }

    /// <summary>
    /// Play a single sfx clip from shared folder. Overrides any of the current playing sfxs.
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    /// <returns>Returns CuriousSoundSFXType with IsComplete</returns>
    public CuriousSoundSFXType PlaySoundOverride( string filename, float volume = 1, float delay = 0, float pitch = 1 )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return null;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        return PlaySoundOverride( filename, set, volume, delay, pitch );
    }

    /// <summary>
    /// Play a single sfx clip from a specified set. Overrides any of the current playing sfxs.
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    /// <param name="set">CuriousSoundSFX of set the file is from</param>
    /// <returns>Returns CuriousSoundSFXType with IsComplete</returns>
    public CuriousSoundSFXType PlaySoundOverride( string filename, CuriousSoundSFX set, float volume = 1, float delay = 0, float pitch = 1 )
    {
        // This is set before the checks, so even a failed call changes the ID that
        // IsSoundIDPlaying compares against.
        CurrentSFXID = filename;
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            // Returns null on failure, so callers must check the result before using it.
            return null;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return null;
        }

        CurrentSFX = new CuriousSoundSFXData( filename, set );

        SFXSource.clip = StoredSFXSets[fileURL][filename];
        SFXSource.volume = volume;
        SFXSource.pitch = pitch;
        // Replacing the clip on the shared source ends whatever override clip was playing before.
        SFXSource.PlayDelayed( delay );

        //Set up sound type event
        CuriousSoundSFXType sfxType = new CuriousSoundSFXType( this );

        return sfxType;
    }

    /// <summary>
    /// Check if a sound is playing
    /// </summary>
    /// <param name="filename">Filename to check for</param>
    /// <returns>bool</returns>
    public bool IsSoundPlaying( string filename )
    {
        // AudioSharedFolder must name a CuriousSoundSFX member. Enum.Parse throws otherwise.
        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        return IsSoundPlaying( filename, set );
    }

    /// <summary>
    /// Check if a sound is playing
    /// </summary>
    /// <param name="filename">Filename to check for</param>
    /// <param name="set">Set of SFX the filename is from</param>
    /// <returns>bool</returns>
    public bool IsSoundPlaying( string filename, CuriousSoundSFX set )
    {
        bool isPlaying = false;

        if ( SFXSource.isPlaying && CurrentSFX.filename == filename && CurrentSFX.set == set )
        {
            isPlaying = true;
        }

        return isPlaying;
    }

    /// <summary>
    /// Check if a sound ID is playing
    /// </summary>
    /// <param name="id">ID to check for</param>
    /// <returns>bool</returns>
    public bool IsSoundIDPlaying( string id )
    {
        bool isPlaying = false;

        // Only the most recent override ID can match.
        if ( SFXSource.isPlaying && CurrentSFXID == id )
        {
            isPlaying = true;
        }

        return isPlaying;
    }

    #region Sound Loops

    /// <summary>
    /// Start looping a sound from the default shared folder
    /// </summary>
    /// <param name="filename">Filename of SFX you want to loop</param>
    public void PlaySoundLooping( string filename, float volume = 1, float delay = 0, float pitch = 1 )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        PlaySoundLooping( filename, set, volume, delay, pitch );
    }

    /// <summary>
    /// Start looping a sound from a specific set
    /// </summary>
    /// <param name="filename">Filename of SFX you want to loop</param>
    /// <param name="set">CuriousSoundSFX of set the file is from</param>
    public void PlaySoundLooping( string filename, CuriousSoundSFX set, float volume = 1, float delay = 0, float pitch = 1 )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return;
        }

        // The key joins the set path and filename with no separator: "ui/menu" and "click" give
        // "ui/menuclick".
        if ( LoopingSources.ContainsKey( fileURL + filename ) )
        {
            //Looping key already exists. Adjust volume only.
            Log( "Setting Volume Only. SFX Already Looping: " + filename );
            // A second start only changes the volume. The running loop keeps its pitch and delay.
            SetSoundLoopingVolume( filename, set, volume );
            return;
        }

        // Each loop gets its own AudioSource on this GameObject, routed to the first "SFX" group,
        // so loops never share SFXSource.
        AudioSource newSource = gameObject.AddComponent<AudioSource>();
        newSource.outputAudioMixerGroup = CuriousSoundMixer.FindMatchingGroups( "SFX" )[0];
        LoopingSources.Add( fileURL + filename, newSource );

        // This mirrors the SFX mute, so a loop started while muted stays silent until SetMuteSFX
        // or SetMuteMaster enables it.
        newSource.enabled = !IsSFXMuted;
        newSource.loop = true;
        newSource.clip = StoredSFXSets[fileURL][filename];
        newSource.volume = volume;
        newSource.pitch = pitch;
        newSource.PlayDelayed( delay );
    }

    /// <summary>
    /// Check if a looping sound is playing using the default shared folder
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    public bool IsSoundLoopPlaying( string filename )
    {
        // AudioSharedFolder must name a CuriousSoundSFX member. Enum.Parse throws otherwise.
        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        return IsSoundLoopPlaying( filename, set );
    }

    /// <summary>
    /// Check if a looping sound is playing
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="set">CuriousSoundSFX set that SFX belongs to</param>
    public bool IsSoundLoopPlaying( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        bool isLooping = false;

        // Checks the source itself, so a loop started with a delay counts only once its source
        // reports playing.
        if ( LoopingSources.ContainsKey( fileURL + filename ) && LoopingSources[fileURL + filename].isPlaying )
        {
            isLooping = true;
        }

        return isLooping;
    }

    /// <summary>
    /// Set the volume of a sound that is looping from the default shared folder.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="volume">Volume you want to set, between 0 and 1</param>
    public void SetSoundLoopingVolume( string filename, float volume )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        SetSoundLoopingVolume( filename, set, volume );
    }

    /// <summary>
    /// Set the volume of a sound that is looping
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="set">CuriousSoundSFX set that SFX belongs to</param>
    /// <param name="volume">Volume you want to set, between 0 and 1</param>
    public void SetSoundLoopingVolume( string filename, CuriousSoundSFX set, float volume )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return;
        }

        if ( !LoopingSources.ContainsKey( fileURL + filename ) )
        {
            Log( "SFX Not Looping: " + filename );
            return;
        }

        LoopingSources[fileURL + filename].volume = volume;
    }

    /// <summary>
    /// Returns the sound looping volume from the default shared folder. Returns 0 if sound is not looping.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <returns>Float</returns>
    public float GetSoundLoopingVolume( string filename )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return 0;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        return GetSoundLoopingVolume( filename, set );
    }

    /// <summary>
    /// Returns the sound looping volume. Returns 0 if sound is not looping.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="set">CuriousSoundSFX set that SFX belongs to</param>
    /// <returns></returns>
    public float GetSoundLoopingVolume( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return 0;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return 0;
        }

        if ( !LoopingSources.ContainsKey( fileURL + filename ) )
        {
            Log( "SFX Not Looping: " + filename );
            return 0;
        }

        return LoopingSources[fileURL + filename].volume;
    }

    /// <summary>
    /// Set the pitch of a sound that is looping from the default shared folder.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="pitch">Pitch you want to set, between 0 and 1</param>
    public void SetSoundLoopingPitch( string filename, float pitch )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        SetSoundLoopingPitch( filename, set, pitch );
    }

    /// <summary>
    /// Set the pitch of a sound that is looping
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="set">CuriousSoundSFX set that SFX belongs to</param>
    /// <param name="pitch">Pitch you want to set, between 0 and 1</param>
    public void SetSoundLoopingPitch( string filename, CuriousSoundSFX set, float pitch )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return;
        }

        if ( !LoopingSources.ContainsKey( fileURL + filename ) )
        {
            Log( "SFX Not Looping: " + filename );
            return;
        }

        LoopingSources[fileURL + filename].pitch = pitch;
    }

    /// <summary>
    /// Returns the sound looping pitch from the default shared folder. Returns 0 if sound is not looping.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <returns>Float</returns>
    public float GetSoundLoopingPitch( string filename )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return 0;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        return GetSoundLoopingPitch( filename, set );
    }

    /// <summary>
    /// Returns the sound looping pitch. Returns 0 if sound is not looping.
    /// </summary>
    /// <param name="filename">Filename of SFX</param>
    /// <param name="set">CuriousSoundSFX set that SFX belongs to</param>
    /// <returns></returns>
    public float GetSoundLoopingPitch( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return 0;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return 0;
        }

        if ( !LoopingSources.ContainsKey( fileURL + filename ) )
        {
            Log( "SFX Not Looping: " + filename );
            return 0;
        }

        return LoopingSources[fileURL + filename].pitch;
    }

    /// <summary>
    /// Stop looping of a file by file name from the shared folder
    /// </summary>
    /// <param name="filename">Filename of SFX you want to stop</param>
    public void StopSoundLooping( string filename )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder ) )
        {
            Log( "SFX Set Not Loaded: " + Settings.AudioSharedFolder );
            return;
        }

        CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), Settings.AudioSharedFolder );

        StopSoundLooping( filename, set );
    }

    /// <summary>
    /// Stop looping of a file by file name from a specified set
    /// </summary>
    /// <param name="filename">Filename of SFX you want to stop</param>
    /// <param name="set">CuriousSoundSFX of set the file is from</param>
    public void StopSoundLooping( string filename, CuriousSoundSFX set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        // The clip must still be stored. Once its set is unloaded, this method returns early and
        // only StopAllSoundLooping reaches the source.
        if ( !StoredSFXSets.ContainsKey( fileURL ) )
        {
            Log( "SFX Set Not Loaded: " + fileURL );
            return;
        }

        if ( !StoredSFXSets[fileURL].ContainsKey( filename ) )
        {
            Log( "SFX File Not Loaded: " + filename );
            return;
        }

        if ( !LoopingSources.ContainsKey( fileURL + filename ) )
        {
            Log( "SFX Not Looping: " + filename );
            return;
        }

        if ( LoopingSources.ContainsKey( fileURL + filename ) )
        {
            AudioSource source = LoopingSources[fileURL + filename];
            // The source is stopped first because Destroy only takes effect at the end of the
            // frame.
            source.Stop();
            Destroy( source );
            LoopingSources.Remove( fileURL + filename );
        }
    }

    /// <summary>
    /// Stop looping all sounds
    /// </summary>
    public void StopAllSoundLooping()
    {
        foreach ( var source in LoopingSources )
        {
            AudioSource sourceAudio = source.Value;
            sourceAudio.Stop();
            Destroy( sourceAudio );
        }
        // A new dictionary replaces the old one instead of removing entries while the old one is
        // being enumerated.
        LoopingSources = new Dictionary<string, AudioSource>();
    }

    #endregion

    #endregion

    #region Play VO

    /// <summary>
    /// Play a single VO clip using default shared folder
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVO( string filename, float volume = 1, float delay = 0 )
    {
        if ( !System.Enum.IsDefined( typeof( CuriousSoundVO ), Settings.AudioSharedFolder ) )
        {
            Log( "VO Set Not Loaded: " + Settings.AudioSharedFolder );
            return null;
        }

        CuriousSoundVO set = (CuriousSoundVO)System.Enum.Parse( typeof( CuriousSoundVO ), Settings.AudioSharedFolder );

        return PlayVO( filename, set, volume, delay );
    }

    /// <summary>
    /// Play a single VO clip from a specified set
    /// </summary>
    /// <param name="filename">Filename of file you want to play</param>
    /// <param name="set">CuriousSoundVO of set the file is from</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVO( string filename, CuriousSoundVO set, float volume = 1, float delay = 0, bool isChain = false )
    {
        if ( !isChain )
        {
            // A single VO replaces any running chain with an empty list, so Update takes the
            // single-VO branch. CurrentVOID becomes this filename before the load checks run.
            VOChain = new List<CuriousSoundVOChain>();
            CurrentVOID = filename;
        }

        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredVOSets.ContainsKey( fileURL ) )
        {
            Log( "VO Set Not Loaded: " + fileURL );
            // Returns null when the set or file is not stored, so callers must check the result.
            return null;
        }

        if ( !StoredVOSets[fileURL].ContainsKey( filename ) )
        {
            Log( "VO File Not Loaded: " + filename );
            return null;
        }

        CurrentVO = new CuriousSoundVOData( filename, set );

        VOSource.clip = StoredVOSets[fileURL][filename];
        VOSource.volume = volume;
        VOSource.PlayDelayed( delay );

        //Set up sound type event
        CuriousSoundVOType voType = new CuriousSoundVOType( this );
        return voType;
    }

    /// <summary>
    /// Gets the length of a VO clip
    /// </summary>
    /// <param name="filename">Filename of the VO</param>
    /// <param name="set">Set of the VO</param>
    /// <returns>float</returns>
    public float GetVOTime( string filename, CuriousSoundVO set )
    {
        string fileURL = set.ToString().Replace( "__", "/" );

        if ( !StoredVOSets.ContainsKey( fileURL ) )
        {
            Log( "VO Set Not Loaded: " + fileURL );
            return 0;
        }

        if ( !StoredVOSets[fileURL].ContainsKey( filename ) )
        {
            Log( "VO File Not Loaded: " + filename );
            return 0;
        }

        // This is the stored clip's length in seconds. Pitch is not taken into account.
        return StoredVOSets[fileURL][filename].length;
    }

    /// <summary>
    /// Play a random VO file from a set
    /// </summary>
    /// <param name="filenames">String array of filenames</param>
    /// <param name="set">Set to play the VO from</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVORandom( string[] filenames, CuriousSoundVO set, float volume = 1, float delay = 0 )
    {
        // Random.Range with ints excludes the maximum, so the index runs from 0 to Length - 1.
        // filenames must not be empty.
        int rnd = Random.Range( 0, filenames.Length );

        return PlayVO( filenames[rnd], set, volume, delay );
    }

    /// <summary>
    /// Play a random VO file from an array of sets
    /// </summary>
    /// <param name="filenames">String array of filenames</param>
    /// <param name="set">Array of sets to play the VO from</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVORandom( string[] filenames, CuriousSoundVO[] sets, float volume = 1, float delay = 0 )
    {
        int rnd = Random.Range( 0, filenames.Length );

        // The same index picks the filename and the set, so sets must be at least as long as
        // filenames.
        return PlayVO( filenames[rnd], sets[rnd], volume, delay );
    }

    /// <summary>
    /// Play a chain of VO from the same set
    /// </summary>
    /// <param name="filenames">String array of filenames</param>
    /// <param name="set">Set to play the VO from</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVOChain( string[] filenames, CuriousSoundVO set, float volume = 1, float delay = 0 )
    {
        // The chain ID is its last filename, and OnVOChainComplete receives it. filenames must not
        // be empty.
        CurrentVOID = filenames[filenames.Length - 1];
        VOChain = new List<CuriousSoundVOChain>();

        for ( int i = 0; i < filenames.Length; i++ )
        {
            // Every entry shares one volume and one delay, so the delay is applied again before
            // each clip.
            VOChain.Add( new CuriousSoundVOChain( filenames[i], set, volume, delay ) );
        }

        // isChain true keeps the list just built. If the first clip is not stored, this returns
        // null while VOChain still holds the entries.
        return PlayVO( VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true );
    }

    /// <summary>
    /// Play a chain of VO from different sets
    /// </summary>
    /// <param name="filenames">String array of filenames</param>
    /// <param name="sets">Array of sets to play the VO from</param>
    /// <returns>Returns CuriousSoundVOType with IsComplete or OnComplete event</returns>
    public CuriousSoundVOType PlayVOChain( string[] filenames, CuriousSoundVO[] sets, float volume = 1, float delay = 0 )
    {
        CurrentVOID = filenames[filenames.Length - 1];
        VOChain = new List<CuriousSoundVOChain>();

        for ( int i = 0; i < filenames.Length; i++ )
        {
            // sets is paired with filenames by index, so it must be at least as long.
            VOChain.Add( new CuriousSoundVOChain( filenames[i], sets[i], volume, delay ) );
        }

        return PlayVO( VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true );
    }

    /// <summary>
    /// Gets the length of a VO chain
    /// </summary>
    /// <param name="filenames">String[] of filenames</param>
    /// <param name="set">Set of the VO</param>
    /// <returns>float</returns>
    public float GetVOChainTime( string[] filenames, CuriousSoundVO set )
    {
        float chainTime = 0;

        for ( int i = 0; i < filenames.Length; i++ )
        {
            // Missing clips add 0 and log. The delays between chain entries are not included.
            chainTime += GetVOTime( filenames[i], set );
        }

        return chainTime;
    }

    /// <summary>
    /// Gets the length of a VO chain
    /// </summary>
    /// <param name="filenames">String[] of filenames</param>
    /// <param name="set">Set[] of sets of VO</param>
    /// <returns>float</returns>
    public float GetVOChainTime( string[] filenames, CuriousSoundVO[] sets )
    {
        float chainTime = 0;

        for ( int i = 0; i < filenames.Length; i++ )
        {
            chainTime += GetVOTime( filenames[i], sets[i] );
        }

        return chainTime;
    }

    /// <summary>
    /// Checks if a VO is playing
    /// </summary>
    /// <returns>bool</returns>
    public bool IsAnyVOPlaying()
    {
        return VOSource.isPlaying;
    }

    /// <summary>
    /// Check if a VO is playing from the shared folder
    /// </summary>
    /// <param name="filename">Filename to check for</param>
    /// <returns>bool</returns>
    public bool IsVOPlaying( string filename )
    {
        // AudioSharedFolder must name a CuriousSoundVO member. Enum.Parse throws otherwise.
        CuriousSoundVO set = (CuriousSoundVO)System.Enum.Parse( typeof( CuriousSoundVO ), Settings.AudioSharedFolder );

        return IsVOPlaying( filename, set );
    }

    /// <summary>
    /// Check if a VO is playing
    /// </summary>
    /// <param name="filename">Filename to check for</param>
    /// <param name="set">Set of VO the filename is from</param>
    /// <returns>bool</returns>
    public bool IsVOPlaying( string filename, CuriousSoundVO set )
    {
        bool isPlaying = false;

        if ( VOSource.isPlaying && CurrentVO.filename == filename && CurrentVO.set == set )
        {
            isPlaying = true;
        }

        return isPlaying;
    }

    /// <summary>
    /// Check if a VO ID is playing
    /// </summary>
    /// <param name="id">ID to check for</param>
    /// <returns>bool</returns>
    public bool IsVOIDPlaying( string id )
    {
        bool isPlaying = false;

        if ( VOSource.isPlaying && CurrentVOID == id )
        {
            isPlaying = true;
        }

        return isPlaying;
    }

    /// <summary>
    /// Stop playing any VO
    /// </summary>
    public void StopVO()
    {
        // The chain and the clip are dropped before stopping, so Update sees no finished clip. A
        // stopped VO raises neither OnVOComplete nor OnVOChainComplete.
        VOChain = null;
        VOSource.clip = null;
        VOSource.Stop();
    }

    /// <summary>
    /// Use this to plug in to CuriousSound VO complete callbacks. Use as yield return like:
    /// yield return CuriousSound.instance.WaitForCuriousSoundVOComplete();
    /// </summary>
    /// <returns>CustomYieldInstruction</returns>
    public CustomYieldInstruction WaitForCuriousSoundVOComplete()
    {
        return new WaitForCuriousSoundVOComplete( this );
    }

    /// <summary>
    /// Use this to plug in to CuriousSound VO chain complete callbacks. Use as yield return like:
    /// yield return CuriousSound.instance.WaitForCuriousSoundVOChainComplete();
    /// </summary>
    /// <returns>CustomYieldInstruction</returns>
    public CustomYieldInstruction WaitForCuriousSoundVOChainComplete()
    {
        return new WaitForCuriousSoundVOChainComplete( this );
    }

    /// <summary>
    /// This polls every frame. A VO source that is idle but still holds a clip marks a finished VO,
    /// and clearing the clip makes each completion fire only once.
    /// </summary>
    void Update()
    {
        // A non-empty VOChain means a chain is running. A single PlayVO leaves an empty list and
        // StopVO leaves null; both fall through to the single-VO branch.
        if ( VOChain != null && VOChain.Count > 0 )
        {
            if ( !VOSource.isPlaying && VOSource.clip != null )
            {
                // The finished entry is always at index 0. Removing it makes the next entry the
                // head, so a chain of three clips passes through here three times.
                VOChain.RemoveAt( 0 );

                if ( VOChain.Count <= 0 )
                {
                    // The clip is cleared only when a handler is attached. Without one, the
                    // finished clip stays assigned, and on the next frame the empty chain drops
                    // into the single-VO branch, which raises OnVOComplete instead.
                    if ( OnVOChainComplete != null )
                    {
                        // Cleared before the handler runs, so a VO the handler starts keeps its
                        // clip.
                        VOSource.clip = null;
                        OnVOChainComplete( CurrentVOID );
                    }
                }
                else
                {
                    // isChain true keeps VOChain and CurrentVOID. Passing false would reset the
                    // chain to an empty list and replace the ID.
                    PlayVO( VOChain[0].filename, VOChain[0].set, VOChain[0].volume, VOChain[0].delay, true );
                }
            }
        }
        else
        {
            if ( !VOSource.isPlaying && VOSource.clip != null )
            {
                if ( OnVOComplete != null )
                {
                    // Cleared before the handler runs, so a VO started from the handler is not
                    // wiped afterwards.
                    VOSource.clip = null;
                    OnVOComplete( CurrentVOID );
                }
            }
        }
    }

    #endregion

    #region Utility

    /// <summary>
    /// Loads a platform and language specific Asset Bundle from Streaming Assets or persistent storage, or downloads it from the download URL
    /// </summary>
    public IEnumerator DownloadAssetBundle()
    {
        // Languages are chosen first because every path below is built from them. Categories that
        // are not localized keep the DefaultAudioPath language set in Setup.
        if ( Settings.UseLocalizedMusic )
        {
            SetMusicLanguage();
        }
        if ( Settings.UseLocalizedSFX )
        {
            SetSFXLanguage();
        }
        if ( Settings.UseLocalizedVO )
        {
            SetVOLanguage();
        }

        //Check if assets exist in streaming assets. If we find files here, no need to download.
        bool streamingMusicFound = false;
        bool streamingSFXFound = false;
        bool streamingVOFound = false;

        // The lookup order is streaming assets, then persistent storage, then the download URL.
        // Each stage stops early once every localized category has been found.
        string directoryPath = Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform;
        string musicPath = Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + MusicLanguage + "_music";
        string sfxPath = Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + SFXLanguage + "_sfx";
        string voPath = Application.streamingAssetsPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + VOLanguage + "_vo";

        //Check Music At Streaming Assets
        if ( Settings.UseLocalizedMusic )
        {
            if ( File.Exists( musicPath ) )
            {
                // Unload(true) destroys the clips already taken from the old bundle, including
                // those still held in StoredMusicSets or assigned to a source. ReloadMusic then
                // refills the stored sets from the new bundle.
                BundleMusic.Unload( true );
                BundleMusic = AssetBundle.LoadFromFile( musicPath );
                ReloadMusic();
                streamingMusicFound = true;
            }
        }
        else
        {
            //Dont download
            streamingMusicFound = true;
        }

        //Check SFX At Streaming Assets
        if ( Settings.UseLocalizedSFX )
        {
            if ( File.Exists( sfxPath ) )
            {
                BundleSFX.Unload( true );
                BundleSFX = AssetBundle.LoadFromFile( sfxPath );
                ReloadSFX();
                streamingSFXFound = true;
            }
        }
        else
        {
            //Dont download
            streamingSFXFound = true;
        }

        //Check VO At Streaming Assets
        if ( Settings.UseLocalizedVO )
        {
            if ( File.Exists( voPath ) )
            {
                BundleVO.Unload( true );
                BundleVO = AssetBundle.LoadFromFile( voPath );
                ReloadVO();
                streamingVOFound = true;
            }
        }
        else
        {
            //Dont download
            streamingVOFound = true;
        }

        if ( streamingMusicFound && streamingSFXFound && streamingVOFound )
        {
            if ( OnAssetBundleProgress != null )
            {
                OnAssetBundleProgress( 1 );
            }

            if ( OnAssetBundleComplete != null )
            {
                OnAssetBundleComplete( true );
            }

            yield break;
        }

        //Check if assets exist in persistant storage. Only download if file is not found for this Version.
        directoryPath = Application.persistentDataPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform;
        musicPath = Application.persistentDataPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + MusicLanguage + "_music";
        sfxPath = Application.persistentDataPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + SFXLanguage + "_sfx";
        voPath = Application.persistentDataPath + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + VOLanguage + "_vo";

        // These start from the streaming results, so a category found there is not counted as
        // missing. A localized file in persistent storage is still loaded below and replaces the
        // streaming copy.
        bool persistantMusicFound = streamingMusicFound;
        bool persistantSFXFound = streamingSFXFound;
        bool persistantVOFound = streamingVOFound;

        //Check Music At Persistant Storage
        if ( Settings.UseLocalizedMusic )
        {
            if ( File.Exists( musicPath ) )
            {
                BundleMusic.Unload( true );
                BundleMusic = AssetBundle.LoadFromFile( musicPath );
                ReloadMusic();
                persistantMusicFound = true;
            }
        }
        else
        {
            //Dont download
            persistantMusicFound = true;
        }

        //Check SFX At Persistant Storage
        if ( Settings.UseLocalizedSFX )
        {
            if ( File.Exists( sfxPath ) )
            {
                BundleSFX.Unload( true );
                BundleSFX = AssetBundle.LoadFromFile( sfxPath );
                ReloadSFX();
                persistantSFXFound = true;
            }
        }
        else
        {
            //Dont download
            persistantSFXFound = true;
        }

        //Check VO At Persistant Storage
        if ( Settings.UseLocalizedVO )
        {
            if ( File.Exists( voPath ) )
            {
                BundleVO.Unload( true );
                BundleVO = AssetBundle.LoadFromFile( voPath );
                ReloadVO();
                persistantVOFound = true;
            }
        }
        else
        {
            //Dont download
            persistantVOFound = true;
        }

        if ( persistantMusicFound && persistantSFXFound && persistantVOFound )
        {
            if ( OnAssetBundleProgress != null )
            {
                OnAssetBundleProgress( 1 );
            }

            if ( OnAssetBundleComplete != null )
            {
                OnAssetBundleComplete( true );
            }

            yield break;
        }

        //Begin Downloads

        //URLs
        string musicURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + MusicLanguage + "_music";
        string sfxURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + SFXLanguage + "_sfx";
        string voURL = Settings.DownloadURL + "/AssetBundles/" + Settings.BundleVersion + "/" + Platform + "/" + VOLanguage + "_vo";

        bool downloadMusicFound = false;
        bool downloadSFXFound = false;
        bool downloadVOFound = false;

        int currDownload = 0;
        int totalDownloads = 0;

        if ( Settings.UseLocalizedMusic && !persistantMusicFound )
        {
            totalDownloads++;
        }

        if ( Settings.UseLocalizedSFX && !persistantSFXFound )
        {
            totalDownloads++;
        }

        if ( Settings.UseLocalizedVO && !persistantVOFound )
        {
            totalDownloads++;
        }

        // totalDownloads is at least 1 here. This point is reached only when some localized
        // category was found in neither location, and each such category is counted above. Two
        // downloads give chunks of 0.5.
        float percentChunk = 1f / totalDownloads;

        //Check Music at Download
        if ( Settings.UseLocalizedMusic && !persistantMusicFound )
        {
            WWW request = new WWW( musicURL );

            //Wait until we are done download to continue.
            while ( !request.isDone )
            {
                // Overall progress is the finished downloads plus the current one's share. With
                // two downloads and the second at 40%: 1 × 0.5 + 0.4 × 0.5 = 0.7.
                float bundleProgress = currDownload * percentChunk + ( request.progress * percentChunk );

                if ( OnAssetBundleProgress != null )
                {
                    OnAssetBundleProgress( bundleProgress );
                }

                yield return null;
            }

            // This is counted before the error check, so a failed download still moves the
            // progress base forward for the next one.
            currDownload++;

            //No error, so lets save bytes to persistant storage manually.
            if ( string.IsNullOrEmpty( request.error ) )
            {
                //Create directories before writing
                Directory.CreateDirectory( directoryPath );

                //Write File
                File.WriteAllBytes( musicPath, request.bytes );

                // The bytes were saved first, so a later run finds this bundle in persistent
                // storage and skips the download. The held bundle is then replaced by the one from
                // the response.
                BundleMusic.Unload( true );
                BundleMusic = request.assetBundle;
                ReloadMusic();

                downloadMusicFound = true;
            }
            else
            {
                // On failure the language goes back to DefaultAudioPath and the bundle loaded
                // earlier is kept. The overall result below becomes false.
                SetMusicLanguageFallback();
                downloadMusicFound = false;
            }

            request.Dispose();
        }
        else
        {
            //Dont download
            downloadMusicFound = true;
        }

        //Check SFX at Download
        if ( Settings.UseLocalizedSFX && !persistantSFXFound )
        {
            WWW request = new WWW( sfxURL );

            //Wait until we are done download to continue.
            while ( !request.isDone )
            {
                float bundleProgress = currDownload * percentChunk + ( request.progress * percentChunk );

                if ( OnAssetBundleProgress != null )
                {
                    OnAssetBundleProgress( bundleProgress );
                }

                yield return null;
            }

            currDownload++;

            //No error, so lets save bytes to persistant storage manually.
            if ( string.IsNullOrEmpty( request.error ) )
            {
                //Create directories before writing
                Directory.CreateDirectory( directoryPath );

                //Write File
                File.WriteAllBytes( sfxPath, request.bytes );

                BundleSFX.Unload( true );
                BundleSFX = request.assetBundle;
                ReloadSFX();

                downloadSFXFound = true;
            }
            else
            {
                SetSFXLanguageFallback();
                downloadSFXFound = false;
            }

            request.Dispose();
        }
        else
        {
            //Dont download
            downloadSFXFound = true;
        }

        //Check VO at Download
        if ( Settings.UseLocalizedVO && !persistantVOFound )
        {
            WWW request = new WWW( voURL );

            //Wait until we are done download to continue.
            while ( !request.isDone )
            {
                float bundleProgress = currDownload * percentChunk + ( request.progress * percentChunk );

                if ( OnAssetBundleProgress != null )
                {
                    OnAssetBundleProgress( bundleProgress );
                }

                yield return null;
            }

            currDownload++;

            //No error, so lets save bytes to persistant storage manually.
            if ( string.IsNullOrEmpty( request.error ) )
            {
                //Create directories before writing
                Directory.CreateDirectory( directoryPath );

                //Write File
                File.WriteAllBytes( voPath, request.bytes );
                
                BundleVO.Unload( true );
                BundleVO = request.assetBundle;
                ReloadVO();

                downloadVOFound = true;
            }
            else
            {
                SetVOLanguageFallback();
                downloadVOFound = false;
            }

            request.Dispose();
        }
        else
        {
            //Dont download
            downloadVOFound = true;
        }

        // A category that needed no download counts as found, so false means at least one
        // attempted download returned an error.
        if ( downloadMusicFound && downloadSFXFound && downloadVOFound )
        {
            //All required downloads succeeded.
            if ( OnAssetBundleComplete != null )
            {
                OnAssetBundleComplete( true );
            }
        }
        else
        {
            //At least one download failed.
            if ( OnAssetBundleComplete != null )
            {
                OnAssetBundleComplete( false );
            }
        }
    }

    /// <summary>
    /// Reload the music from the loaded bundle
    /// </summary>
    void ReloadMusic()
    {
        // The keys are copied before UnloadAllMusic empties the dictionary. Each previously stored
        // set is then loaded whole from the current bundle, so sets that held only some clips come
        // back with all of them.
        List<string> files = StoredMusicSets.Keys.ToList();

        UnloadAllMusic();

        foreach ( var file in files )
        {
            CuriousSoundMusic set = (CuriousSoundMusic)System.Enum.Parse( typeof( CuriousSoundMusic ), file.Replace( "/", "__" ) );

            LoadMusicSet( set );
        }
    }

    /// <summary>
    /// Reload the SFX from the loaded bundle
    /// </summary>
    void ReloadSFX()
    {
        // The keys are copied before UnloadAllSFX clears them. Each set is then reloaded whole
        // from the current SFX bundle.
        List<string> files = StoredSFXSets.Keys.ToList();

        UnloadAllSFX();

        foreach ( var file in files )
        {
            CuriousSoundSFX set = (CuriousSoundSFX)System.Enum.Parse( typeof( CuriousSoundSFX ), file.Replace( "/", "__" ) );

            LoadSFXSet( set );
        }
    }

    /// <summary>
    /// Reload the VO from the loaded bundle
    /// </summary>
    void ReloadVO()
    {
        // The keys are copied before UnloadAllVO clears them. Each set is then reloaded whole from
        // the current VO bundle.
        List<string> files = StoredVOSets.Keys.ToList();

        UnloadAllVO();

        foreach ( var file in files )
        {
            CuriousSoundVO set = (CuriousSoundVO)System.Enum.Parse( typeof( CuriousSoundVO ), file.Replace( "/", "__" ) );

            LoadVOSet( set );
        }
    }

    /// <summary>
    /// Directly mute the volume of the source channels. This doesn't set any variables to opposite of mute, just use a true false swtich to mute on and off.
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetDebugMuteMaster( bool mute )
    {
        // Only the enabled state of the three main sources changes. The Is*Muted flags and the
        // looping sources are left alone, so a later SetMute call overrides this.
        MusicSource.enabled = !mute;
        SFXSource.enabled = !mute;
        VOSource.enabled = !mute;
    }

    /// <summary>
    /// Directly mute the volume of the source channels. This doesn't set any variables to opposite of mute, just use a true false swtich to mute on and off.
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetDebugMuteMusic( bool mute )
    {
        MusicSource.enabled = !mute;
    }

    /// <summary>
    /// Directly mute the volume of the source channels. This doesn't set any variables to opposite of mute, just use a true false swtich to mute on and off.
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetDebugMuteSFX( bool mute )
    {
        SFXSource.enabled = !mute;
    }

    /// <summary>
    /// Directly mute the volume of the source channels. This doesn't set any variables to opposite of mute, just use a true false swtich to mute on and off.
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetDebugMuteVO( bool mute )
    {
        VOSource.enabled = !mute;
    }

    /// <summary>
    /// Sets the mute value of the master channel, and mutes the volume of all sources
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetMuteMaster( bool mute )
    {
        IsMusicMuted = mute;
        IsSFXMuted = mute;
        IsVOMuted = mute;

        MusicSource.enabled = !IsMusicMuted;
        SFXSource.enabled = !IsSFXMuted;
        VOSource.enabled = !IsVOMuted;
        // Looping SFX sources are separate components, so the flag is applied to each one in turn.
        foreach ( var source in LoopingSources )
        {
            source.Value.enabled = !IsSFXMuted;
        }
    }

    /// <summary>
    /// Sets the mute value of the music channel and mutes the volume of the source
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetMuteMusic( bool mute )
    {
        IsMusicMuted = mute;
        MusicSource.enabled = !IsMusicMuted;
    }

    /// <summary>
    /// Sets the mute value of the SFX channel and mutes the volume of the source
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetMuteSFX( bool mute )
    {
        IsSFXMuted = mute;
        SFXSource.enabled = !IsSFXMuted;
        foreach ( var source in LoopingSources )
        {
            source.Value.enabled = !IsSFXMuted;
        }
    }

    /// <summary>
    /// Sets the mute value of the VO channel and mutes the volume of the source
    /// </summary>
    /// <param name="mute">true/false</param>
    public void SetMuteVO( bool mute )
    {
        IsVOMuted = mute;
        VOSource.enabled = !IsVOMuted;
    }

    /// <summary>
    /// Sets the master channel volume for the entire audio mixer. Value must be between 0 and 1.
    /// </summary>
    /// <param name="volume">Float</param>
    public void SetMasterChannelVolume( float volume )
    {
        // "masterVolume" must match an exposed parameter on the mixer. If it does not, SetFloat
        // returns false and nothing changes.
        CuriousSoundMixer.SetFloat( "masterVolume", CalculateDecibels( volume ) );
    }

    /// <summary>
    /// Returns the current value for the master channel as a float inbetween 0 and 1.
    /// </summary>
    /// <returns>Float</returns>
    public float GetMasterChannelVolume()
    {
        float value = 0;
        CuriousSoundMixer.GetFloat( "masterVolume", out value );
        return CalculateVolume( value );
    }

    /// <summary>
    /// Sets the music channel volume for the entire audio mixer. Value must be between 0 and 1.
    /// </summary>
    /// <param name="volume">Float</param>
    public void SetMusicChannelVolume( float volume )
    {
        CuriousSoundMixer.SetFloat( "musicVolume", CalculateDecibels( volume ) );
    }

    /// <summary>
    /// Returns the current value for the music channel as a float inbetween 0 and 1.
    /// </summary>
    /// <returns>Float</returns>
    public float GetMusicChannelVolume()
    {
        float value = 0;
        CuriousSoundMixer.GetFloat( "musicVolume", out value );
        return CalculateVolume( value );
    }

    /// <summary>
    /// Sets the SFX channel volume for the entire audio mixer. Value must be between 0 and 1.
    /// </summary>
    /// <param name="volume">Float</param>
    public void SetSFXChannelVolume( float volume )
    {
        CuriousSoundMixer.SetFloat( "sfxVolume", CalculateDecibels( volume ) );
    }

    /// <summary>
    /// Returns the current value for the SFX channel as a float inbetween 0 and 1.
    /// </summary>
    /// <returns>Float</returns>
    public float GetSFXChannelVolume()
    {
        float value = 0;
        CuriousSoundMixer.GetFloat( "sfxVolume", out value );
        return CalculateVolume( value );
    }

    /// <summary>
    /// Sets the VO channel volume for the entire audio mixer. Value must be between 0 and 1.
    /// </summary>
    /// <param name="volume">Float</param>
    public void SetVOChannelVolume( float volume )
    {
        CuriousSoundMixer.SetFloat( "voVolume", CalculateDecibels( volume ) );
    }

    /// <summary>
    /// Returns the current value for the VO channel as a float inbetween 0 and 1.
    /// </summary>
    /// <returns>Float</returns>
    public float GetVOChannelVolume()
    {
        float value = 0;
        CuriousSoundMixer.GetFloat( "voVolume", out value );
        return CalculateVolume( value );
    }

    /// <summary>
    /// Useful to convert volume percent to decibels for the AudioMixer
    /// </summary>
    /// <param name="volumePercent">Between 0 and 1 percentage</param>
    /// <returns></returns>
    float CalculateDecibels( float volumePercent )
    {
        float min = -80;
        // 40 × log10 maps 1 to 0 dB, 0.5 to about -12 dB, 0.1 to -40 dB and 0.01 to -80 dB. Values
        // above 1 give gain: 2 gives about +12 dB.
        float decibels = 40 * Mathf.Log10( volumePercent );

        // Log10 of 0 is negative infinity, so zero and negative inputs are pinned to -80 dB
        // instead.
        if ( volumePercent <= 0 ) { decibels = min; }

        return decibels;
    }

    /// <summary>
    /// Useful to convert volume decibels from AudioMixer to percentage of 1
    /// </summary>
    /// <param name="volumeDecibels">Volume in decibels</param>
    /// <returns></returns>
    float CalculateVolume( float volumeDecibels )
    {
        // This is the inverse of CalculateDecibels. -80 dB reads back as 0.01, so a channel set to
        // volume 0 is reported as 0.01, not 0.
        float volume = Mathf.Pow( 10, volumeDecibels / 40 );
        return volume;
    }

    /// <summary>
    /// Used to consolidate debug logs
    /// </summary>
    /// <param name="value"></param>
    void Log( string value )
    {
        // The rich-text color tags make the Unity console show these messages in yellow.
        Debug.Log( "<color=yellow>" + value + "</color>" );
    }

    #endregion
}

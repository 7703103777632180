/*
 * Resolves the app's language once and serves strings from per-language JSON resources. Load asks
 * an Android plugin for the device language and dialect, or uses the settings' editor values when
 * that call throws. It then replaces each one independently with the configured fallback if it is
 * not in the supported lists. Lookups load 'Localization Strings/<language>_strings', cache the
 * parsed JSON by file name and walk a slash-separated path through it.
 */
using UnityEngine;
using SimpleJSON;

public class CuriousLocalization {

	/// <summary>
	/// The raw values are what the device or editor reports; the _SUPPORTED pair holds what lookups
	/// actually use after fallback.
	/// </summary>
	private static string LANGUAGE = null;
	private static string LANGUAGE_DIALECT;
	private static string LANGUAGE_SUPPORTED;
	private static string LANGUAGE_DIALECT_SUPPORTED;

	private static bool isSetup = false;

    private static string currentLocalizationFileName;
    private static JSONNode currentLocalizationJSON;

	static string Android_GetSystemLanguageShort()
    {
        AndroidJavaObject localization = new AndroidJavaObject("com.minotia.curiouslocalization.CuriousLocalization");
        string langCode = localization.Call<string>("GetSystemLanguageShort");
        return langCode;
	}

    static string Android_GetSystemLanguage()
    {
        AndroidJavaObject localization = new AndroidJavaObject("com.minotia.curiouslocalization.CuriousLocalization");
        string langCode = localization.Call<string>("GetSystemLanguage");
        return langCode;
    }

    /// <summary>
    /// Runs before the first scene loads; GetLanguage and GetLanguageWithDialect also call it, and
    /// isSetup makes every call after the first return at once.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Load()
    {
    	if(isSetup)
    	{
    		return;
    	}

		isSetup = true;

		CuriousLocalization_Settings settings = Resources.Load<CuriousLocalization_Settings>("CuriousLocalizationSettings");

		try
		{
			LANGUAGE = Android_GetSystemLanguageShort();
			LANGUAGE_DIALECT = Android_GetSystemLanguage();
		}
		catch(System.Exception)
		{
			// If the plugin call throws, as it does when not running on Android, the editor
			// settings supply the language and dialect.
			LANGUAGE = settings.EditorLanguage;
			LANGUAGE_DIALECT = settings.EditorLanguageDialect;
		}

		LANGUAGE_SUPPORTED = LANGUAGE;
		LANGUAGE_DIALECT_SUPPORTED = LANGUAGE_DIALECT;


		bool findLanguage = false;

		foreach(string lang in settings.SupportedLanguages)
		{
			// Matching ignores case, and language and dialect fall back separately; e.g. a device
			// reporting fr and fr-ca under the default settings ends up with en and en-us.
			if(LANGUAGE_SUPPORTED.ToLower() == lang.ToLower())
			{
				findLanguage = true;
				break;
			}
		}

		bool findDialect = false;

		foreach(string dialect in settings.SupportedDialects)
		{
			if(LANGUAGE_DIALECT_SUPPORTED.ToLower() == dialect.ToLower())
			{
				findDialect = true;
				break;
			}
		}


		if(findLanguage == false)
		{
			LANGUAGE_SUPPORTED = settings.FallbackLanguage;
		}

		if(findDialect == false)
		{
			LANGUAGE_DIALECT_SUPPORTED = settings.FallbackLanguageDialect;
		}


		Debug.Log("<color=magenta>Localization Language: " + LANGUAGE + "</color>");
		Debug.Log("<color=magenta>Localization Language Dialect: " + LANGUAGE_DIALECT + "</color>");

		Debug.Log("<color=magenta>Localization Supported Language: " + LANGUAGE_SUPPORTED + "</color>");
		Debug.Log("<color=magenta>Localization Supported Language Dialect: " + LANGUAGE_DIALECT_SUPPORTED + "</color>");
    }

	public static string GetLanguage(bool useFallback = true)
	{
		Load();

		if(useFallback)
		{
			return LANGUAGE_SUPPORTED;
		}
		else
		{
			return LANGUAGE;
		}
	}

	public static string GetLanguageWithDialect(bool useFallback = true)
	{
		Load();

		if(useFallback)
		{
			return LANGUAGE_DIALECT_SUPPORTED;
		}
		else
		{
			return LANGUAGE_DIALECT;
		}
	}

//METHODS

	public static string GetLocalizedString(string idPath, int index = -1)
	{
		string lang = GetLanguage(true);
        string fileName = lang + "_strings";

		// Parsing happens only when the language's file name changes; otherwise the cached JSON is
		// reused.
		if(currentLocalizationFileName != fileName)
		{
            currentLocalizationFileName = fileName;
            TextAsset file = Resources.Load<TextAsset>("Localization Strings/" + fileName);
			currentLocalizationJSON = JSON.Parse(file.text);
		}

		// Each segment indexes one level deeper, e.g. 'menu/title' reads json['menu']['title'].
		string[] idPathArray = idPath.Split('/');
		JSONNode jsonNode = currentLocalizationJSON;

		foreach(string id in idPathArray)
		{
			jsonNode = jsonNode[id];
		}

        // A non-negative index picks that element of an array node; -1 returns the node's own
        // value.
        if(index >= 0)
        {
            return jsonNode[index].Value;
        }

		return jsonNode.Value;
	}

    /// <summary>
    /// Same lookup as GetLocalizedString but returns the node itself, for callers that need arrays
    /// or objects.
    /// </summary>
    public static SimpleJSON.JSONNode GetLocalizedJSONNode(string idPath)
    {
        string lang = GetLanguage(true);
        string fileName = lang + "_strings";
        
        if(currentLocalizationFileName != fileName)
        {
            currentLocalizationFileName = fileName;
            TextAsset file = Resources.Load<TextAsset>("Localization Strings/" + fileName);
            currentLocalizationJSON = JSON.Parse(file.text);
        }

        string[] idPathArray = idPath.Split('/');
        JSONNode jsonNode = currentLocalizationJSON;

        foreach(string id in idPathArray)
        {
            jsonNode = jsonNode[id];
        }

        return jsonNode;
    }
}

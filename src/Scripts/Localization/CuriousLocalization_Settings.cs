/*
 * Asset loaded from Resources as CuriousLocalizationSettings, holding the editor language, the
 * fallbacks, and the supported language and dialect lists.
 */
using UnityEngine;

public class CuriousLocalization_Settings : ScriptableObject
{
	public string EditorLanguage = "en";
	public string EditorLanguageDialect = "en-us";

	public string FallbackLanguage = "en";
	public string FallbackLanguageDialect = "en-us";

	public string[] SupportedLanguages = new string[]{"en"};
	public string[] SupportedDialects = new string[]{"en-us"};
}

// Stand-in for the Android system plug-ins the game reaches by Java class name (com.minotia.curiouslocalization.CuriousLocalization).
using System.Globalization;

namespace UnityEngine
{
    static class AndroidSystem
    {
        // The phone's display language: the process UI culture (from LANG; the player fixes only CurrentCulture), e.g. "fr", "fr-fr".
        class CuriousLocalization : IAndroidPlugin
        {
            public object Call(string method, object[] args)
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                return method == "GetSystemLanguageShort" ? c.TwoLetterISOLanguageName : c.Name.ToLowerInvariant();
            }
            public object GetStatic(string field) { return null; }
        }

        internal static void Register()
        {
            AndroidPlugins.Register("com.minotia.curiouslocalization.CuriousLocalization", args => new CuriousLocalization());
        }
    }
}

// Stand-in for the Android system plug-ins the game reaches by Java class name (com.minotia.curiouslocalization.CuriousLocalization).
using System.Globalization;

namespace UnityEngine
{
    static class AndroidSystem
    {
        // The system language, as the phone's locale gives it: from the process culture (LANG), e.g. "fr" and "fr-fr".
        class CuriousLocalization : IAndroidPlugin
        {
            public object Call(string method, object[] args)
            {
                CultureInfo c = CultureInfo.CurrentCulture;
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

/*
 * Checks how CuriousLocalization chooses its language and looks up strings. An unsupported system
 * language is replaced by en for lookups while the raw language and dialect can still be read. A
 * missing Android plug-in leaves the editor's language in use. Each test clears the private
 * isSetup flag by reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void UnsupportedLanguageFallsBackToEnglishAndTextsAreLookedUp()
    {
        CultureInfo saved = CultureInfo.CurrentUICulture;
        try
        {
            // French is set as the UI culture before the world is reset.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Harness.Empty();
            // CuriousLocalization reads the language once a process: make it read it again.
            typeof(CuriousLocalization).GetField("isSetup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

            // GetLanguage() gives the supported language, en; with false it gives the system
            // language, fr, and the dialect form comes back in lower case as fr-fr.
            Assert.Equal("en", CuriousLocalization.GetLanguage());
            Assert.Equal("fr", CuriousLocalization.GetLanguage(false));
            Assert.Equal("fr-fr", CuriousLocalization.GetLanguageWithDialect(false));
            Assert.Contains(Engine.Lines, l => l.Contains("Localization Supported Language: en<"));

            Assert.Equal("Reset Progress", CuriousLocalization.GetLocalizedString("legal/trash-progress/title"));
            // The index picks entry 2 of the legal/buttons array; a path that does not exist gives
            // null.
            Assert.Equal("Privacy Policy", CuriousLocalization.GetLocalizedString("legal/buttons", 2));
            Assert.True(CuriousLocalization.GetLocalizedJSONNode("legal/no-such-page") == null);

            var page = new GameObject("Body");
            // The page is built inactive, so IDPath and Index are both set before the item becomes
            // active; one step later the Text holds entry 1 of the body.
            page.SetActive(false);
            Text text = page.AddComponent<Text>();
            var item = page.AddComponent<CuriousLocalizationItem>();
            item.IDPath = "legal/user-agreement/body";
            item.Index = 1;
            page.SetActive(true);
            Engine.Step();
            Assert.Equal("By using it you agree to these terms.", text.text);
        }
        finally
        {
            // Restores the UI culture even when an assertion fails, since other tests read it.
            CultureInfo.CurrentUICulture = saved;
        }
    }

    [Fact]
    public void WithoutTheAndroidPlugInTheEditorLanguageIsUsed()
    {
        const string plugIn = "com.minotia.curiouslocalization.CuriousLocalization";
        Harness.Empty();
        // Registers a handler for the plug-in that throws as if the Java class were missing.
        AndroidPlugins.Register(plugIn, args => throw new Exception("java.lang.ClassNotFoundException: " + plugIn));
        try
        {
            typeof(CuriousLocalization).GetField("isSetup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // With the plug-in failing, the language is en and the dialect en-us, and lookups
            // still work.
            Assert.Equal("en", CuriousLocalization.GetLanguage(false));
            Assert.Equal("en-us", CuriousLocalization.GetLanguageWithDialect());
            Assert.Equal("Reset Progress", CuriousLocalization.GetLocalizedString("legal/trash-progress/title"));
        }
        finally
        {
            // Runs in finally, whether or not an assertion fails, and calls the non-public static
            // Register of UnityEngine.AndroidSystem, found by reflection.
            typeof(AndroidPlugins).Assembly.GetType("UnityEngine.AndroidSystem").GetMethod("Register", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }
    }
}

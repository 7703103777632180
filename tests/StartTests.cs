/*
 * Boots the whole app through Harness and plays it as a player would, tapping and dragging on
 * screen objects while advancing simulated time. It then checks the active scene, engine output
 * lines, object positions, files in the data directory and SaveManager flags. Boot runs
 * Doll.Install, turns the connection popup back on and runs to the title screen. It can take a
 * data directory, so a later Boot on the same directory acts as a restart. ToLevelSelectOffline is
 * the shared path from the title into LevelSelect past the popup. The last test drives SaveManager
 * directly in an empty world and reads back the saved JSON.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

// App start, title, legal screens, reset, loader, tutorials and saves, through the scenes as the player loads them.
public class StartTests
{
    static string Scene => SceneManager.GetActiveScene().name;

    // Boots the app (a fresh process: the connection popup shows once) and runs it to the title screen.
    static void Boot(string data = null)
    {
        Doll.Install();
        SaveManager.ShowConnectionPopup = true;
        Harness.Boot(data);
        Harness.Frames(3);
    }

    static Transform Find(string path) => GameObject.Find(path).transform;

    /// <summary>
    /// Input blocker under the loader camera; the tests expect it off at the title and again once
    /// LevelSelect is reached.
    /// </summary>
    static GameObject Blocker => LoaderManager.instance.transform.Find("LoaderCamera/Anchor (MiddleCenter)/InputBlocker").gameObject;

    /// <summary>
    /// Presses at from, moves in 21 equal steps until step 20 lands on from + dx, and releases
    /// there, so the slider sees one continuous drag.
    /// </summary>
    static void Drag(Vector2 from, float dx)
    {
        for (int i = 0; i <= 20; i++) Harness.Touch(from + new Vector2(dx * i / 20, 0), true);
        Harness.Touch(from + new Vector2(dx, 0), false);
    }

    // Title's play to LevelSelect, then the connection popup's offline choice.
    static void ToLevelSelectOffline()
    {
        Harness.Tap("Title/PlayButton");
        Engine.Run(2f);
        Assert.Equal("LevelSelect", Scene);
        Harness.Tap("Toy Manager/ToyCamera/Anchor (MiddleCenter)/Connection Popup/OfflineButton");
    }

    [Fact]
    public void BootSetsUpTheManagersPlaysTheSplashAndReachesTitleWithMenuMusicFadingIn()
    {
        Boot();
        Assert.Equal("Title", Scene);
        foreach (var line in new[] { "Loader Manager Setup!", "Tutorial Manager Setup!", "Toy Manager Setup!", "[movie] Videos/RalreliaSplash.mp4", "[scene] Title" })
            Assert.Contains(line, Engine.Lines);
        // No lookup during boot reports "(missing)".
        Assert.DoesNotContain(Engine.Lines, l => l.Contains("(missing)"));
        foreach (var cam in new[] { LoaderManager.instance.transform.Find("LoaderCamera"), TutorialManager.instance.transform.Find("TutorialCamera"),
            ToyManager.instance.transform.Find("ToyCamera"), PauseManager.instance.transform.Find("PauseCamera") })
            Assert.NotNull(cam);
        Assert.False(Blocker.activeSelf);

        // The volume checkpoints trace the title music: clip set but volume at most 0.1 at 1 s,
        // about half at 1.5 s, full by 2.1 s.
        AudioSource music = CuriousSound.instance.GetComponents<AudioSource>()[0];
        Assert.Null(music.clip);
        Engine.Run(1f); // the crossfade first fades out the (silent) music before
        Assert.Equal("menu-bg-loop", music.clip.name);
        Assert.InRange(music.volume, 0f, 0.1f);
        Engine.Run(0.5f);
        Assert.InRange(music.volume, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.Equal(1f, music.volume);

        // The title's shine turns at its speed (ConstantRotation, 30 degrees a second).
        float z = Find("Title/Shine").eulerAngles.z;
        Engine.Run(1f);
        // Compared to one decimal place after one second of frames.
        Assert.Equal(30f, Find("Title/Shine").eulerAngles.z - z, 1);
    }

    [Fact]
    public void PlayFadesTheLoaderInBlocksInputGoesThroughLoaderAndReachesLevelSelect()
    {
        Boot();
        Engine.Lines.Clear();
        Harness.Tap("Title/PlayButton");
        Assert.True(Harness.Logged("[sound] SFX CodingButton"));
        // The tap also logs a Title screen-view event in its first time bucket.
        Assert.True(Harness.Logged("Screen Viewed {Screen: Title, Time: 0 to 10 seconds}"));
        var background = GameObject.Find("Loader Manager/LoaderCamera/Anchor (MiddleCenter)/Background").GetComponent<tk2dSprite>();
        // Five frames in, the loader background is partway through its fade, neither clear nor
        // opaque.
        Harness.Frames(5);
        Assert.InRange(background.color.a, 0.1f, 0.99f);
        Harness.Tap("Title/PlayButton"); // under the input blocker
        // Only one CodingButton line exists, so the blocked tap played nothing.
        Assert.Single(Engine.Lines, l => l.Contains("CodingButton"));

        Engine.Run(0.5f);
        // Within 0.5 s the Loader scene comes up and then LevelSelect, in that order.
        Assert.Equal(new[] { "[scene] Loader", "[scene] LevelSelect" }, Engine.Lines.Where(l => l.StartsWith("[scene]")));
        Engine.Run(1f);
        Assert.Equal("LevelSelect", Scene);
        // Once in LevelSelect, the loader hides its background and releases input.
        Assert.False(background.gameObject.activeSelf);
        Assert.False(Blocker.activeSelf);
    }

    [Fact]
    public void LegalMenuSlidesInSectionsSlideOneAtATimeAndScrollToTheTop()
    {
        Boot();
        Harness.Tap("LegalButton");
        Engine.Run(1.1f);
        // After the slide the legal panel sits at y -128 and the legal button is gone.
        Assert.Equal(-128f, Find("legalManager").position.y);
        Assert.Null(GameObject.Find("LegalButton"));
        var privacyScroll = Find("legalManager/Sections/PrivacyPolicy/Scroll View").GetComponent<ScrollRect>();
        // Scrolled to the bottom so the later check can show that opening the section returns it
        // to the top.
        privacyScroll.verticalNormalizedPosition = 0;

        Harness.Tap("legalManager/TrashProgressButton");
        Harness.Tap("legalManager/PrivacyPolicyButton"); // still sliding: ignored
        Engine.Run(0.6f);
        // After the slide TrashProgress is at x 0, while UserAgreement has moved off to -2500.
        Assert.Equal(0f, Find("legalManager/Sections/TrashProgress").position.x);
        Assert.Equal(-2500f, Find("legalManager/Sections/UserAgreement").position.x);

        Harness.Tap("legalManager/PrivacyPolicyButton");
        Engine.Run(0.6f);
        Assert.Equal(0f, Find("legalManager/Sections/PrivacyPolicy").position.x);
        Assert.Equal(1f, privacyScroll.verticalNormalizedPosition);
        Harness.Tap("legalManager/Sections/PrivacyPolicy/Scroll View/PolicyLink");
        Assert.True(Harness.Logged("web view: http://localhost/privacy-policy"));

        // Going back slides the panel down to -1496 and restores the logo position and the legal
        // button.
        Harness.Tap("LegalBackButton");
        Engine.Run(1.1f);
        Assert.Equal(-1496f, Find("legalManager").position.y);
        Assert.Equal(new Vector3(0, 300, 0), Find("Title/logo").position);
        Assert.NotNull(GameObject.Find("LegalButton"));
    }

    [Fact]
    public void DraggingTheTrashSliderToItsEndErasesTheSaveAndPrefsAndRestarts_AShortDragDoesNot()
    {
        // A fresh data directory lets the test check exactly which files the reset deletes.
        string data = Harness.NewDataDir();
        Boot(data);
        SaveManager.AddSectionComplete("levelselect");
        PlayerPrefs.SetString("LastToy", "doll");
        Harness.Tap("LegalButton");
        Engine.Run(1.1f);
        Harness.Tap("legalManager/TrashProgressButton");
        Engine.Run(0.6f);
        var slider = GameObject.Find("legalManager/Sections/TrashProgress/TrashSlider");
        Vector2 start = Harness.ScreenOf(slider);
        string save = Path.Combine(data, "localuser", "SaveGame.json");

        // A 500 px drag stops short of the end: the slider returns to its start, the save stays
        // and the scene remains Title.
        Drag(start, 500);
        Engine.Run(0.5f);
        Assert.True(File.Exists(save));
        Assert.Equal(start, Harness.ScreenOf(slider));
        Assert.Equal("Title", Scene);

        Engine.Lines.Clear();
        // 820 px reaches the end: the icon turns to the check sprite and the app restarts through
        // Init.
        Drag(start, 820);
        Assert.Equal("gem_check", slider.transform.Find("icon").GetComponent<tk2dSprite>().sprite);
        Engine.Run(0.5f);
        Assert.True(Harness.Logged("[scene] Init"));
        // The reset empties localuser, deletes the PlayerPrefs file and key, and clears the
        // section flag in memory.
        Assert.Empty(Directory.GetFiles(Path.Combine(data, "localuser")));
        Assert.False(File.Exists(Path.Combine(data, "PlayerPrefs.json")));
        Assert.False(PlayerPrefs.HasKey("LastToy"));
        Assert.False(SaveManager.CheckSectionComplete("levelselect"));
        // 0.2 s more takes the restart back to Title.
        Engine.Run(0.2f);
        Assert.Equal("Title", Scene);
    }

    [Fact]
    public void ATutorialWithVOIsDismissedAfterItsVOSavesItsSectionAndChainsToTheNext()
    {
        Boot();
        ToLevelSelectOffline();
        var tutorials = TutorialManager.instance;
        Assert.Equal("tut-intro-offline-1", tutorials.GetCurrentTutorial());
        // Entering LevelSelect offline shows the first intro tutorial and plays VO 0.6.
        Assert.True(Harness.Logged("[sound] VO 0.6"));
        float vo = CuriousSound.instance.GetVOChainTime(new[] { "0.6" }, CuriousSoundVO.All);
        Assert.InRange(vo, 1f, 10f);

        // 0.1 s before the VO ends the tutorial is still up and its section unsaved; 0.1 s after,
        // the section is saved and the next tutorial is current.
        Engine.Run(vo - 0.1f);
        Assert.Equal("tut-intro-offline-1", tutorials.GetCurrentTutorial());
        Assert.False(SaveManager.CheckSectionComplete("intro-offline"));
        Engine.Run(0.2f);
        Assert.True(SaveManager.CheckSectionComplete("intro-offline"));
        Assert.Equal("tut-levelselect-1", tutorials.GetCurrentTutorial()); // next: intro-offline-close starts the level select's

        // Shown again after hiding, the completed intro tutorial does not become current.
        tutorials.HideTutorial();
        tutorials.ShowTutorial(new TutorialData("tut-intro-offline-1"));
        Assert.NotEqual("tut-intro-offline-1", tutorials.GetCurrentTutorial());
    }

    [Fact]
    public void ACompletedSectionAndTheDollAnswerSurviveARestart()
    {
        string data = Harness.NewDataDir();
        Boot(data);
        ToLevelSelectOffline();
        // 12 s in LevelSelect is enough for the levelselect section to be saved.
        Engine.Run(12f);
        Assert.True(SaveManager.CheckSectionComplete("levelselect"));

        // Boot on the same directory reads the save back, including a doll-no answer.
        Boot(data);
        Assert.True(SaveManager.CheckSectionComplete("levelselect"));
        Assert.True(SaveManager.CheckNoToDoll());
        SaveManager.ShowConnectionPopup = false; // asked once a run
        Harness.Tap("Title/PlayButton");
        Engine.Run(4f);
        Assert.Equal("LevelSelect", Scene);
        // The saved section keeps the level select tutorial from showing again.
        Assert.False(Harness.Logged("tut-levelselect-1"));
    }

    [Fact]
    public void SaveManagerFlagsAreAddedCheckedRemovedAndReloaded()
    {
        string data = Harness.NewDataDir();
        // Empty world on its own data directory; the save is then loaded from there.
        Harness.Empty(data);
        SaveManager.LoadGeneral();
        Assert.False(SaveManager.CheckSectionComplete("coding"));
        Assert.False(SaveManager.CheckToyConnected());
        SaveManager.AddSectionComplete("coding");
        SaveManager.AddSectionComplete("drawing");
        // Removing a section drops its key, so the saved JSON below has no drawing entry.
        SaveManager.RemoveSectionComplete("drawing");
        SaveManager.AddToyConnected();
        SaveManager.AddNoToDoll();

        // Replacing the in-memory JSON and loading again shows the flags were written to disk.
        SaveManager.generalJSON = new SimpleJSON.JSONClass();
        SaveManager.LoadGeneral();
        Assert.True(SaveManager.CheckSectionComplete("coding"));
        Assert.False(SaveManager.CheckSectionComplete("drawing"));
        Assert.True(SaveManager.CheckToyConnected());
        Assert.True(SaveManager.CheckNoToDoll());
        Assert.False(SaveManager.CheckYesToDoll());
        SaveManager.AddYesToDoll(); // saves: the checks of missing keys added nothing
        // Keys appear in the order they were first added, and each flag is stored as the string
        // "true".
        Assert.Equal("{\"tutorial\":{\"section-coding\":\"true\"},\"toy-connected\":\"true\",\"doll-no\":\"true\",\"doll-yes\":\"true\"}",
            File.ReadAllText(Path.Combine(data, "localuser", "SaveGame.json")));
    }
}

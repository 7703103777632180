/*
 * Boots the whole game on one data folder per test and taps through Title into level select.
 * SaveManager's statics are set as on a first install before each boot. From there the tests take
 * the connection popup's online or offline path and follow the text ConnectionStatus shows. They
 * then check tutorials, menu sliders, back navigation, the free-play pause and the book library.
 * Results are read from the scene, the engine log and SaveGame.json in the data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CuriousToyCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Level select, the doll's connection and the pause on free play, from boot through Title's play button.
public class LevelSelectTests
{
	const string Popup = "Toy Manager/ToyCamera/Anchor (MiddleCenter)/Connection Popup";
	const string Necklace = "PushNecklaceTutorial(Clone)";
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own data folder and its own
	/// status list.
	/// </summary>
	readonly string data = Harness.NewDataDir();
	/// <summary>
	/// Status texts in the order they appeared; Run does not add a text that repeats the last
	/// entry.
	/// </summary>
	readonly List<string> seen = new List<string>();

	static string Status => GameObject.Find("Toy Manager/ToyCamera/Anchor (UpperRight)/ConnectionStatus/text").GetComponent<Text>().text;
	static string Tutorial => TutorialManager.instance.GetCurrentTutorial();
	/// <summary>
	/// Reads the save file that the game writes into this test's data folder.
	/// </summary>
	string Save => File.ReadAllText(data + "/localuser/SaveGame.json");

	// A fresh install (the game's statics as at app start): boot, Title, play.
	void ToLevelSelect(System.Action atTitle = null)
	{
		SaveManager.ShowConnectionPopup = true;
		SaveManager.DollOfflineMode = SaveManager.CogsworthIntroPlayed = false;
		Doll.Install();
		Harness.Boot(data);
		// atTitle runs after the boot and before the eight seconds at Title, so it can set up data
		// that level select reads later.
		atTitle?.Invoke();
		Engine.Run(8);
		Harness.Tap("PlayButton");
		Engine.Run(4);
	}

	// Offline, past the level select tutorials.
	void ToSplitScreen(System.Action atTitle = null)
	{
		ToLevelSelect(atTitle);
		Harness.Tap(Popup + "/OfflineButton");
		Engine.Run(10);
	}

	// Runs frames, noting each new status text.
	void Run(float seconds)
	{
		// Runs seconds × 60 steps, so Run(0.5f) is 30 steps; the status is read after each step.
		for (int i = 0; i < seconds * 60; i++)
		{
			Engine.Step();
			if (seen.Count == 0 || seen[^1] != Status) seen.Add(Status);
		}
	}

	/// <summary>
	/// Takes the online path: the doll comes on in range after the search starts, then its necklace
	/// is pressed, with time after each for the status to move on.
	/// </summary>
	void Connect()
	{
		ToLevelSelect();
		Harness.Tap(Popup + "/OnlineButton");
		Run(0.5f);
		Doll.Command("toy on");
		Run(1);
		Doll.Command("toy necklace");
		Run(1);
	}

	[Fact]
	public void FirstVisitPopup_OfflineButtonSavesNoDoll_AndStartsTheLevelSelectTutorial()
	{
		ToLevelSelect();
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		Assert.True(Harness.Logged("[sound] VO 0.1"));
		Harness.Tap(Popup + "/OfflineButton");
		Engine.Run(1);
		// The popup is no longer found among active objects once the offline choice is made.
		Assert.Null(GameObject.Find(Popup));
		Assert.True(SaveManager.DollOfflineMode);
		// The offline choice is written to SaveGame.json as "doll-no":"true".
		Assert.Contains("\"doll-no\":\"true\"", Save);
		// The offline intro tutorial shows first, and within three seconds it has given way to the
		// level select tutorial.
		Assert.Equal("tut-intro-offline-1", Tutorial);
		Engine.Run(3);
		Assert.Equal("tut-levelselect-1", Tutorial);
	}

	[Fact]
	public void OnlineButtonSearchesFindsPairs_AndTheNecklaceConnects()
	{
		Connect();
		Assert.Equal(new[] { "Searching...", "Connecting...", "Press Necklace...", "Connected" }, seen);
		Assert.False(Harness.Logged("ID: tut-intro-2")); // connected while tut-intro-1 played: tut-intro-3 replaces its queued next
		Assert.Equal("tut-intro-3", Tutorial);
		// Only one Tutorial-Container exists after one tutorial has replaced another.
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Tutorial-Container");
		// The necklace prompt is gone once the doll is connected.
		Assert.Null(GameObject.Find(Necklace));
		Assert.Equal("connection-on", GameObject.Find("Toy Manager/ToyCamera/Anchor (UpperRight)/ConnectionStatus/status").GetComponent<tk2dSprite>().sprite);
		// On connection the doll is sent an arms-down move, logged with its command word.
		Assert.True(Harness.Logged("doll: 0x8000 MOTOR_M1_GOTO ArmsDown"));
		// The connection is saved both in SaveGame.json and as the API's last connected toy.
		Assert.Contains("\"toy-connected\":\"true\"", Save);
		Assert.Equal(Doll.Id, BLEToyAPI.instance.LastConnectedToyID());
		Run(6);
		Assert.Equal("tut-levelselect-1", Tutorial);
	}

	/// <summary>
	/// With no doll in range the search ends as Toy not found and the popup comes back; with the
	/// permission denied it ends as Check Permissions and the popup stays away.
	/// </summary>
	[Theory]
	[InlineData(false, "Toy not found", true)]
	[InlineData(true, "Check Permissions", false)]
	public void SearchWithoutDollOrPermission_SaysWhy(bool deny, string status, bool popupAgain)
	{
		ToLevelSelect();
		if (deny) Doll.Command("permission deny");
		Harness.Tap(Popup + "/OnlineButton");
		Run(8);
		Assert.Equal(status, seen[^1]);
		Assert.Equal(popupAgain, GameObject.Find(Popup) != null);
	}

	// A doll seen but gone before it answers, or one whose necklace nobody presses: ten seconds, then given up.
	[Theory]
	[InlineData(true, "Connecting...")]
	[InlineData(false, "Press Necklace...")]
	public void ConnectionAndPairingTimeOut(bool goneAtOnce, string waiting)
	{
		ToLevelSelect();
		Harness.Tap(Popup + "/OnlineButton");
		Run(0.5f);
		Doll.Command("toy on");
		if (goneAtOnce) Doll.Command("toy off");
		// 9.5 s after the doll comes on, the status still shows the waiting text; 1.5 s later it
		// has become Disconnected.
		Run(9.5f);
		Assert.Equal(waiting, Status);
		Run(1.5f);
		Assert.Equal("Disconnected", Status);
		// A timeout leaves no necklace prompt and no saved connection, and the offline intro
		// tutorial plays.
		Assert.Null(GameObject.Find(Necklace));
		Assert.False(SaveManager.CheckToyConnected());
		Assert.Equal("tut-intro-offline-1", Tutorial);
	}

	[Fact]
	public void DisconnectDuringPairing_GivesUpAtOnce()
	{
		ToLevelSelect();
		Harness.Tap(Popup + "/OnlineButton");
		Run(0.5f);
		Doll.Command("toy on");
		Run(1);
		Doll.Command("toy off");
		Run(1);
		// Switching the doll off while the necklace is awaited reaches Disconnected within one
		// second, with no wait for the timeout.
		Assert.Equal(new[] { "Searching...", "Connecting...", "Press Necklace...", "Disconnected" }, seen);
		Assert.Null(GameObject.Find(Necklace));
		Assert.Equal(ToyManager.ConnectionStatus.Disconnected, ToyManager.instance.status);
		Assert.False(SaveManager.CheckToyConnected());
	}

	// Potts and Lumiere come in with their tutorials, whose second one points the hand at the book to open.
	[Theory]
	[InlineData("SliderLeft", "Pots_Menu/potts_book", 0f, "tut-potts-1", "tut-potts-2")]
	[InlineData("SliderMiddle", "Lumiere_Menu/Content/shelf_0/books/new_book_1", -660f, "tut-lumiere-1", "tut-lumiere-2")]
	public void SliderBringsItsMenuWithItsTutorials(string slider, string book, float bookX, string first, string second)
	{
		ToSplitScreen();
		Harness.Tap(slider);
		Assert.Equal(first, Tutorial);
		// Six seconds let the menu slide in and pass from the first tutorial to the second.
		Engine.Run(6);
		// The book comes to rest at the given x, to one decimal place, with its collider enabled
		// so it can be tapped.
		Assert.Equal(bookX, GameObject.Find(book).transform.position.x, 1);
		Assert.True(GameObject.Find(book).GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(second, Tutorial);
		Assert.NotNull(GameObject.Find("Tutorial Manager/TutorialCamera/Anchor (MiddleCenter)/Hand"));
	}

	// Dragging the middle slider off centre brings the background on that side toward its end (the parallax).
	[Fact]
	public void DraggingTheMiddleSlider_MovesTheBackgroundOnThatSide()
	{
		ToSplitScreen();
		Transform potts = GameObject.Find("Pots_Menu/bg").transform, cogsworth = GameObject.Find("Clockswoth_Menu/bg").transform;
		// A held touch starting at x 1024 and moving left in 30-unit steps to 724 puts the left
		// background at z -3.5 and the right one at -3.
		for (int i = 0; i <= 10; i++) Harness.Touch(new Vector2(1024 - 30 * i, 700), true);
		Assert.Equal((-3.5f, -3f), (potts.position.z, cogsworth.position.z));
		// The touch then moves right from 724 to 1324, and the right background comes to -3.5.
		for (int i = 0; i <= 20; i++) Harness.Touch(new Vector2(724 + 30 * i, 700), true);
		Assert.Equal(-3.5f, cogsworth.position.z);
		Harness.Touch(new Vector2(1324, 700), false);
	}

	[Fact]
	public void CogsworthSaysHisIntro_ThenLoadsDraw()
	{
		ToSplitScreen();
		// The menu is centred and its voice-over has started at 1.5 s, but Draw is loaded only by
		// 5.5 s after the tap.
		Harness.Tap("SliderRight");
		Engine.Run(1.5f);
		Assert.Equal(0, GameObject.Find("Clockswoth_Menu").transform.position.x, 1);
		Assert.True(Harness.Logged("[sound] VO 3.1"));
		Assert.False(Harness.Logged("[scene] Draw"));
		Engine.Run(4);
		Assert.True(Harness.Logged("[scene] Draw"));
	}

	[Fact]
	public void BackReturnsToSplitScreen_ThenToTitle()
	{
		ToSplitScreen();
		SaveManager.AddSectionComplete("lumiere-menu");
		Transform content = GameObject.Find("Lumiere_Menu/Content").transform;
		// preview is the content's scale in the split screen, before the menu is opened to full
		// scale 1.
		float preview = content.localScale.x;
		Harness.Tap("SliderMiddle");
		Engine.Run(1.5f);
		Assert.Equal(1, content.localScale.x, 2);
		Harness.Tap("BackButton");
		Engine.Run(1.5f);
		Assert.Equal(preview, content.localScale.x, 2);
		// After Back, the side sliders are 1024 / 3 either side of centre, about ±341.3, and the
		// middle icon is fully opaque again.
		Assert.Equal(-1024 / 3f, GameObject.Find("SliderLeft").transform.position.x, 1);
		Assert.Equal(1024 / 3f, GameObject.Find("SliderRight").transform.position.x, 1);
		Assert.Equal(1, GameObject.Find("SliderMiddle/icon").GetComponent<tk2dSprite>().color.a, 2);
		Harness.Tap("BackButton");
		Engine.Run(4);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
	}

	// Draw, Connect and Coding have a back button to level select, which opens the menu the game came from.
	[Fact]
	public void BackFromEachGame_OpensLevelSelectAtItsMenu()
	{
		ToSplitScreen();
		// Marks these sections complete and sets LoadedCodingBook, then loads each game scene
		// directly without going through the menus.
		foreach (string s in new[] { "drawing", "connect", "coding", "coding2nd", "coding3rd", "coding4th", "coding5th" }) SaveManager.AddSectionComplete(s);
		SaveManager.LoadedCodingBook = "book_0";
		void Back(string scene)
		{
			LoaderManager.instance.LoadScene(scene);
			Engine.Run(4);
			Harness.Tap("BackButton");
			Engine.Run(4);
			Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		}
		Back("Draw");
		// Coming back from Draw leaves the left slider at its split-screen place, from Connect the
		// Pots_Menu is centred, and from Coding the Lumiere_Menu content is at its opened local
		// position.
		Assert.Equal(-1024 / 3f, GameObject.Find("SliderLeft").transform.position.x, 1);
		Back("Connect");
		Assert.Equal(0, GameObject.Find("Pots_Menu").transform.position.x);
		Back("Coding");
		Assert.Equal(new Vector3(0, 0, -1), GameObject.Find("Lumiere_Menu/Content").transform.localPosition);
	}

	[Fact]
	public void FreePlayPausesTheGame_AndItsPlayButtonEndsIt()
	{
		Connect();
		Run(12);
		Doll.Command("toy freeplay");
		Engine.Run(0.5f);
		Assert.True(PauseManager.instance.gamePaused);
		// Game time is read before the tap under the pause menu and must not have moved a second
		// later.
		float time = Time.time;
		int from = Engine.Lines.Count;
		Harness.Tap("BackButton"); // beneath the pause menu: reaches nothing
		Engine.Run(1);
		Assert.DoesNotContain(Engine.Lines.Skip(from), l => l.StartsWith("Analytics screen"));
		Assert.Equal(time, Time.time);
		// the pause menu fades in on unscaled time while the game's time stands still
		Assert.Equal(0.7f, GameObject.Find("Pause Manager/PauseCamera/Anchor (MiddleCenter)/Fade").GetComponent<tk2dSlicedSprite>().color.a, 2);
		LoaderManager.instance.LoadScene("Title"); // a load started while paused
		// Eighteen seconds pass in the pause with a load pending; on resume, the pause length is
		// logged in the 11 to 30 seconds bucket.
		Engine.Run(18);
		Harness.Tap("Pause Manager/PauseCamera/Anchor (MiddleCenter)/PlayButton");
		Engine.Run(1);
		Assert.False(PauseManager.instance.gamePaused);
		// Resuming stops any doll sequence, logged with its command word.
		Assert.True(Harness.Logged("doll: 0x60FF HL_STOP_SEQ All"));
		Assert.True(Harness.Logged("App Paused - Free Play Mode {Time: 11 to 30 seconds}"));
		// The pause camera is gone and time runs again, and 3 s later the Title load asked for
		// during the pause has taken effect.
		Assert.Null(GameObject.Find("Pause Manager/PauseCamera"));
		Assert.True(Time.time > time);
		Engine.Run(3);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
	}

	// Lumiere's shelves put favourites first; a new book in a full library takes the name of the oldest, which goes.
	[Fact]
	public void LibraryShowsFavouritesFirst_AndNewBookReplacesTheOldest()
	{
		BlockCodingSequenceLoader loader = null;
		// The books are saved from atTitle, that is, after the boot and before level select builds
		// its shelves.
		ToSplitScreen(() => {
			loader = new GameObject("books").AddComponent<BlockCodingSequenceLoader>();
			foreach (var (name, time) in new[] { ("book_0", 10), ("book_1", 20), ("book_2", 30) })
				loader.SaveNewBook(new BookData { name = name, time = time, song = 1, color = 2 });
			loader.MarkFavorite("book_0");
		});

		float X(string book) => GameObject.Find(book).transform.localPosition.x;
		// book_0 is the favourite and comes first; the others follow newest first, so book_2 (time
		// 30) comes before book_1 (time 20).
		Assert.True(X("book_0") < X("book_2") && X("book_2") < X("book_1"));
		Assert.True(GameObject.Find("book_0").transform.Find("heart").gameObject.activeSelf);
		// With maxBooks at 3 the library is full, and the new book replaces book_1 (time 20), not
		// the older favourite book_0.
		GameObject.Find("Lumiere_Menu").GetComponent<BlockCodingSequenceLoader>().maxBooks = 3;
		Harness.Tap("SliderMiddle");
		Engine.Run(6);
		Harness.Tap("Lumiere_Menu/Content/shelf_0/books/new_book_1");
		Engine.Run(1.5f);
		Assert.Equal(new[] { "book_0", "book_1", "book_2" }, loader.GetBooks());
		// The new book_1 has a new time and a colour different from book_2's.
		Assert.NotEqual(20, loader.Load("book_1").time);
		Assert.NotEqual(loader.getBookColor("book_2"), loader.getBookColor("book_1"));
		Assert.True(Harness.Logged("[scene] Coding"));
	}
}

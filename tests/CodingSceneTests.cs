/*
 * Runs the dance-coding scene with finger gestures. Blocks are dragged from the command tray into
 * the book's slots, then combined, reordered, trashed, given a song and played. Results are read
 * back from the book's containers and from the saved book. Each test gets a fresh data folder from
 * its own class instance, booted with the simulated doll, and Dispose resets the engine and
 * deletes that folder. open picks the book and whether the tutorial sections count as seen before
 * it loads the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CuriousToyCore;
using UnityEngine;
using Xunit;

// Dance coding (job 14) through scene Coding as Lumière's library opens it: blocks dragged from the tray into the book.
public class CodingSceneTests : IDisposable {
    readonly string dir = Harness.NewDataDir();

    public CodingSceneTests() {
        Doll.Install();
        Harness.Boot(dir);
        Engine.Run(3);
    }

    public void Dispose() {
        Engine.Reset();
        Directory.Delete(dir, true);
    }

    static CodingBook book => CodingBook.instance;

    static void open(string name, bool tutorialsDone = true) {
        // With tutorialsDone false nothing is marked, so the first coding tutorial starts when the
        // scene loads.
        foreach (string s in tutorialsDone ? new[]{"coding", "coding2nd", "coding3rd", "coding4th", "coding5th"} : new string[0]) {
            SaveManager.AddSectionComplete(s);
        }
        SaveManager.LoadedCodingBook = name;
        LoaderManager.instance.LoadScene("Coding");
        Engine.Run(4);
    }

    static Vector2 screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }
    static Vector3 tray(CommandType type) { return GameObject.Find("CommandTray/" + type).transform.position; }
    static Vector3 slot(int i) { return book.containerList[i].transform.position; }

    // a finger drag; held still at its end when hold (a block held between others makes room there)
    static void drag(Vector3 from, Vector3 to, bool hold = false) {
        Vector2 a = screen(from), b = screen(to);
        // 21 samples from start to end inclusive, so the finger moves in 20 equal steps before any
        // hold or release.
        for (int i = 0; i <= 20; i++) Harness.Touch(Vector2.Lerp(a, b, i / 20f), true);
        for (int i = 0; hold && i < 30; i++) Harness.Touch(b, true);
        Harness.Touch(b, false);
        Engine.Run(1);
    }

    static void place(params CommandType[] types) {
        // place drops on the slot at selectIndex. It reads slot(book.selectIndex) again for each
        // type, after the previous drop has moved selectIndex on, so several types fill the book
        // in order: after three drops selectIndex is 3.
        foreach (CommandType t in types) drag(tray(t), slot(book.selectIndex));
    }

    static void tap(string path) {
        Harness.Tap(path);
        Engine.Run(1.5f);
    }

    /// <summary>
    /// blocks reads what the scene shows and saved reads what the loader loads from disk; comparing
    /// the two shows that each edit is stored at once.
    /// </summary>
    static List<List<int>> blocks() { return BlockCodingSequenceLoader.ReadContainers(book); }
    static List<List<int>> saved() { return BlockCodingSequenceLoader.instance.Load(SaveManager.LoadedCodingBook).data; }
    /// <summary>
    /// Command types as the ints that books store, one list per block.
    /// </summary>
    static List<int> B(params CommandType[] t) { return t.Select(x => (int)x).ToList(); }

    [Fact]
    public void NewBook_BlocksASongAndPlay_ReopensWithItsBlocksAndSong() {
        open("book_0", false);
        tap("Tutorial Manager/TutorialCamera/Anchor (MiddleCenter)/Tutorial-Container/TutorialVideo/SkipButton");
        place(CommandType.Forward);
        Engine.Run(6);//Lumière shows the play button
        place(CommandType.ArmsUp);
        // CounterHalf dropped on the ArmsUp block in slot 1 joins it, which gives the two-command
        // second block.
        drag(tray(CommandType.CounterHalf), slot(1));
        tap("SongSelectionMenu/OpenButton");
        // Song3 is saved as index 2, the count starting at zero.
        tap("Song3");
        tap("Confirm");
        var expected = new[]{B(CommandType.Forward), B(CommandType.ArmsUp, CommandType.CounterHalf)};
        Assert.Equal(expected, blocks());
        Assert.Equal(expected, saved());

        tap("PlayButton");
        // Play starts the travelling drawing; for these two blocks it has ended within 5 s.
        Assert.True(book.playDrawnLine.travelingDrawing);
        Engine.Run(5);
        Assert.False(book.playDrawnLine.travelingDrawing);
        Assert.True(Harness.Logged("lumiere-reveal-new-"));

        // Reopening loads from the save, so the blocks and the chosen song must survive the scene
        // change.
        open("book_0", false);
        Assert.Equal(expected, blocks());
        Assert.Equal(2, book.songMenu.selectedSongIndex);
        Assert.Equal("Something There B", book.songMenu.songNameText.text);
    }

    [Fact]
    public void SecondNewBook_ScrollDownEndsTheTrayTutorial_ThenTheFavouriteOne() {
        SaveManager.AddSectionComplete("coding");
        open("book_0", false);
        // Only the first section is marked, so the second tutorial starts; tapping the tray's
        // scroll-down arrow moves it to its second step and, after a wait, marks it complete.
        Assert.Equal("tut-coding2nd-1", TutorialManager.instance.GetCurrentTutorial());
        Harness.Tap("CommandTray/ScrollDown");
        Assert.Equal("tut-coding2nd-2", TutorialManager.instance.GetCurrentTutorial());
        Engine.Run(5);
        Assert.True(SaveManager.CheckSectionComplete("coding2nd"));
    }

    [Fact]
    public void Blocks_PlaceCombineReorderAndTrash() {
        open("book_0");
        place(CommandType.Forward, CommandType.Backward, CommandType.ArmsUp);
        Assert.Equal(new[]{B(CommandType.Forward), B(CommandType.Backward), B(CommandType.ArmsUp)}, blocks());
        Assert.Equal(3, book.selectIndex);

        // Forward and CounterHalf are round, ArmsUp and LeftArmUp hex; only a round block dropped
        // on a hex one combines, and a refused drop leaves the three blocks as they were, which
        // the next assert needs.
        drag(tray(CommandType.CounterHalf), slot(0));//round on round: no
        drag(tray(CommandType.LeftArmUp), slot(2));//hex on hex: no
        drag(tray(CommandType.CounterHalf), slot(2));//round on hex: combined
        var combined = B(CommandType.ArmsUp, CommandType.CounterHalf);
        Assert.Equal(new[]{B(CommandType.Forward), B(CommandType.Backward), combined}, blocks());

        // Held over trigger T3, the first block moves between the old second and third and the
        // others close up: Backward, Forward, combined.
        drag(slot(0), GameObject.Find("CodingBook/Triggers/T3").transform.position, true);//between the 2nd and 3rd
        Assert.Equal(new[]{B(CommandType.Backward), B(CommandType.Forward), combined}, blocks());

        // Kept so the test can see the trashed block destroyed: Unity's == null is true for a
        // destroyed object.
        BlockCommand trashed = book.containerList[1].assignedCommand;
        // A drop at this world point, below the book, removes the block; the later block shifts up
        // and selectIndex falls from 3 to 2.
        drag(slot(1), new Vector3(281, -600, 0));
        Assert.Equal(new[]{B(CommandType.Backward), combined}, blocks());
        Assert.Equal(2, book.selectIndex);
        Assert.True(trashed == null);
        Assert.Equal(blocks(), saved());
    }

    [Fact]
    public void FullBook_TheLastBlockAdded_PlaysToItsEnd() {
        open("book_0");
        // Eleven go in by drag and the twelfth through AddCommand with a clone of the tray block,
        // which fills the book to selectIndex 12.
        place(Enumerable.Repeat(CommandType.Forward, 11).ToArray());
        book.AddCommand(GameObject.Find("CommandTray/Forward").GetComponent<BlockCommand>().clone());
        Assert.Equal(12, book.selectIndex);
        Assert.Equal(12, blocks().Count);

        Harness.Tap("PlayButton");
        // All twelve blocks must play to the end within 16 s, leaving the play button without its
        // stop icon.
        Engine.Run(16);
        Assert.False(book.playDrawnLine.travelingDrawing);
        Assert.False(book.playButton.transform.Find("stop_icon").gameObject.activeSelf);
    }

    [Fact]
    public void SongReopenFavouriteAndClear() {
        open("book_0");
        place(CommandType.Forward, CommandType.ArmsOut);
        drag(tray(CommandType.ClockwiseHalf), slot(1));
        var expected = new[]{B(CommandType.Forward), B(CommandType.ArmsOut, CommandType.ClockwiseHalf)};
        tap("SongSelectionMenu/OpenButton");
        tap("Song3");
        tap("Confirm");
        // The loader's copy already has the song, so the choice is saved without leaving the
        // scene.
        Assert.Equal(2, BlockCodingSequenceLoader.instance.Load("book_0").song);
        tap("FavoriteBook");

        // A second book opens empty, and placing a block there must not change book_0.
        open("book_1");//a newer book
        Assert.Empty(blocks());
        place(CommandType.Backward);
        open("book_0");
        Assert.Equal(expected, blocks());
        Assert.Equal(2, book.songMenu.selectedSongIndex);

        LoaderManager.instance.LoadScene("LevelSelect");
        Engine.Run(4);
        // In LevelSelect the favourite is placed left of the other book, and only it shows a
        // heart.
        Transform first = GameObject.Find("book_0").transform, other = GameObject.Find("book_1").transform;//the favourite first
        Assert.True(first.localPosition.x < other.localPosition.x);
        Assert.True(first.Find("heart").gameObject.activeSelf);
        Assert.False(other.Find("heart").gameObject.activeSelf);

        open("book_0");
        tap("clearButton");
        // Clearing needs the confirm tap; it empties the scene and the save and sets selectIndex
        // back to 0.
        tap("clearDialog/confirm");
        Assert.Empty(blocks());
        Assert.Equal(0, book.selectIndex);
        Assert.Empty(saved());
    }

    [Fact]
    public void Play_OfflineAStepASecond_WithTheDollEachBlocksArmThenWheels() {
        open("book_0");
        place(CommandType.ArmsUp);
        drag(tray(CommandType.CounterHalf), slot(0));
        place(CommandType.Forward);
        Harness.Tap("PlayButton");
        // Offline the two blocks play at about a step a second: still travelling at 1.5 s and done
        // by 3 s.
        Engine.Run(1.5f);
        Assert.True(book.playDrawnLine.travelingDrawing);
        Engine.Run(1.5f);
        Assert.False(book.playDrawnLine.travelingDrawing);
        Engine.Run(2);
        Assert.True(Harness.Logged("lumiere-reveal-new-"));

        Harness.ConnectDoll();
        // The log is cleared so only this run's doll commands are read.
        Engine.Lines.Clear();
        Harness.Tap("PlayButton");
        Engine.Run(20);
        Assert.False(book.playDrawnLine.travelingDrawing);
        // Keeps arm moves and forward or reverse wheel runs, dropping coast lines, and strips the
        // prefix and the code after it: "doll: <code> MOTOR_M1_GOTO ArmsUp" becomes "MOTOR_M1_GOTO
        // ArmsUp". Distinct keeps each move's first appearance in order.
        List<string> moves = Engine.Lines.Where(l => l.StartsWith("doll: ") && (l.Contains("GOTO") || l.Contains("MOTOR_RUN R") || l.Contains("MOTOR_RUN F")))
            .Select(l => l.Substring(l.IndexOf(' ', 6) + 1)).Distinct().ToList();
        // The first block's arm move comes before its half turn, which runs the right wheel
        // forward and the left in reverse at duty 230.
        Assert.Equal(new[]{"MOTOR_M1_GOTO ArmsUp", "MOTOR_RUN Forward duty 230 RightWheel", "MOTOR_RUN Reverse duty 230 LeftWheel"}, moves.Take(3));
        Assert.True(moves.IndexOf("MOTOR_RUN Forward duty 230 LeftWheel") > 2);//then the Forward block
        // Last among first appearances: the arms going down is the move sent after every other
        // kind has been sent once.
        Assert.Equal("MOTOR_M1_GOTO ArmsDown", moves.Last());
    }
}

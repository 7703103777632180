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
        for (int i = 0; i <= 20; i++) Harness.Touch(Vector2.Lerp(a, b, i / 20f), true);
        for (int i = 0; hold && i < 30; i++) Harness.Touch(b, true);
        Harness.Touch(b, false);
        Engine.Run(1);
    }

    static void place(params CommandType[] types) {
        foreach (CommandType t in types) drag(tray(t), slot(book.selectIndex));
    }

    static void tap(string path) {
        Harness.Tap(path);
        Engine.Run(1.5f);
    }

    static List<List<int>> blocks() { return BlockCodingSequenceLoader.ReadContainers(book); }
    static List<List<int>> saved() { return BlockCodingSequenceLoader.instance.Load(SaveManager.LoadedCodingBook).data; }
    static List<int> B(params CommandType[] t) { return t.Select(x => (int)x).ToList(); }

    [Fact]
    public void NewBook_BlocksASongAndPlay_ReopensWithItsBlocksAndSong() {
        open("book_0", false);
        tap("Tutorial Manager/TutorialCamera/Anchor (MiddleCenter)/Tutorial-Container/TutorialVideo/SkipButton");
        place(CommandType.Forward);
        Engine.Run(6);//Lumière shows the play button
        place(CommandType.ArmsUp);
        drag(tray(CommandType.CounterHalf), slot(1));
        tap("SongSelectionMenu/OpenButton");
        tap("Song3");
        tap("Confirm");
        var expected = new[]{B(CommandType.Forward), B(CommandType.ArmsUp, CommandType.CounterHalf)};
        Assert.Equal(expected, blocks());
        Assert.Equal(expected, saved());

        tap("PlayButton");
        Assert.True(book.playDrawnLine.travelingDrawing);
        Engine.Run(5);
        Assert.False(book.playDrawnLine.travelingDrawing);
        Assert.True(Harness.Logged("lumiere-reveal-new-0"));

        open("book_0", false);
        Assert.Equal(expected, blocks());
        Assert.Equal(2, book.songMenu.selectedSongIndex);
        Assert.Equal("Something There B", book.songMenu.songNameText.text);
    }
}

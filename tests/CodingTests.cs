/*
 * Checks book saving and conversion without a scene. A bare loader component on an empty engine
 * saves books to a fresh data folder, then loads, lists, marks favourites and trims the oldest.
 * PlaySequence turns a book's blocks into wheel and arm steps. book builds and saves a BookData
 * with song 7 and colour 3, so a loaded book can be checked field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class CodingTests : IDisposable {
    readonly string dir = Harness.NewDataDir();
    readonly BlockCodingSequenceLoader loader;

    public CodingTests() {
        Harness.Empty(dir);
        loader = new GameObject("Loader").AddComponent<BlockCodingSequenceLoader>();
    }

    public void Dispose() {
        Engine.Reset();
        Directory.Delete(dir, true);
    }

    BookData book(string name, int time, params int[][] blocks) {
        BookData bd = new BookData();
        bd.name = name;
        bd.time = time;
        bd.song = 7;
        bd.color = 3;
        foreach (int[] types in blocks) {
            bd.data.Add(new List<int>(types));
        }
        loader.SaveNewBook(bd);
        return bd;
    }

    static readonly int[] forward = {(int)CommandType.Forward};
    static readonly int[] armsUpAndHalfTurn = {(int)CommandType.ArmsUp, (int)CommandType.CounterHalf};

    [Fact]
    public void BooksAreSavedLoadedListedAndBounded() {
        // The time field orders the books: book_2 (20) is newest, then book_0 (10), then book_1
        // (5).
        BookData saved = book("book_0", 10, forward, armsUpAndHalfTurn);
        BookData loaded = loader.Load("book_0");
        Assert.Equal(saved.data, loaded.data);
        Assert.Equal(7, loaded.song);
        Assert.Equal(3, loaded.color);
        Assert.True(loaded.isNew);

        book("book_1", 5);
        book("book_2", 20);
        loader.MarkFavorite("book_1");
        Assert.Equal(new[]{"book_1"}, loader.GetFavorites());
        Assert.Equal("book_2", loader.GetMostRecentBook());
        // LoadBooks(true) lists newest first, 20, 10, 5; being a favourite does not move book_1
        // ahead.
        Assert.Equal(new[]{"book_2", "book_0", "book_1"}, loader.LoadBooks(true).ConvertAll(b => b.name));

        loader.maxBooks = 3;
        // Three books at a limit of 3: book_1 is the oldest but a favourite, so book_0 goes.
        loader.DeleteOldestBook();//full: the oldest that is no favourite goes
        Assert.Equal(new[]{"book_1", "book_2"}, loader.GetBooks());
        loader.DeleteOldestBook();//room left: nothing goes
        Assert.Equal(2, loader.GetBooks().Count);
    }

    [Fact]
    public void PlaySequenceTurnsBlocksIntoStepLists() {
        book("book_0", 10, forward, armsUpAndHalfTurn);
        List<List<wheelSteps>> steps = PlaySequence.BookToSteps(loader.Load("book_0").data);

        List<wheelSteps> straight = new List<wheelSteps>();
        // Forward becomes four steps with both wheels at 1 and no arm move.
        for (int i = 0; i < 4; i++) straight.Add(new wheelSteps(1, 1, 0));
        // The combined block starts with its arm step, 6 for ArmsUp, then six steps that turn the
        // wheels in opposite directions.
        List<wheelSteps> combined = new List<wheelSteps>{new wheelSteps(0, 0, 6)};
        for (int i = 0; i < 6; i++) combined.Add(new wheelSteps(1, -1, 0));
        Assert.Equal(new List<List<wheelSteps>>{straight, combined}, steps);
    }
}

/*
 * Tests single classes in an empty world: AnalyticsManager's time buckets, CuriousUtilities'
 * message width from a Text's font, and Pots_Menu's page turning on a menu built by hand from
 * GameObjects. Taps reach the hand-built menu through BoxCollider2D hit areas seen by a main
 * camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OwnClassesTests
{
    // The loader's and the pause's buckets: a value on a threshold belongs to the lower bucket.
    [Theory]
    [InlineData(0f, "0 to 10 seconds")]
    [InlineData(10f, "0 to 10 seconds")]
    [InlineData(10.01f, "11 to 30 seconds")]
    [InlineData(30f, "11 to 30 seconds")]
    [InlineData(30.5f, "31 to 60 seconds")]
    [InlineData(600f, "3 to 10 minutes")]
    [InlineData(3600f, "30 to 60 minutes")]
    [InlineData(3600.5f, "1 hour or more")]
    public void BucketsAtAndAroundThresholds(float seconds, string bucket)
    {
        // Eight names for seven thresholds: a value takes the first name whose threshold it does
        // not exceed, and anything past the last threshold takes the final name; 600 gives
        // names[4], "3 to 10 minutes", and 3600.5 gives names[7].
        float[] thresholds = {10f, 30f, 60f, 180f, 600f, 1800f, 3600f};
        string[] names = {"0 to 10 seconds", "11 to 30 seconds", "31 to 60 seconds", "1 to 3 minutes", "3 to 10 minutes", "10 to 30 minutes", "30 to 60 minutes", "1 hour or more"};
        Assert.Equal(bucket, AnalyticsManager.GetBucketString(seconds, thresholds, names));
    }

    // A dynamic font knows a character's advance only once it is requested at that size.
    [Fact]
    public void MessageLengthIsTheSumOfItsCharactersAdvances()
    {
        Harness.Empty();
        var text = new GameObject("text").AddComponent<Text>();
        text.fontSize = 20;
        // "Connected" has nine characters, at 12 each at size 20.
        Assert.Equal(9 * 12f, CuriousUtilities.CalculateLengthOfMessage(text, "Connected"));
    }

    /// <summary>
    /// Makes a child at a local position; unless hit is zero, it becomes tappable through a
    /// BoxCollider2D of that size and a tk2dUIItem.
    /// </summary>
    static GameObject Child(Transform parent, string name, Vector3 at, Vector2 hit)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = at;
        if (hit != Vector2.zero) { go.AddComponent<BoxCollider2D>().size = hit; go.AddComponent<tk2dUIItem>(); }
        return go;
    }

    [Fact]
    public void PottsBookPagesStopAtBothEnds()
    {
        Harness.Empty();
        SaveManager.LoadedConnectDrawing = "chip";
        // Gives the taps a camera to project through.
        new GameObject("MainCamera").AddComponent<Camera>();
        var menu = new GameObject("Pots_Menu");
        var book = Child(menu.transform, "potts_book", Vector3.zero, new Vector2(700, 800));
        Child(book.transform, "book_icon", Vector3.zero, Vector2.zero).AddComponent<tk2dSprite>();
        var page = Child(book.transform, "page", Vector3.zero, Vector2.zero).AddComponent<Text>();
        Child(menu.transform, "forward", new Vector3(500, 0, 0), new Vector2(200, 200));
        Child(menu.transform, "back", new Vector3(-500, 0, 0), new Vector2(200, 200));
        menu.AddComponent<Pots_Menu>();
        Harness.Frames(1);

        // Back on the first page stays at 1, and going forward more times than pageNames has
        // entries stops at the last page, 10.
        Harness.Tap("Pots_Menu/back");
        Assert.Equal("1", page.text);
        for (int i = 0; i < Pots_Menu.pageNames.Length + 2; i++) Harness.Tap("Pots_Menu/forward");
        Assert.Equal("10", page.text);
        // The last page also sets the book icon's sprite.
        Assert.Equal("babette", book.transform.Find("book_icon").GetComponent<tk2dSprite>().sprite);
        Harness.Tap("Pots_Menu/back");
        // One back from the last page shows page 9.
        Assert.Equal("9", page.text);
    }
}

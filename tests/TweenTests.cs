/*
 * Checks TrayScroll's state tweening on a tray built by hand with two scroll buttons that have
 * colliders, three child sections and per-state position arrays. Tray runs 60 frames so the start
 * state settles before a test changes state. The test then times the move to the new state's
 * positions frame by frame.
 */
using UnityEngine;
using Xunit;

public class TweenTests
{
    // The Draw/Connect tray: two scroll buttons with colliders and three sections, settled in its start state (Rose).
    static TrayScroll Tray()
    {
        Harness.Empty();
        var tray = new GameObject("Tray").AddComponent<TrayScroll>();
        Transform Child(string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(tray.transform);
            return t;
        }
        tray.topScrollButton = new GameObject("TopButton").transform;
        tray.bottomScrollButton = new GameObject("BottomButton").transform;
        tray.topScrollButton.gameObject.AddComponent<CircleCollider2D>();
        tray.bottomScrollButton.gameObject.AddComponent<CircleCollider2D>();
        tray.topSection = Child("Top");
        tray.midSection = Child("Mid");
        tray.botSection = Child("Bot");
        // The arrays are indexed by state; TopIcons uses entry 1: 100 for the tray, and 10, -10
        // and -100 for the sections.
        tray.bgPos = new float[] { 0, 100, 200, 300 };
        tray.topPos = new float[] { 0, 10, 20, 30 };
        tray.midPos = new float[] { 0, -10, -20, -30 };
        tray.botPos = new float[] { 0, -100, -200, -300 };
        Harness.Frames(60);
        return tray;
    }

    [Fact]
    public void SwitchingStateMovesTheTrayAndSectionsOverHalfASecond()
    {
        var tray = Tray();
        tray.state = TrayScroll.State.TopIcons;
        Harness.Frames(15);
        Assert.Equal(5f, tray.topSection.localPosition.y, 3); // InOutSine: halfway at half time
        Assert.Equal(50f, tray.transform.position.y, 3);
        // At 29 frames the move is not yet exact; the 30th frame lands every target exactly.
        Harness.Frames(14);
        Assert.NotEqual(10f, tray.topSection.localPosition.y);
        Harness.Frames(1);
        Assert.Equal(new Vector3(0, 10, 0), tray.topSection.localPosition);
        Assert.Equal(new Vector3(0, -10, 0), tray.midSection.localPosition);
        Assert.Equal(new Vector3(0, -100, 0), tray.botSection.localPosition);
        Assert.Equal(100f, tray.transform.position.y);
        // In TopIcons the top scroll button ends at -767 with its collider enabled.
        Assert.Equal(-767f, tray.topScrollButton.position.y);
        Assert.True(tray.topScrollButton.GetComponent<CircleCollider2D>().enabled);
    }
}

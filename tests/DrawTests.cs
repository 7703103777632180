/*
 * Plays the Draw scene end to end through simulated touches. Open boots the game and loads the
 * scene. Drag feeds a finger path that becomes drawPath points and wheel steps. Finish turns the
 * line into gem slots, and AutoArms fills the slots still empty. The play button then runs
 * playDrawnLine either on screen alone or, when Open connected the doll, as motor commands in the
 * engine log. Finish and AutoArms wait with Settle until no tutorial is current, so each later tap
 * meets the scene itself.
 */
using System.Collections.Generic;
using System.Linq;
using CuriousToyCore;
using UnityEngine;
using Xunit;

// Free draw (scene Draw): draw a line, accept it, fill its gem slots, play it on the doll or simulated.
public class DrawTests
{
    // A start 50 degrees off the doll's facing (down), right, a spin down, back left, then a 25 degree bend.
    static readonly Vector2[] LPath = { new Vector2(-235, 596), new Vector2(-350, 500), new Vector2(550, 500), new Vector2(550, -100), new Vector2(-100, -100), new Vector2(-372, -227) };

    // Boots the game (with a doll in range when connected), opens Draw as Cogsworth's menu does and skips the tutorial video.
    static FreeDrawGameState Open(bool connected = false)
    {
        // The doll is installed before the boot and connected only after it; ConnectDoll scans,
        // waits for discovery and presses the necklace.
        Doll.Install();
        Harness.Boot();
        if (connected) Harness.ConnectDoll();
        Engine.Run(1);
        LoaderManager.instance.LoadScene("Draw");
        Engine.Run(2);
        Harness.Tap("SkipButton");
        Engine.Run(0.5f);
        return FreeDrawGameState.instance;
    }

    // A finger drawing through the world points (the main camera is at the origin).
    static void Drag(params Vector2[] pts)
    {
        // Points are world coordinates, and each touch goes to the world point plus (1024, 768);
        // for example, LPath's first point (-235, 596) is touched at (789, 1364).
        var screen = new Vector2(1024, 768);
        Harness.Touch(pts[0] + screen, true);
        for (int k = 1; k < pts.Length; k++)
            for (int i = 1; i <= 20; i++) Harness.Touch(Vector2.Lerp(pts[k - 1], pts[k], i / 20f) + screen, true);
        Harness.Touch(pts[pts.Length - 1] + screen, false);
        Engine.Run(0.5f);
    }

    static void DragGem(string gem, Transform to)
    {
        // A press on the gem, the held touch moved onto the target, then a release there: each
        // touch is one engine step.
        Harness.Touch(Harness.ScreenOf(GameObject.Find(gem)), true);
        Harness.Touch(Harness.ScreenOf(to.gameObject), true);
        Harness.Touch(Harness.ScreenOf(to.gameObject), false);
        Engine.Run(0.5f);
    }

    // Lets the tutorial that is showing (its voice-over, its screen-wide clicker) end by itself.
    static void Settle()
    {
        // Steps until GetCurrentTutorial is null or empty, capped at 3600 steps so a tutorial that
        // never ends cannot hold the test forever.
        for (int i = 0; i < 60 * 60 && !string.IsNullOrEmpty(TutorialManager.instance.GetCurrentTutorial()); i++) Engine.Step();
    }

    /// <summary>
    /// Each taps its button, waits a second for it to act, then lets any tutorial it brought up
    /// finish.
    /// </summary>
    static void Finish() { Harness.Tap("FinishDrawingButton"); Engine.Run(1); Settle(); }
    static void AutoArms() { Harness.Tap("AutoArms"); Engine.Run(1); Settle(); }

    [Fact]
    public void Job_DrawAcceptFillPlayToTheEnd_Offline()
    {
        var game = Open();
        Drag(LPath);
        // More than 20 kept points, and at least one active sparkle per point, show the drag was
        // taken as a drawn line.
        Assert.True(game.drawPath.points.Count > 20);
        Assert.True(game.drawPath.sparkles.Count(s => s.gameObject.activeSelf) >= game.drawPath.points.Count);
        Finish();
        Assert.True(game.slots.Count >= 3);
        AutoArms();
        Assert.All(game.slots, s => Assert.True(s.assigned));
        Harness.Tap("PlayDrawingButton");
        Engine.Run(1);
        // Without a doll the run ends on its own within the next 15 s, with playProgress at
        // exactly 1.
        Assert.True(game.playDrawnLine.travelingDrawing);
        Engine.Run(15);
        Assert.False(game.playDrawnLine.travelingDrawing);
        Assert.Equal(1f, game.playDrawnLine.playProgress);
        // The play tap also writes its analytics event to the log.
        Assert.True(Harness.Logged("Free Draw - Pressed Play"));
    }

    [Fact]
    public void DragDrainsInk_AndBuildsWheelStepsByTheAngleBands()
    {
        var game = Open();
        Drag(LPath);
        var pts = game.drawPath.points;
        var steps = game.drawPath.stepList;
        // There is one wheel step list per segment between consecutive kept points.
        Assert.Equal(pts.Count - 1, steps.Count);
        float length = 0;
        // The length is summed over the kept points, not over LPath itself.
        for (int i = 1; i < pts.Count; i++) length += (pts[i] - pts[i - 1]).magnitude;
        var ink = Object.FindObjectOfType<InkManager>();
        Assert.Equal(1 - length / 4000f, ink.ink, 3);
        Assert.Equal((1 - ink.ink) * 783f, ink.inkMask.size.y, 0);

        // Each kept point turns from the facing by its band's angle: straight 0, gentle 14.76, sharp 44.28, spin n x 29.51.
        var kinds = new HashSet<string>();
        // The first segment is measured against straight down, and every later one against the
        // segment before it.
        Vector3 facing = Vector3.down;
        for (int i = 0; i < steps.Count; i++)
        {
            Vector3 d = pts[i + 1] - pts[i];
            var s = steps[i];
            float turn;
            // Bands are told apart by their wheel words: straight is two words of (1, 1), gentle
            // is one word with l and r of 1 and 2 in either order (sum 3, product 2), and sharp is
            // one word with 0 and 3 (sum 3, product 0).
            if (s.Count == 2 && s.All(w => w.l == 1 && w.r == 1)) { kinds.Add("straight"); turn = 0; }
            else if (s.Count == 1 && s[0].l + s[0].r == 3 && s[0].l * s[0].r == 2) { kinds.Add("gentle"); turn = 14.76f; }
            else if (s.Count == 1 && s[0].l + s[0].r == 3 && s[0].l * s[0].r == 0) { kinds.Add("sharp"); turn = 44.28f; }
            else
            {
                // Anything else is a spin: its first n words turn the wheels against each other (r
                // = -l), and its last two are not checked; four words mean n = 2, or 59.02
                // degrees.
                int n = s.Count - 2;
                Assert.All(s.Take(n), w => Assert.Equal(-w.l, w.r));
                kinds.Add("spin"); turn = n * 29.51f;
            }
            // The measured turn must equal the band's angle when both are rounded to one decimal
            // place.
            Assert.Equal(turn, Vector3.Angle(facing, d), 1);
            facing = d;
        }
        // LPath makes all four bands occur at least once.
        Assert.Equal(new[] { "gentle", "sharp", "spin", "straight" }, kinds.OrderBy(k => k));
    }

    [Fact]
    public void FinishPlacesSlotsApart_AndNotUnderTheLowerRightButtons()
    {
        var game = Open();
        // A rectangle whose right and lower sides run into the lower right corner, so some points
        // lie where the buttons are.
        Drag(new Vector2(-350, 500), new Vector2(680, 500), new Vector2(680, -640), new Vector2(-350, -640));
        Vector3 corner = GameObject.Find("Anchor (LowerRight)").transform.position;
        // The button area is taken as anything more than 387 left of the anchor's x limit and less
        // than 565 above it, measured from the LowerRight anchor.
        System.Func<Vector3, bool> underUI = p => p.x > corner.x - 387 && p.y < corner.y + 565;
        Assert.Contains(game.drawPath.points, p => underUI(p));
        Finish();
        Assert.True(game.slots.Count >= 3);
        foreach (var a in game.slots)
        {
            // No slot may sit in that area, and every pair of slots must be more than 200 apart;
            // each pair is checked in both orders.
            Assert.False(underUI(a.transform.position));
            foreach (var b in game.slots)
                if (a != b) Assert.True(Vector2.Distance(a.transform.position, b.transform.position) > 200);
        }
    }

    [Fact]
    public void GemsFillSlotsOfTheirShapeOnly_AutoArmsFillsTheRest()
    {
        var game = Open();
        Drag(LPath);
        Finish();
        // The first slot is the one that takes ArmsDown in this test, and the round slot is found
        // by its shape.
        var hex = game.slots[0];
        var round = game.slots.First(s => s.shape == CommandShape.round);
        var gem = GameObject.Find("ArmsDown").transform;
        Vector3 home = gem.localPosition;

        // Dropped on a round slot, the gem is refused and returns to its home position.
        DragGem("ArmsDown", round.transform);
        Assert.False(round.assigned);
        Assert.Equal(home, gem.localPosition);

        // On a matching slot the gem assigns ArmsDown and sets the slot's icon sprite, and it
        // still returns home afterwards.
        DragGem("ArmsDown", hex.transform);
        Assert.True(hex.assigned);
        Assert.Equal(CommandType.ArmsDown, hex.type);
        Assert.Equal("block-dance-0", hex.transform.Find("icon").GetComponent<tk2dSprite>().sprite);
        Assert.Equal(home, gem.localPosition);

        // AutoArms leaves the slot filled by hand as it was and gives the round slot one of the
        // four turn commands.
        AutoArms();
        Assert.All(game.slots, s => Assert.True(s.assigned));
        Assert.Equal(CommandType.ArmsDown, hex.type);
        Assert.Contains(round.type, new[] { CommandType.CounterFull, CommandType.CounterHalf, CommandType.ClockwiseFull, CommandType.ClockwiseHalf });
    }

    [Fact]
    public void OfflinePlay_MovesTheTrackerAndGlowsTheSlotsToTheEnd_ThenResetClears()
    {
        var game = Open();
        Drag(LPath);
        Finish();
        AutoArms();
        Harness.Tap("PlayDrawingButton");
        var tracker = game.progressTracker.transform;
        var glowed = new HashSet<ConnectionSlot>();
        var seen = new List<int>();
        // Each step records the current step index and which slot glows are on, until the run
        // ends.
        while (game.playDrawnLine.travelingDrawing)
        {
            Engine.Step();
            seen.Add(game.playDrawnLine.currentStepIndex);
            glowed.UnionWith(game.slots.Where(s => s.glow.gameObject.activeSelf));
            if (game.playDrawnLine.currentStepIndex == game.playDrawnLine.stepList.Count / 2)
                Assert.InRange(tracker.position.x, -400f, 600f); // on the line, not parked
            // After 1800 steps the test fails instead of looping on.
            Assert.True(seen.Count < 60 * 30);
        }
        Assert.Equal(game.playDrawnLine.stepList.Count, seen.Max()); // every step, then past the end
        Assert.Equal(game.slots.Count, glowed.Count);
        // When the run has ended, the tracker sits at x 2000.
        Assert.Equal(2000f, tracker.position.x);

        Engine.Run(0.5f);
        // Clearing takes the clear button and then the confirm button in its dialog; after that no
        // ConnectionSlot is left, the points are gone, the ink is back to 1 and drawing is enabled
        // again.
        Harness.Tap("clearButton");
        Engine.Run(0.6f);
        Harness.Tap("ClearDialog/ConfirmButton");
        Engine.Run(0.5f);
        Assert.Empty(Object.FindObjectsOfType<ConnectionSlot>());
        Assert.Empty(game.drawPath.points);
        Assert.Equal(1f, Object.FindObjectOfType<InkManager>().ink);
        Assert.True(game.drawPath.enableDraw);
    }

    [Fact]
    public void ConnectedPlay_DrivesTheDollStepByStep_AndALiftOpensTheFlatSurfaceDialogAfter3s()
    {
        var game = Open(connected: true);
        Drag(LPath);
        Finish();
        AutoArms();
        // Log lines from this index on belong to this play.
        int from = Engine.Lines.Count;
        Harness.Tap("PlayDrawingButton");
        Engine.Run(4);
        var line = game.playDrawnLine;
        int step = line.currentStepIndex;
        Assert.True(step > 0);
        // A connected play writes both wheel runs and arm moves to the doll.
        Assert.Contains(Engine.Lines.Skip(from), l => l.Contains("MOTOR_RUN"));
        Assert.Contains(Engine.Lines.Skip(from), l => l.Contains("MOTOR_M1_GOTO"));

        var dialog = GameObject.Find("purpleOverlay/flat_surface_dialog_bg").GetComponent<ConfirmDialogBox>();
        // After the lift, the dialog is still hidden at 2.5 s and showing by 3.5 s; putting the
        // doll down hides it within half a second.
        Doll.Command("toy lift");
        Engine.Run(2.5f);
        Assert.False(dialog.showing);
        Engine.Run(1);
        Assert.True(dialog.showing);
        Doll.Command("toy ground");
        Engine.Run(0.5f);
        Assert.False(dialog.showing);

        // The loop allows up to 120 s for the run to end.
        for (int i = 0; i < 120 && line.travelingDrawing; i++) Engine.Run(1);
        Assert.Equal(1f, line.playProgress);
        // The index sampled at 4 s must come before the last step, so the sample was taken partway
        // through the run.
        Assert.True(step < line.stepList.Count - 1);

        // a second play: each play's end brings one reaction phrase
        Engine.Run(3);
        Harness.Tap("PlayDrawingButton");
        Engine.Run(1);
        Assert.True(line.travelingDrawing);
        for (int i = 0; i < 120 && line.travelingDrawing; i++) Engine.Run(1);
        Engine.Run(3);
        Assert.Equal(2, Engine.Lines.Skip(from).Count(l => l.Contains("HL_HL_SEQ eHLS_App")));

        // stopped, played and stopped again within one fade-out: one reaction phrase
        Harness.Tap("PlayDrawingButton");
        Engine.Run(1);
        Harness.Tap("PlayDrawingButton");
        Engine.Run(0.5f);
        Harness.Tap("PlayDrawingButton");
        Engine.Run(0.5f);
        Harness.Tap("PlayDrawingButton");
        Engine.Run(3);
        // That makes three phrases in all: one for each of the two full plays and one for these
        // four taps.
        Assert.Equal(3, Engine.Lines.Skip(from).Count(l => l.Contains("HL_HL_SEQ eHLS_App")));
    }

    [Fact]
    public void FloorDesignChangesEachVisit_AndItsButtonsScrollIt()
    {
        Open();
        var floor = GameObject.Find("Floor").GetComponent<tk2dSprite>();
        string first = floor.sprite;
        Assert.StartsWith("floor-", first);
        // The floor sprite is 2048 wide.
        Assert.Equal(2048, floor.size.x);
        Harness.Tap("FloorRightButton");
        Assert.Equal("floor-crown", floor.sprite);
        Harness.Tap("FloorLeftButton");
        Harness.Tap("FloorLeftButton");
        Assert.Equal("floor-shoe", floor.sprite);

        // Loading Draw again must open on a different design from the first visit's.
        LoaderManager.instance.LoadScene("Draw");
        Engine.Run(2);
        string second = GameObject.Find("Floor").GetComponent<tk2dSprite>().sprite;
        Assert.StartsWith("floor-", second);
        Assert.NotEqual(first, second);
    }
}

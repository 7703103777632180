/*
 * Drives the connect-the-dots scene with simulated touches. Tracing the path's dots reveals
 * footprints and creates slots, and gems dragged from the tray fill those slots. Play then runs a
 * dance made from the page's stored steps, with the gems' commands inserted, and reveals the final
 * drawing. Open boots the app, marks tutorial sections as seen so their videos are skipped, and
 * loads the page named in SaveManager.LoadedConnectDrawing. Dots, Stroke, Drop and Fill turn scene
 * objects into screen-space finger paths, so every gesture is sent as touches.
 */
using System.Collections.Generic;
using System.Linq;
using CuriousToyCore;
using SimpleJSON;
using UnityEngine;
using Xunit;

// Connect the dots: scene Connect as Mrs Potts' book opens it (ConnectDrawManager, FeetPath, ConnectionPoint/Slot,
// TrayItem, PresetDance, PlayDrawnLine), traced and filled with touches.
public class ConnectTests
{
	const string Skip = "Tutorial Manager/TutorialCamera/Anchor (MiddleCenter)/Tutorial-Container/TutorialVideo/SkipButton";

	// Boots the app and opens the page as the book does; done: tutorial sections already seen.
	static FeetPath Open(string page, params string[] done)
	{
		Doll.Install();
		Harness.Boot();
		Engine.Run(3);
		foreach (string s in done) SaveManager.AddSectionComplete(s);
		SaveManager.LoadedConnectDrawing = page;
		LoaderManager.instance.LoadScene("Connect");
		Engine.Run(2);
		return FeetPath.instance;
	}

	// Waits for the tutorial video (its voice-over may play first) and skips it.
	static void SkipVideo()
	{
		// Bounded at 1200 steps, so a video that never shows makes the later tap fail instead of
		// the loop hanging.
		for (int f = 0; f < 60 * 20 && GameObject.Find(Skip) == null; f++) Engine.Step();
		Engine.Run(0.5f); // it pops up
		Harness.Tap(Skip);
		Engine.Run(1);
	}

	/// <summary>
	/// One dot fewer than the curve has points; TraceAll closes the loop by ending back on dot 0.
	/// </summary>
	static Vector2[] Dots(FeetPath path) =>
		Enumerable.Range(0, path.curve.pointArray.Length - 1).Select(i => Harness.ScreenOf(GameObject.Find("ConnectionDot" + i))).ToArray();

	// One stroke through the points, the finger moving in small steps, lifted at the end unless told not to.
	static void Stroke(bool lift, params Vector2[] points)
	{
		Harness.Touch(points[0], true);
		// Six touches per leg, each a sixth of the way further, so the finger never jumps from dot
		// to dot.
		for (int i = 1; i < points.Length; i++)
			for (int s = 1; s <= 6; s++) Harness.Touch(Vector2.Lerp(points[i - 1], points[i], s / 6f), true);
		if (lift) Harness.Touch(points[points.Length - 1], false);
	}

	static void TraceAll(Vector2[] dots) => Stroke(true, dots.Concat(new[] { dots[0] }).ToArray());

	// Drags the named gem from the tray onto the slot.
	static void Drop(string gem, ConnectionSlot slot)
	{
		// A gem sits in either the top or the middle tray section, so both are searched.
		GameObject g = GameObject.Find("trayScroll/topSection/" + gem) ?? GameObject.Find("trayScroll/midSection/" + gem);
		Vector2 to = Harness.ScreenOf(slot.gameObject);
		Stroke(false, Harness.ScreenOf(g), to);
		Harness.Touch(to, false);
		Engine.Run(0.5f);
	}

	static void Fill(FeetPath path, params string[] gems)
	{
		for (int i = 0; i < path.slots.Count; i++) Drop(gems[i], path.slots[i]);
	}

	/// <summary>
	/// Hex slots get an arm gem and round slots a turning one, so any page's slots can be filled.
	/// </summary>
	static string[] Gems(FeetPath path) =>
		path.slots.Select((s, i) => s.shape == CommandShape.hex ? "ArmsUp" : "ClockwiseFull").ToArray();

	static BasePlayButton Button(string name) => GameObject.Find(name).GetComponent<BasePlayButton>();

	[Fact]
	public void Job_TraceChipFillGemsPlayOffline_NextOpensTheBook()
	{
		Doll.Install();
		Harness.Boot();
		Engine.Run(3);
		SaveManager.LoadedConnectDrawing = "chip";
		LoaderManager.instance.LoadScene("Connect");
		Engine.Run(2);
		SkipVideo(); // tut-connect-1, then its video

		FeetPath path = FeetPath.instance;
		TraceAll(Dots(path));
		SkipVideo(); // tut-connect-end-1: dragging gems
		Fill(path, "ArmsUp", "CounterHalf", "LeftArmOut", "ClockwiseFull", "ArmsDown", "CounterFull");
		Harness.Tap("PlayDrawingButton");
		// Waits, up to 1800 steps, for the second step of the reveal tutorial, which comes after
		// the dance and the reveal.
		for (int f = 0; f < 60 * 30 && TutorialManager.instance.GetCurrentTutorial() != "tut-connect-reveal-2"; f++) Engine.Step();
		Assert.True(GameObject.Find("ConnectDrawManager/Container/FinalDrawing").activeSelf);
		Engine.Run(0.5f);
		Harness.Tap("NextDrawingButton");
		Engine.Run(3);

		string[] steps = { "Connected All Dots {Drawing: chip}", "Filled In Commands {Drawing: chip}", "Art Revealed {Drawing: chip}", "[scene] Connect" };
		int at = 0;
		// The four lines must appear in this order, other lines between them allowed; each match
		// moves on to the next expected line.
		foreach (string l in Engine.Lines) if (at < steps.Length && l.Contains(steps[at])) at++;
		Assert.Equal(steps.Length, at);
		// Next moves on to the page named book, which has six dots.
		Assert.Equal("book", SaveManager.LoadedConnectDrawing);
		Assert.NotNull(GameObject.Find("ConnectionDot5")); // the book's six dots
	}

	[Fact]
	public void Tracing_FillsTheSectionsFeet_StrayingResetsTheSection_ClosingMakesAlternatingSlots()
	{
		FeetPath path = Open("chip", "connect", "connect-end");
		Vector2[] dots = Dots(path);
		int n = path.footPrints.Count;
		// The share of the loop's length that lies in its first leg.
		float cut = path.curve.segmentLength[0] / path.curve.totalLength;

		// The test expects footprint i at i/n of the loop, so those below that share lie on the
		// first leg: with n 60 and cut 0.2 that is 12, i from 0 to 11.
		int first = Enumerable.Range(0, n).Count(i => (float)i / n < cut);
		Stroke(true, dots[0], dots[1]);
		Engine.Run(0.5f);
		for (int i = 0; i < n; i++) Assert.Equal(i < first, path.footPrints[i].visible);

		Vector2 half = Vector2.Lerp(dots[1], dots[2], 0.5f);
		Stroke(false, dots[1], half);
		Assert.True(path.footPrints.Count(f => f.visible) > first);
		// 300 px off the line, at right angles to the leg, is far enough to count as straying.
		Vector2 off = half + (Vector2)(Quaternion.Euler(0, 0, 90) * (dots[2] - dots[1]).normalized) * 300;
		Stroke(false, half, off, dots[2]);
		Harness.Touch(dots[2], false);
		// Straying and then lifting at dot 2 throws away the whole second leg, even its correctly
		// traced half, and no slots exist yet.
		for (int i = 0; i < n; i++) Assert.Equal(i < first, path.footPrints[i].visible);
		Assert.Null(path.slots);

		// The rest of the loop, from dot 1 round to dot 0, closes it.
		Stroke(true, dots.Skip(1).Concat(new[] { dots[0] }).ToArray());
		Engine.Run(1);
		Assert.All(path.footPrints, f => Assert.True(f.visible));
		Assert.Equal(dots.Length, path.slots.Count);
		for (int i = 0; i < dots.Length; i++)
		{
			// Slots alternate by index, even hex and odd round, each at its dot's screen position,
			// and the dots themselves are removed.
			Assert.Equal(i % 2 == 0 ? CommandShape.hex : CommandShape.round, path.slots[i].shape);
			Assert.Equal(dots[i], Harness.ScreenOf(path.slots[i].gameObject));
		}
		Assert.Null(GameObject.Find("ConnectionDot0"));
	}

	[Fact]
	public void FillingEverySlot_ShowsPlay_PlayRunsTheDanceWithTheSlotsCommands_GlowsThem_RevealsTheDrawing()
	{
		FeetPath path = Open("chip", "connect", "connect-end");
		TraceAll(Dots(path));
		Engine.Run(1);
		string[] gems = { "ArmsUp", "CounterHalf", "LeftArmOut", "ClockwiseFull", "ArmsDown", "CounterHalf" };
		// Refused, because slot 0 is hex and ClockwiseFull is round.
		Drop("ClockwiseFull", path.slots[0]); // a round gem does not fit a hex slot
		Assert.False(path.slots[0].assigned);
		for (int i = 0; i < gems.Length; i++)
		{
			Assert.False(Button("PlayDrawingButton").buttonVisible);
			Drop(gems[i], path.slots[i]);
		}
		Assert.True(Button("PlayDrawingButton").buttonVisible);
		Assert.Equal("tut-connect-play-1", TutorialManager.instance.GetCurrentTutorial());

		Harness.Tap("PlayDrawingButton");
		PlayDrawnLine line = GameObject.Find("PlayDrawingButton").GetComponent<PlayDrawnLine>();
		List<List<wheelSteps>> list = line.stepList;
		JSONNode dance = JSON.Parse(Resources.Load<TextAsset>("Connect/chip/dance").text);
		// The positions in the step list where the gems' commands go, one per gem in slot order.
		List<int> at = JSON.Parse(Resources.Load<TextAsset>("Connect/chip/steps").text)["steps"].Childs.Select(c => c.AsInt).ToList();
		// For each gem: how many steps it adds, and the right wheel, left wheel and arm values
		// that each of those steps carries.
		var command = new Dictionary<string, (int count, int r, int l, int arm)> {
			{ "ArmsUp", (1, 0, 0, 6) }, { "LeftArmOut", (1, 0, 0, 4) }, { "ArmsDown", (1, 0, 0, 1) },
			{ "CounterHalf", (6, 1, -1, 0) }, { "ClockwiseFull", (11, -1, 1, 0) } };
		Assert.Equal(dance.Childs.Count() + gems.Length, list.Count);
		bool mirror = false;
		for (int i = 0, j = 0; i < list.Count; i++)
		{
			// At a listed position the entry is the gem's block; anywhere else it is the next
			// stored dance step.
			int k = at.IndexOf(i);
			if (k >= 0)
			{
				var c = command[gems[k]];
				Assert.Equal(c.count, list[i].Count);
				Assert.All(list[i], w => Assert.Equal((c.r, c.l, c.arm), (w.r, w.l, w.arm)));
				// Each CounterHalf flips the mirror for the dance steps that follow it.
				if (gems[k] == "CounterHalf") mirror = !mirror;
				continue;
			}
			JSONNode d = dance[j++];
			int r = d["r"].AsInt, l = d["l"].AsInt;
			// When mirrored the wheels swap and change sign: a stored r 1, l 0 is expected as r 0,
			// l -1.
			Assert.Equal(mirror ? (-l, -r, d["arm"].AsInt) : (r, l, d["arm"].AsInt), (list[i][0].r, list[i][0].l, list[i][0].arm));
		}

		var glowed = new HashSet<int>();
		// Up to 600 steps of play, recording every slot whose glow was active in any frame.
		for (int f = 0; f < 600 && line.playProgress < 1; f++)
		{
			Engine.Step();
			for (int i = 0; i < path.slots.Count; i++) if (path.slots[i].glow.gameObject.activeSelf) glowed.Add(i);
		}
		Assert.Equal(1f, line.playProgress);
		Assert.Equal(gems.Length, glowed.Count);
		Engine.Run(1);
		GameObject drawing = GameObject.Find("ConnectDrawManager/Container/FinalDrawing");
		Assert.True(drawing.activeSelf);
		Assert.Equal(1f, drawing.GetComponent<tk2dSprite>().color.a);
		Assert.True(Button("NextDrawingButton").buttonVisible);
		Assert.False(Button("PlayDrawingButton").buttonVisible);
	}

	// The path's sparkles: a delayed fade-out fades them out; a new fade stops the one still running.
	[Fact]
	public void SparklesFadeOutAfterTheirDelay_AndANewFadeStopsTheRunningOne()
	{
		Harness.Empty();
		var go = new GameObject("sparkles");
		go.AddComponent<ParticleSystemRenderer>();
		var fade = go.AddComponent<ParticleFade>();
		Engine.Run(0.1f);
		float Alpha() => fade.mat.GetColor("_TintColor").a;
		fade.StartCoroutine(fade.delayedFadeOut(0.5f, 0.25f));
		Engine.Run(0.4f);
		// Still fully visible 0.4 s after the call; 0.5 s later it has gone.
		Assert.Equal(1f, Alpha());
		Engine.Run(0.5f);
		Assert.Equal(0f, Alpha());

		fade.fadeIn(1f, 0f);
		Engine.Run(0.2f);
		// The fade-out starts 0.2 s into the fade-in. Alpha is read 1.5 s later, so it reads 0
		// only if the fade-out stopped the fade-in.
		fade.fadeOut(0.25f);
		Engine.Run(1.5f);
		Assert.Equal(0f, Alpha());
	}

	[Fact]
	public void NextAfterTheLastPage_LoadsLevelSelect()
	{
		// The last page, with all four tutorials marked, so nothing interrupts the run from
		// tracing to Next.
		FeetPath path = Open("babette", "connect", "connect-end", "connect-play", "connect-reveal");
		TraceAll(Dots(path));
		Engine.Run(1);
		Fill(path, Gems(path));
		Harness.Tap("PlayDrawingButton");
		Engine.Run(8);
		Harness.Tap("NextDrawingButton");
		Engine.Run(3);
		Assert.Equal("LevelSelect", Application.loadedLevelName);
	}

	[Fact]
	public void ConnectedDoll_ReceivesTheDancesWheelAndArmCommands()
	{
		FeetPath path = Open("rose", "connect", "connect-end", "connect-play");
		Harness.ConnectDoll();
		TraceAll(Dots(path));
		Engine.Run(1);
		// This page has five slots; the arm gems reach the doll in slot order.
		Fill(path, "LeftArmOut", "CounterHalf", "ArmsUp", "ClockwiseHalf", "ArmsDown");
		int from = Engine.Lines.Count;
		Harness.Tap("PlayDrawingButton");
		PlayDrawnLine line = GameObject.Find("PlayDrawingButton").GetComponent<PlayDrawnLine>();
		// Up to 7200 steps for the dance to finish.
		for (int f = 0; f < 60 * 120 && line.playProgress < 1; f++) Engine.Step();
		Assert.Equal(1f, line.playProgress);

		// Only doll lines logged after the play tap.
		List<string> doll = Engine.Lines.Skip(from).Where(l => l.StartsWith("doll: ")).ToList();
		string[] arms = { "GOTO LeftArmOut", "GOTO ArmsUp", "GOTO ArmsDown" };
		int a = 0;
		// The three arm moves must appear in this order, other doll lines allowed between them.
		foreach (string l in doll) if (a < arms.Length && l.Contains(arms[a])) a++;
		Assert.Equal(arms.Length, a);
		// Each wheel must be driven both forward and in reverse at some point in the dance.
		foreach (string wheel in new[] { "Forward duty", "Reverse duty" })
			foreach (string side in new[] { "LeftWheel", "RightWheel" })
				Assert.Contains(doll, l => l.Contains("MOTOR_RUN " + wheel) && l.EndsWith(side));
	}
}

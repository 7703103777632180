/*
 * Runs one connect-the-footprints drawing. Start loads the path and finished-picture prefabs named
 * by SaveManager.LoadedConnectDrawing, and events then move the game through the GameState stages.
 * When drawing completes, each slot reports fills to onSlotFilled. Once all slots are filled, the
 * preset dance is merged with the slot commands and handed to PlayDrawnLine, and the play button
 * appears. During playback, PlayDrawnLine's statusUpdate drives slot glows and path progress. A
 * stop at full progress reveals the finished picture and the Next button, which walks
 * Pots_Menu.pageNames in order and returns to LevelSelect after the last page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

public class ConnectDrawManager : MonoBehaviour
{
	public Transform Container;
	string loadName;
	
	GameState gameState;
	enum GameState
	{
		Drawing,
		FillSlots,
		ReadyToPlay,
		Playing,
		Finished
	}
	/// <summary>
	/// Counts filled slots until the next encouragement line; starts at 3, later reset to 2 or 3.
	/// </summary>
	float dropTillNextBoost = 3f;
	public BasePlayButton playButton;
	PlayDrawnLine playDrawnLine;
	FeetPath feetPath;
	PresetDance presetDance;
	public tk2dUIItem[] buttons;
	public TrayScroll trayScroll;
	tk2dSprite finalDrawingSprite;

	void Start ()
	{
		// Read first because both loaders below build their Resources paths from it.
		loadName = SaveManager.LoadedConnectDrawing;
		LoadFootPath ();
		LoadFinalSprite ();
		gameState = GameState.Drawing;
		feetPath.onDrawingComplete += onDrawingComplete;

		playDrawnLine = playButton.GetComponent<PlayDrawnLine> ();
		presetDance = GetComponent<PresetDance> ();
		// Passes the curve's point count minus one, e.g. 11 points give 10.
		presetDance.Setup (feetPath.curve.pointArray.Length - 1);
		for (int i = 0; i < buttons.Length; i++) {
			buttons [i].OnClickUIItem += OnButtonClick;
		}
		playDrawnLine.statusUpdate += glowGemsStatusUpdate;
		playDrawnLine.lineProgress += updateLinePlayProgress;
		playDrawnLine.OnStop += onStopPlaying;

		if (SaveManager.CheckSectionComplete ("connect")) {
			PlayVO ();
		}
	}

	void PlayVO ()
	{
		// The hint key is built from the loaded drawing's name.
		string tut = "potts-hint-" + SaveManager.LoadedConnectDrawing;


		TutorialData data = new TutorialData (tut);
		data.showFade = false;
		data.useGeneralClicker = false;
		data.disableItems = false;
		data.autoDismiss = true;
		data.showCharacter = true;
		data.anchor = TutorialData.TutorialAnchor.LowerRight;
		data.character = TutorialData.TutorialCharacter.MrsPotts;
		data.characterScale = 0.75f;

		data.belleResponse = true;
		data.belleResponsePhrase = new BLEToyAudioPhrase[] {
			BLEToyAudioPhrase.eP792,
			BLEToyAudioPhrase.eP717,
			BLEToyAudioPhrase.eP720,
			BLEToyAudioPhrase.eP713

		};
		TutorialManager.instance.ShowTutorial (data);
	}

	void LoadFootPath ()
	{
		GameObject go = Resources.Load<GameObject> ("Connect/" + loadName + "/path");
		GameObject spawn = Instantiate (go);
		spawn.name = "FootPrintPath";
		// SetParent keeps world position by default, so the next line reapplies the prefab's
		// authored local position relative to Container.
		spawn.transform.SetParent (Container);
		spawn.transform.localPosition = go.transform.localPosition;
		feetPath = spawn.GetComponent<FeetPath> ();
		feetPath.tray = trayScroll;
		feetPath.Setup ();

	}

	void LoadFinalSprite ()
	{
		GameObject go = Resources.Load<GameObject> ("Connect/" + loadName + "/drawing");
		GameObject spawn = Instantiate (go);
		spawn.name = "FinalDrawing";
		spawn.transform.SetParent (Container);
		spawn.transform.localPosition = go.transform.localPosition;
		// Stays hidden until a playback reaches full progress in onStopPlaying.
		spawn.SetActive (false);
		finalDrawingSprite = spawn.GetComponent<tk2dSprite> ();
		
	}

	BLEToyAudioPhraseSong songFromDrawing (string drawing)
	{
		switch (drawing) {
		case "chip":
			return BLEToyAudioPhraseSong.TaleAsOldAsTimeA;
		case "book":
			return BLEToyAudioPhraseSong.BeOurGuestA;
		case "cogsworth":
			return BLEToyAudioPhraseSong.TaleAsOldAsTimeB;
		case "dress":
			return BLEToyAudioPhraseSong.BeOurGuestB;
		case "horse":
			return BLEToyAudioPhraseSong.SomethingThereA;
		case "lumiere":
			return BLEToyAudioPhraseSong.SomethingThereB;
		case "mirror":
			return BLEToyAudioPhraseSong.OriginalSong1;
		case "rose":
			return BLEToyAudioPhraseSong.OriginalSong2;
		case "snowflake":
			return BLEToyAudioPhraseSong.OriginalSong6;
		case "babette":
			return BLEToyAudioPhraseSong.OriginalSong7;
		}
		
		// Unknown drawing names fall back to the same song as "babette".
		return BLEToyAudioPhraseSong.OriginalSong7;
	}

	void OnButtonClick (tk2dUIItem item)
	{
		switch (item.name) {
		case "PlayDrawingButton":
			// The tray state and song are set from the loaded drawing just before Play starts.
			gameState = GameState.Playing;
			trayScroll.state = TrayScroll.State.Rose;
			playDrawnLine.song = songFromDrawing (SaveManager.LoadedConnectDrawing);
			playDrawnLine.Play ();	
			break;
		case "NextDrawingButton":
			// IndexOf gives −1 for a name not in pageNames, so the increment then loads page 0.
			int currentIndex = Array.IndexOf (Pots_Menu.pageNames, SaveManager.LoadedConnectDrawing);
			currentIndex++;
			if (currentIndex < Pots_Menu.pageNames.Length) {
				if (TutorialManager.instance.GetCurrentTutorial () == "tut-connect-reveal-2") {
					TutorialManager.instance.HideTutorial ();
				}
				
				SaveManager.LoadedConnectDrawing = Pots_Menu.pageNames [currentIndex];
				LoaderManager.instance.LoadScene ("Connect");
				
			} else {
				LoaderManager.instance.LoadScene ("LevelSelect");
			}
			break;
		}
	}

	void onDrawingComplete ()
	{
		gameState = GameState.FillSlots;
		// From here on, every slot fill reports to onSlotFilled, which rechecks all slots each
		// time.
		for (int i = 0; i < feetPath.slots.Count; i++) {
			feetPath.slots [i].assignedCallback += onSlotFilled;
		}
	}


	void onSlotFilled ()
	{
		playEncouragementVO ();
		bool isComplete = true;
		
		// One unassigned slot is enough to keep the stage at FillSlots.
		for (int i = 0; i < feetPath.slots.Count; i++) {
			if (!feetPath.slots [i].assigned) {
				isComplete = false;
				break;
			}
		}

		if (isComplete) {
			gameState = GameState.ReadyToPlay;
			// The step list is built before the play button appears, so Play always has the merged
			// list.
			insertCommandsToStepList ();
			playButton.animateIn ();

			// Looked up by name in the scene; the tutorial's hand starts at the button's play_icon
			// child.
			GameObject clickTarget = GameObject.Find ("PlayDrawingButton");
			
			TutorialData tutorialData = new TutorialData ("tut-connect-play-1");
			tutorialData.showTargets = new GameObject[] {
				clickTarget
			};
			tutorialData.clickTarget = new tk2dUIItem[] {
				clickTarget.GetComponent<tk2dUIItem> ()
			};
			tutorialData.showHand = true;
			tutorialData.handStart = clickTarget.transform.Find ("play_icon");
			tutorialData.anchor = TutorialData.TutorialAnchor.LowerCenter;
			tutorialData.offsetCharacterX = -200f;
			tutorialData.character = TutorialData.TutorialCharacter.MrsPotts;
			tutorialData.characterScale = 0.75f;
			TutorialManager.instance.ShowTutorial (tutorialData);
		}
	}

	/// <summary>
	/// Walks the preset steps in order. Wherever tweenSteps marks a command position, it inserts
	/// the steps for the next slot's command ahead of preset step j. tweenSteps holds indices into
	/// the merged list, so preset step j lands at j + tweenIndex once tweenIndex commands are in.
	/// At most one command is inserted per j.
	/// </summary>
	void insertCommandsToStepList ()
	{
		List<List<wheelSteps>> newStepList = new List<List<wheelSteps>> ();
		List<ConnectionSlot> slots = feetPath.slots;
		List<List<wheelSteps>> tempstepList = presetDance.stepList;


		bool mirrorWheelSteps = false;
		int tweenIndex = 0;

		for (int j = 0; j < tempstepList.Count; j++) {
			if (tweenIndex < presetDance.tweenSteps.Count) {
				// Example with tweenSteps {0, 3}: command 0 goes to index 0, preset 0 to 1, preset
				// 1 to 2, then at j = 2 the test 3 == 2 + 1 inserts command 1 at 3, and preset 2
				// follows at 4.
				if (presetDance.tweenSteps [tweenIndex] == j+tweenIndex) {
					List<wheelSteps> w = typeToSteps (slots [tweenIndex].type);
					if (slots [tweenIndex].type == CommandType.ClockwiseHalf || slots [tweenIndex].type == CommandType.CounterHalf) {
						// Only half turns toggle mirroring. Every later preset step then has its
						// wheel values negated, with the arm value kept, until another half turn
						// flips it back. The inserted command steps are never mirrored.
						mirrorWheelSteps = !mirrorWheelSteps;
					}

					newStepList.Add (w);
					tweenIndex++;
				}
			}
			if (mirrorWheelSteps) {
				List<wheelSteps> steps = new List<wheelSteps> ();
				for (int k = 0; k < tempstepList[j].Count; k++) {
					steps.Add (new wheelSteps (-tempstepList [j] [k].l, -tempstepList [j] [k].r, tempstepList [j] [k].arm));
				}
				newStepList.Add (steps);
			} else {
				newStepList.Add (tempstepList [j]);
			}
		}


		// Replaces PlayDrawnLine's list wholesale; presetDance.stepList itself is only read.
		playDrawnLine.stepList = newStepList;
	}

	/// <summary>
	/// Arm commands become a single step with both wheels at 0 and arm values 1 to 7. Spins repeat
	/// opposite wheel values, 11 steps for a full turn and 6 for a half: (1, −1) counterclockwise
	/// and (−1, 1) clockwise. Types not listed return an empty list.
	/// </summary>
	List<wheelSteps> typeToSteps (CommandType type)
	{
		List<wheelSteps> steps = new List<wheelSteps> ();
		switch (type) {
		case CommandType.ArmsDown:
			steps.Add (new wheelSteps (0, 0, 1));
			break;
		case CommandType.ArmsOut:
			steps.Add (new wheelSteps (0, 0, 2));
			break;
		case CommandType.ArmsForward:
			steps.Add (new wheelSteps (0, 0, 3));
			break;
		case CommandType.LeftArmOut:
			steps.Add (new wheelSteps (0, 0, 4));
			break;
		case CommandType.LeftArmUp:
			steps.Add (new wheelSteps (0, 0, 5));
			break;
		case CommandType.ArmsUp:
			steps.Add (new wheelSteps (0, 0, 6));
			break;
		case CommandType.LeftArmDown:
			steps.Add (new wheelSteps (0, 0, 7));
			break;
			

		case CommandType.CounterFull:
			int spinSteps = 11;
			for (int j = 0; j < spinSteps; j++) {
				steps.Add (new wheelSteps (1, -1, 0));
			}
			break;
		case CommandType.ClockwiseFull:
			spinSteps = 11;
			for (int j = 0; j < spinSteps; j++) {
				steps.Add (new wheelSteps (-1, 1, 0));
			}
			break;

		case CommandType.CounterHalf:
			spinSteps = 6;
			for (int j = 0; j < spinSteps; j++) {
				steps.Add (new wheelSteps (1, -1, 0));
			}
			break;
		case CommandType.ClockwiseHalf:
			spinSteps = 6;
			for (int j = 0; j < spinSteps; j++) {
				steps.Add (new wheelSteps (-1, 1, 0));
			}
			break;

		}
		return steps;
	}

	/// <summary>
	/// Receives the current index into the merged step list from PlayDrawnLine.
	/// </summary>
	void glowGemsStatusUpdate (int stepIndex, int stepListLength)
	{
		for (int ti = 0; ti < presetDance.tweenSteps.Count; ti++) {
			// With no toy connected, or for hex slots, the slot whose command starts at this step
			// gets makeGlow. Otherwise the glow fades in at its step and fades out at later steps
			// if still visible.
			if (!BLEToyAPI.instance.ToyIsConnected () || feetPath.slots [ti].shape == CommandShape.hex) {
				if (stepIndex == presetDance.tweenSteps [ti]) {
					feetPath.slots [ti].makeGlow (0.25f, 1f);
				}

			} else {
				if (stepIndex == presetDance.tweenSteps [ti]) {
					feetPath.slots [ti].fadeGlowIn (0.25f);
				} else if (feetPath.slots [ti].glowVisible) {
					feetPath.slots [ti].fadeGlowOut (0.5f);
				}
			}
		}
		// Ends as the index of the last command position strictly below stepIndex, which is the
		// path segment being drawn; stepIndex 0 forces segment 0.
		int boundsIndex = 0;
		for (int i = 0; i < presetDance.tweenSteps.Count; i++) {

			if (stepIndex == 0) {
				boundsIndex = 0;
				break;
			}

			if (stepIndex > presetDance.tweenSteps [i]) {
				boundsIndex = i;
			}
		}
		int stepCount = 0;
		int stepPos = 0;
		// Example with tweenSteps {0, 12, 30} and stepIndex 20: boundsIndex 1, stepCount 30 − 12 =
		// 18, stepPos 8, progress 8 / 18 ≈ 0.44. The last segment counts up to stepListLength
		// instead.
		if (boundsIndex == presetDance.tweenSteps.Count - 1) {
			stepCount = stepListLength - presetDance.tweenSteps [boundsIndex];
			stepPos = stepIndex - presetDance.tweenSteps [boundsIndex];
		} else {
			stepCount = presetDance.tweenSteps [boundsIndex + 1] - presetDance.tweenSteps [boundsIndex];
			stepPos = stepIndex - presetDance.tweenSteps [boundsIndex];

		}


		feetPath.setDrawProgress (boundsIndex, (float)stepPos / (float)stepCount);

	}

	void updateLinePlayProgress (float percent)
	{

	}

	void onStopPlaying ()
	{
		playButton.OnStopPlaying ();
		// An exact match with 1 reveals the picture. Any shorter stop returns the tray to its top
		// icons and resets path progress so the player can replay.
		if (playDrawnLine.playProgress == 1f) {
			//fade in real image
			finalDrawingSprite.gameObject.SetActive (true);
			// Alpha is zeroed before the 0.5 s tween so the picture fades in from invisible.
			finalDrawingSprite.color = new Color (finalDrawingSprite.color.r, finalDrawingSprite.color.g, finalDrawingSprite.color.b, 0f);
			DOTween.To (() => finalDrawingSprite.color.a, x => finalDrawingSprite.color = new Color (finalDrawingSprite.color.r, finalDrawingSprite.color.g, finalDrawingSprite.color.b, x), 1f, 0.5f);
			feetPath.fadeOutPath ();
			playButton.animateOut ();
			for (int i = 0; i < buttons.Length; i++) {
				if (buttons [i].name == "NextDrawingButton") {
					buttons [i].GetComponent<BasePlayButton> ().animateIn ();
				}

			}
		} else {
			trayScroll.state = TrayScroll.State.TopIcons;
			feetPath.setDrawProgress (0f);
		}
		// Reruns the status update at step 0 so glows and segment progress match the start
		// position.
		glowGemsStatusUpdate (0, 0);
	}

	void resetEncouragement ()
	{
		// Integer Range excludes the max, giving 2 or 3.
		dropTillNextBoost = UnityEngine.Random.Range (2, 4);
	}

	public void playEncouragementVO ()
	{
		// The counter is reset before the tutorial check, so a tutorial already on screen skips
		// this line without delaying the next one.
		dropTillNextBoost--;
		if (dropTillNextBoost <= 0f) {
			resetEncouragement ();
			if (!string.IsNullOrEmpty (TutorialManager.instance.GetCurrentTutorial ()))
				return;


			// Picks one of six keys, suffix 0 to 5.
			string tut = "potts-encouragement-" + UnityEngine.Random.Range (0, 6);
			TutorialData data = new TutorialData (tut);
			data.showFade = false;
			data.useGeneralClicker = false;
			data.disableItems = false;
			data.autoDismiss = true;
			data.showCharacter = true;
			data.anchor = TutorialData.TutorialAnchor.LowerRight;
			data.character = TutorialData.TutorialCharacter.MrsPotts;
			data.characterScale = 0.75f;

			TutorialManager.instance.ShowTutorial (data);
		}
	}
}

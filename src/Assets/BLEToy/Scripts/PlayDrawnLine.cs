using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives the toy along stepList one step at a time, reports progress, and plays a song and a
/// reveal when the drive ends. Each step is a list of substeps holding right (r) and left (l) wheel
/// counts and an arm position.
/// </summary>
public class PlayDrawnLine : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, so the last instance to wake wins.
	/// </summary>
	public static PlayDrawnLine instance;
	public Activity currentActivity;
	[HideInInspector]public bool travelingDrawing;//bad name, basically tells us we're currently playing the canvas drawing
	
	public List<List<wheelSteps>> stepList;
	private wheelSteps currentStep;
	
	[HideInInspector]public int currentStepIndex;
	private int currentSubstepIndex;
	
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private float realWorldStepDistance = 24.34f;//found by experimentation
	private float initialSpeedMult = 0.9f;
	private float leftSpeedTracker;
	private float rightSpeedTracker;
	
	/// <summary>
	/// Used only after one wheel has finished its count: the other wheel is sped up by this factor
	/// and the finished one slowed by nerfMultiplier. For example, with trackers 1.0 and 0.5, the
	/// finished right wheel reruns at 0.89 and the left at 0.555.
	/// </summary>
	private float boostMultiplier = 1.11f; //This is to speed up the DOLL that is farthest from the destination so both completes in the same time
	private float nerfMultiplier = 0.89f; //This is to slow down the DOLL that is cloest from the destination
	
	public StatusUpdate statusUpdate;
	public LineProgress lineProgress;
	
	public float playProgress;
	
	/// <summary>
	/// A step of 4 wheel counts gives waitForWheels = 4 * 0.75 = 3 seconds.
	/// </summary>
	private float secondsPerWheelStep = 0.75f;
	
	public delegate void OnPlayDelegate();
	public OnPlayDelegate OnPlay;
	
	public delegate void OnStopDelegate();
	public OnStopDelegate OnStop;
	
	public BLEToyAudioPhraseSong song;
	
	private int nonRotationalStepCount;
	private bool armsOnly;//used when the bubble is only being turned but not move (when turning an arm only at the end of a line)
	
	private float waitForWheels; //delay
	private bool armPositionAchieved;//for coordination with arm movements
	private int lastArmPositionIndex; //arm position indexing is different, so we need a mapping
	private int currentGotoArmPosition;

	public ConfirmDialogBox stableSurfaceDialogue;
	private bool dollGrounded = true;

	/// <summary>
	/// Set to infinity while the lift button is pressed, so Update's countdown can never reach zero
	/// on the ground.
	/// </summary>
	private float ungroundedTimeout = 3.0f;
	private float ungroundedMaxTime = 3.0f;
	
	public delegate void LineProgress(float percent);
	
	public delegate void StatusUpdate(int stepIndex, int stepListCount);
	
	private void Awake() {
		instance = this;
	}
	
	/// <summary>
	/// Needs BLEToyAPI.instance and PauseManager.instance to exist already; the same handlers are
	/// removed in OnDisable.
	/// </summary>
	void OnEnable() {
		
		BLEToyAPI.instance.OnToyDisconnected += dollDisconnected;
		PauseManager.instance.onUnpause += gameUnpaused;
		
		BLEToyAPI.instance.toyInput.OnInputPressed += toggleGrounded;
		BLEToyAPI.instance.toyInput.OnInputReleased += toggleUngrounded;
		BLEToyAPI.instance.OnToyDisconnected += toyDisconnect;
		BLEToyAPI.instance.OnToyConnected += toyConnected;
	}
	
	void OnDisable() {
		BLEToyAPI.instance.OnToyDisconnected -= dollDisconnected;
		PauseManager.instance.onUnpause -= gameUnpaused;
		
		BLEToyAPI.instance.toyInput.OnInputPressed -= toggleGrounded;
		BLEToyAPI.instance.toyInput.OnInputReleased -= toggleUngrounded;
		BLEToyAPI.instance.OnToyDisconnected -= toyDisconnect;
		BLEToyAPI.instance.OnToyConnected -= toyConnected;
	}
	
	void Start() {
		selectRandomSong();
		// The lift button being pressed is read as the doll standing on a surface.
		dollGrounded = BLEToyAPI.instance.toyInput.InputIsPressed(BLEToyInputCode.LIFT_BUTTON_ID);
		// Replaces any inspector value with the object found by this path.
		stableSurfaceDialogue = GameObject.Find("purpleOverlay/flat_surface_dialog_bg").GetComponent<ConfirmDialogBox>();
	}

	void Update() {
		// The countdown runs only while driving, connected and lifted. Once it passes zero,
		// animateIn is called every frame until the button is pressed again.
		if (travelingDrawing && BLEToyAPI.instance.ToyIsConnected() && !dollGrounded) {
			ungroundedTimeout -= Time.deltaTime;
			if (ungroundedTimeout <= 0)
			{
				stableSurfaceDialogue.animateIn();
			}
		}
	}

	private void selectRandomSong() {
		BLEToyAudioPhraseSong[] songs = new BLEToyAudioPhraseSong[]{
			BLEToyAudioPhraseSong.TaleAsOldAsTimeA,
			BLEToyAudioPhraseSong.BeOurGuestA,
			BLEToyAudioPhraseSong.TaleAsOldAsTimeB,
			BLEToyAudioPhraseSong.BeOurGuestB,
			BLEToyAudioPhraseSong.SomethingThereA,
			BLEToyAudioPhraseSong.SomethingThereB,
			BLEToyAudioPhraseSong.OriginalSong1,
			BLEToyAudioPhraseSong.OriginalSong2,
			BLEToyAudioPhraseSong.OriginalSong6,
			BLEToyAudioPhraseSong.OriginalSong7
		};
		
		song = songs[UnityEngine.Random.Range(0, songs.Length)];
		
	}
	
	/// <summary>
	/// Works as a toggle. A second call while driving, or a call with an empty stepList, stops
	/// instead. A null stepList throws here.
	/// </summary>
	public void Play() {
		
		if (travelingDrawing || stepList.Count < 1) {//we are already driving the doll somewhere, so we treat this as a command to stop
			stopDrivingDoll();
			return;
		}

		if (OnPlay != null) {
			OnPlay();
		}
		
		//start playing midi song
		BLEToyAPI.instance.PlayLoopingSong(song, 8);
		
		travelingDrawing = true;//no longer user-drawing the line
		waitForWheels = float.PositiveInfinity;
		playProgress = 0;
		
		currentStepIndex = 0;//start at first step
		currentSubstepIndex = 0;//start at first step
		// Starts from the arm's real position, so the BlockCoding "cam reached goal" checks hold
		// before any arm step runs.
		currentGotoArmPosition = armToIntPosition(BLEToyAPI.instance.toyInput.camPosition);
		//figure out number of non-rotational steps (because only non-rotational steps get info about progress)
		nonRotationalStepCount = 1;//this is incremeneted because we auto-complete the first one
		lastArmPositionIndex = 0;
		for(int i=0; i<stepList.Count; i++) {
			// Equal size with different sign, e.g. r=3, l=-3, means the doll spins in place. Such
			// steps are left out of the line-progress count.
			if (stepList[i][0].r != stepList[i][0].l && Mathf.Abs(stepList[i][0].r) == Mathf.Abs(stepList[i][0].l)) {//opposite motor steps, rotational
				continue;
			}
			if (stepList[i][0].r == 0 && stepList[i][0].l == 0) {//ignore arm changes
				continue;
			}
			
			nonRotationalStepCount++;
		}
		
		BLEToyAPI.instance.toyInput.OnWheelMoved += onWheelMoved;//register to receive message every time the dolls wheels move
		if (currentActivity == Activity.BlockCoding || currentActivity == Activity.FreeDraw) {
			BLEToyAPI.instance.toyInput.OnCamPositionChanged += onCamPositionChanged;//to monitor when the cam moves
		}
		//if there is no toy, we still want to fake the steps
		if (!BLEToyAPI.instance.ToyIsConnected()) {
			// Clears any earlier drive coroutine so two step loops can't advance the same index.
			StopAllCoroutines();
			StartCoroutine(fakeSteps());
		} else {
			// Waits 2 seconds before the first step.
			StartCoroutine("setNextStepDelayed", 2);//get two beats ready
		}

		if (currentActivity == Activity.ConnectTheDots) {
			AnalyticsManager.TagEvent("Connect the Dots - Filled In Commands", new Dictionary<string, string>{{"Drawing", SaveManager.LoadedConnectDrawing}});
		}

		if (TutorialManager.instance.GetCurrentTutorial() == "tut-connect-play-1")
		{
			TutorialManager.instance.HideTutorial();
		}
	}
	
	private void PlayPottsReveal() {
		string drawingName = "potts-reveal-" + SaveManager.LoadedConnectDrawing;
		
		TutorialData data = new TutorialData(drawingName);
		data.showFade = false;
		data.useGeneralClicker = false;
		data.disableItems = false;
		data.autoDismiss = true;
		data.showCharacter = true;
		data.anchor = TutorialData.TutorialAnchor.LowerCenter;
		data.offsetCharacterX = -200;
		data.character = TutorialData.TutorialCharacter.MrsPotts;
		data.characterScale = 0.75f;
		
		
		//response generated based on the tutorial data
		data.belleResponse = true;
		data.belleResponsePhrase = new BLEToyAudioPhrase[] {
			BLEToyAudioPhrase.eP308,
			BLEToyAudioPhrase.eP306,
			BLEToyAudioPhrase.eP304,
			BLEToyAudioPhrase.eP312,
			BLEToyAudioPhrase.eP305,
			BLEToyAudioPhrase.eP718,
			BLEToyAudioPhrase.eP737,
			BLEToyAudioPhrase.eP775
		};
		
		TutorialManager.instance.ShowTutorial(data);
	}
	
	private void PlayLumiereReveal() {
		if (CodingBook.instance == null || CodingBook.instance.selectIndex < 1) {
			return;
		}
		
		if (CodingBook.instance.isNew) {
			string tutName = "lumiere-reveal-new-" + SaveManager.CurrentLumiereHint;
			
			TutorialData data = new TutorialData(tutName);
			data.showFade = false;
			data.useGeneralClicker = false;
			data.disableItems = false;
			data.autoDismiss = true;
			data.showCharacter = true;
			data.anchor = TutorialData.TutorialAnchor.LowerRight;//swing the anchor since the established position of these is upper left
			data.character = TutorialData.TutorialCharacter.Lumiere;
			data.characterScale = 0.75f;
			
			TutorialManager.instance.ShowTutorial(data);
		} else {
			//response generated based on the tutorial data
			BLEToyAudioPhrase response = BLEToyAudioPhrase.eP792;//a 'you did it' from Belle
			switch(SaveManager.CurrentLumiereHint) {
			case(0):
				response = BLEToyAudioPhrase.eP309;
				break;
			case(1):
				response = BLEToyAudioPhrase.eP310;
				break;
			case(2):
				response = BLEToyAudioPhrase.eP307;
				break;
			case(3):
				response = BLEToyAudioPhrase.eP306;
				break;
			case(4):
				response = BLEToyAudioPhrase.eP304;
				break;
			case(5):
				response = BLEToyAudioPhrase.eP312;
				break;
			case(6):
				response = BLEToyAudioPhrase.eP305;
				break;
			case(7):
				response = BLEToyAudioPhrase.eP718;
				break;
			case(8):
				response = BLEToyAudioPhrase.eP737;
				break;
			case(9):
				response = BLEToyAudioPhrase.eP775;
				break;
			}
			
			
			string tutName = "lumiere-reveal-" + SaveManager.CurrentLumiereHint;
			
			TutorialData data = new TutorialData(tutName);
			data.showFade = false;
			data.useGeneralClicker = false;
			data.disableItems = false;
			data.autoDismiss = true;
			data.showCharacter = true;
			data.anchor = TutorialData.TutorialAnchor.LowerRight;//swing the anchor since the established position of these is upper left
			data.character = TutorialData.TutorialCharacter.Lumiere;
			data.characterScale = 0.75f;
			
			
			
			data.belleResponse = true;
			data.belleResponseFirst = true;
			data.belleResponsePhrase = new BLEToyAudioPhrase[] {
				response
			};
			
			TutorialManager.instance.ShowTutorial(data);
		}
		
		
		//cycle the hint
		SaveManager.CurrentLumiereHint++;
		if (SaveManager.CurrentLumiereHint > 9) {
			SaveManager.CurrentLumiereHint = 0;
		}
		
		//can't show the same hint right away
		if (CodingBook.instance != null) {
			CodingBook.instance.isNew = false;
			CodingBook.instance.saveManager.Save(null);
		}
	}
	
	private void PlayCogsworthReveal() {
		BLEToyAudioPhrase[] response = new BLEToyAudioPhrase[] {
			BLEToyAudioPhrase.eP308,
			BLEToyAudioPhrase.eP306,
			BLEToyAudioPhrase.eP304,
			BLEToyAudioPhrase.eP312,
			BLEToyAudioPhrase.eP305,
			BLEToyAudioPhrase.eP718,
			BLEToyAudioPhrase.eP737,
			BLEToyAudioPhrase.eP775
		};
		
		BLEToyAPI.instance.PlayAudioSequence(response[UnityEngine.Random.Range(0, response.Length)]);
	}

	
	/// <summary>
	/// Hooked to the music fade-out after every stop. playProgress &gt;= 1 tells a finished drive
	/// from a user stop, since Play resets it to 0.
	/// </summary>
	private void HandleMusicFadeOut() {
		if (currentActivity == Activity.ConnectTheDots && playProgress >= 1) {
			AnalyticsManager.TagEvent("Connect the Dots - Art Revealed", new Dictionary<string, string>{{"Drawing", SaveManager.LoadedConnectDrawing}});
			
			if (SaveManager.CheckSectionComplete("connect") && SaveManager.CheckSectionComplete("connect-end") && SaveManager.CheckSectionComplete("connect-play") && SaveManager.CheckSectionComplete("connect-reveal")) {
				PlayPottsReveal();
			} else {
				TutorialData data = new TutorialData("tut-connect-reveal-1");
				data.showFade = false;
				data.useGeneralClicker = true;
				data.autoDismiss = true;
				data.showCharacter = true;
				data.anchor = TutorialData.TutorialAnchor.LowerCenter;
				data.offsetCharacterX = -200;
				data.character = TutorialData.TutorialCharacter.MrsPotts;
				data.characterScale = 0.75f;
				
				
				//response generated based on the tutorial data
				data.belleResponse = true;
				data.belleResponsePhrase = new BLEToyAudioPhrase[]{
					BLEToyAudioPhrase.eP306
				};
				
				
				TutorialManager.instance.ShowTutorial(data);
			}
		}
		if (currentActivity == Activity.FreeDraw) {
			if (SaveManager.CheckSectionComplete("drawing-end")) {
				PlayCogsworthReveal();
			}
		}
		if (currentActivity == Activity.BlockCoding && playProgress >= 1) {
			//May need to see the first block coding lesson
			PlayLumiereReveal();		
		}
	}
	
	public void stopDrivingDoll() {
		travelingDrawing = false;
		
		//fade out song
		BLEToyAPI.instance.FadeOutMusic(1.5f);
		// Removing before adding keeps at most one subscription, however many times stop runs.
		BLEToyAPI.instance.OnMusicFadeOutComplete -= HandleMusicFadeOut;
		BLEToyAPI.instance.OnMusicFadeOutComplete += HandleMusicFadeOut;

		//a new song for next time we play
		selectRandomSong();
		
		BLEToyAPI.instance.toyInput.OnWheelMoved -= onWheelMoved;
		BLEToyAPI.instance.toyInput.OnCamPositionChanged -= onCamPositionChanged;
		
		BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Brake, 0, BLEToyMotorDirection.Forward);
		BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Brake, 0, BLEToyMotorDirection.Forward);
		
		BLEToyAPI.instance.CamGotoPosition(BLEToyCamPosition.ArmsDown, BLEToyCamDirection.Closest);
		
		if (OnStop != null) {
			OnStop();//always broadcast when we finish
		}
		
	}
	
	private IEnumerator fakeSteps() {
		
		while (travelingDrawing && !BLEToyAPI.instance.ToyIsConnected()) {
			float timePerStep = 0.15f;
			if (currentActivity == Activity.BlockCoding) {
				timePerStep = 1.0f;
			}
			
			setNextStep();
			
			
			yield return new WaitForSeconds(timePerStep);
			
			if (travelingDrawing) {
				// Any value at or above the substep count makes the next setNextStep move to the
				// next step. This relies on no step having more than 50 substeps.
				currentSubstepIndex = 50;//lets just cram to the end of this step
				setNextStep();
			}
			
		}
		
	}
	
	private void setNextStep() {
		
		if (!travelingDrawing) {
			return;
		}
		
		// Advances to the next step only once every substep of the current one has been sent.
		if (currentSubstepIndex >= stepList[currentStepIndex].Count) {//next index
			currentStepIndex++;
			currentSubstepIndex = 0;
		}
		
		if (currentStepIndex >= stepList.Count) {//finished
			//stop driving the doll
			playProgress = 1.0f;
			stopDrivingDoll();
			return;
		}
		if (statusUpdate != null && currentSubstepIndex == 0) {
			// Progress marks the step just reached, not the one just finished. With 5 steps, index
			// 2 gives 2/4 = 0.5; the Max keeps a single step from dividing by zero.
			playProgress = (float)(currentStepIndex)/(float)Mathf.Max(1, stepList.Count-1);//trying to represented that we are now exacctly Scene[currentStepIndex], not that we are completing the one at time currentStepIndex
			statusUpdate(currentStepIndex, stepList.Count);
		}
		if (!BLEToyAPI.instance.ToyIsConnected()) {//not connected, can't really move
			return;
		}
		
		
		
		if (lineProgress != null) {//don't do this unless anyone cares
			figureOutLineProgress();
		}
		
		// A copy is taken because onWheelMoved counts these fields down to zero.
		currentStep = new wheelSteps(stepList[currentStepIndex][currentSubstepIndex].r,stepList[currentStepIndex][currentSubstepIndex].l,stepList[currentStepIndex][currentSubstepIndex].arm);
		armsOnly = false;
		
		if (currentStep.r == 0 && currentStep.l == 0) {//arm only change
			lastArmPositionIndex = currentStepIndex;
			currentGotoArmPosition = currentStep.arm;
			BLEToyCamDirection bestDirection = BLEToyCamDirection.Closest;
			BLEToyCamPosition newGoal = intToArmPosition(currentStep.arm);
			BLEToyAPI.instance.CamGotoPosition(newGoal, bestDirection);
			// Incremented before any recursive call, so the next call moves past this arm change.
			currentSubstepIndex++;
			
			if (intToArmPosition(currentGotoArmPosition) == BLEToyAPI.instance.toyInput.camPosition) {
				armPositionAchieved = true;
			} else {
				armPositionAchieved = false;
			}
			
			if (currentActivity == Activity.BlockCoding) {
				if (currentSubstepIndex >= stepList[currentStepIndex].Count) {//there is no steering for this one
					armsOnly = true;
					//hit the brakes
					BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Coast, 0, BLEToyMotorDirection.Forward);
					BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Coast, 0, BLEToyMotorDirection.Forward);
					waitForWheels = Mathf.Infinity;
				}
				
				// Another substep in this step drives the wheels while the arm turns. Otherwise
				// the next step starts only once the arm is at its goal, either here after 1
				// second or from onCamPositionChanged.
				if (stepList[currentStepIndex].Count > 1) {//there is another step to handle this arm change together
					setNextStep();//run again immediately
				} else { //else if we have to wait
					if (intToArmPosition(currentGotoArmPosition) == BLEToyAPI.instance.toyInput.camPosition) {
						StartCoroutine("setNextStepDelayed",1);
					}
				}
			} else {
				setNextStep();
			}
			
				
		} else {
		
			//instead of scaling based on distance, lets scale so one motor will be 0.9x the speed of the other
			
			BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, Mathf.Min(1, Mathf.Abs((float)currentStep.r/(float)currentStep.l))*initialSpeedMult, currentStep.r > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
			BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, Mathf.Min(1, Mathf.Abs((float)currentStep.l/(float)currentStep.r))*initialSpeedMult, currentStep.l > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
			
			waitForWheels = Mathf.Max(Mathf.Abs(currentStep.r*secondsPerWheelStep),Mathf.Abs(currentStep.l*secondsPerWheelStep) );
			rightSpeedTracker = Mathf.Min(1, Mathf.Abs((float)currentStep.r/(float)currentStep.l));
			leftSpeedTracker = Mathf.Min(1, Mathf.Abs((float)currentStep.l/(float)currentStep.r));
			currentSubstepIndex++;
		}
		
	}
	
	private IEnumerator setNextStepDelayed(float delay) {
		yield return new WaitForSeconds(delay);
		if (travelingDrawing) {
			setNextStep();
		}
	}
	
	private void onCamPositionChanged(BLEToyCamPosition camPosition) {
		if (intToArmPosition(currentGotoArmPosition) == camPosition) {
			armPositionAchieved = true;
			if (currentActivity == Activity.FreeDraw) {
				//want to turn arms down so the sheet doesn't get knocked over
				StartCoroutine(armsDownAfterDelay(2.0f));
			}
			// Advances only when the current step was an arm change. A move in progress is
			// advanced by onWheelMoved instead.
			if (armsOnly || (currentStep.l == 0 && currentStep.r == 0)) {//make sure we weren't turning to 0,0 as a step change
				setNextStep();
			}
		}
	}
	
	/// <summary>
	/// Moves the arm to oppositeCamPosition, but only if the goal was reached and the drive is
	/// still running when the delay ends.
	/// </summary>
	private IEnumerator armsDownAfterDelay(float delay) {
		yield return new WaitForSeconds(delay);
		if (armPositionAchieved && travelingDrawing) {
			BLEToyAPI.instance.CamGotoPosition(oppositeCamPosition(intToArmPosition(currentGotoArmPosition)), BLEToyCamDirection.Closest);
		}
		
	}
	
	/// <summary>
	/// For each arm position, picks a fixed other position. If that one equals the next arm goal
	/// found in stepList, a second choice is used instead.
	/// </summary>
	private BLEToyCamPosition oppositeCamPosition(BLEToyCamPosition pos) {
		BLEToyCamPosition next = findNextPosition();
		BLEToyCamPosition newGoal = BLEToyCamPosition.ArmsDown;
		switch(pos) {
			case BLEToyCamPosition.ArmsDown:
				if (next != BLEToyCamPosition.LeftArmUp) {
					newGoal = BLEToyCamPosition.LeftArmUp;
				} else {
					newGoal = BLEToyCamPosition.LeftArmOut;
				}
				break;
			case BLEToyCamPosition.ArmsUp:
				if (next != BLEToyCamPosition.LeftArmOut) {
					newGoal = BLEToyCamPosition.LeftArmOut;
				} else {
					newGoal = BLEToyCamPosition.ArmsOut;
				}
				break;
			case BLEToyCamPosition.ArmsOut:
				if (next != BLEToyCamPosition.LeftArmDown) {
					newGoal = BLEToyCamPosition.LeftArmDown;
				} else {
					newGoal = BLEToyCamPosition.LeftArmUp;
				}
				break;
			case BLEToyCamPosition.ArmsForward:
				if (next != BLEToyCamPosition.LeftArmUp) {
					newGoal = BLEToyCamPosition.LeftArmUp;
				} else {
					newGoal = BLEToyCamPosition.LeftArmOut;
				}
				break;
			case BLEToyCamPosition.LeftArmDown:
				if (next != BLEToyCamPosition.ArmsOut) {
					newGoal = BLEToyCamPosition.ArmsOut;
				} else {
					newGoal = BLEToyCamPosition.LeftArmOut;
				}
				break;
			case BLEToyCamPosition.LeftArmOut:
				if (next != BLEToyCamPosition.ArmsUp) {
					newGoal = BLEToyCamPosition.ArmsUp;
				} else {
					newGoal = BLEToyCamPosition.ArmsForward;
				}
				break;
			case BLEToyCamPosition.LeftArmUp:
				if (next != BLEToyCamPosition.ArmsForward) {
					newGoal = BLEToyCamPosition.ArmsForward;
				} else {
					newGoal = BLEToyCamPosition.ArmsDown;
				}
				break;
		}
		return newGoal;
	}
	
	/// <summary>
	/// Looks for the first arm-only step after the last one applied. If there is none, it returns
	/// ArmsDown.
	/// </summary>
	private BLEToyCamPosition findNextPosition() {
		for(int i=(lastArmPositionIndex+1); i<stepList.Count; i++) {
			if (stepList[i][0].r == 0 && stepList[i][0].l == 0) {//arm only change
				return intToArmPosition(stepList[i][0].arm);
			}
		}
		return BLEToyCamPosition.ArmsDown;//default
	}
	
	
	/// <summary>
	/// Counts reported wheel ticks down against the current step. Reverse ticks arrive as positive
	/// counts against a negative target, so they are added. Once a wheel's count is 0, its further
	/// ticks are ignored even though the motor may still run.
	/// </summary>
	private void onWheelMoved(BLEToyMotor motor, BLEToyMotorDirection direction, int steps) {
		switch(motor) {
		case BLEToyMotor.RightWheel:
			if (currentStep.r == 0) {//my instructions are for you to stop, can't trust commands 
			
			} else {
				if (direction == BLEToyMotorDirection.Forward) {
					currentStep.r -= steps;
					if (currentStep.r <= 0) {
						currentStep.r = 0;
						if (currentStep.l != 0) {
							BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, rightSpeedTracker*nerfMultiplier, BLEToyMotorDirection.Forward);
							BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, leftSpeedTracker*boostMultiplier, currentStep.l > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
						}//otherwise we are complete
					}
				} else {
					currentStep.r += steps;
					if (currentStep.r >= 0) {
						currentStep.r = 0;
						if (currentStep.l != 0) {
							BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, rightSpeedTracker*nerfMultiplier, BLEToyMotorDirection.Reverse);
							BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, leftSpeedTracker*boostMultiplier, currentStep.l > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
						}
					}
				}
			}
			break;
		case BLEToyMotor.LeftWheel:
			if (currentStep.l == 0) {//my instructions are for you to stop, can't trust commands 
				break;
			}

			if (direction == BLEToyMotorDirection.Forward) {
				currentStep.l -= steps;
				if (currentStep.l <= 0) {
					currentStep.l = 0;
					if (currentStep.r != 0) {
						BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, leftSpeedTracker*nerfMultiplier, BLEToyMotorDirection.Forward);
						BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, rightSpeedTracker*boostMultiplier, currentStep.r > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
					}//otherwise we are done
				}
			} else {
				currentStep.l += steps;
				if (currentStep.l >= 0) {
					currentStep.l = 0;
					if (currentStep.r != 0) {
						BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, leftSpeedTracker*nerfMultiplier, BLEToyMotorDirection.Reverse);
						BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, rightSpeedTracker*boostMultiplier, currentStep.r > 0 ? BLEToyMotorDirection.Forward : BLEToyMotorDirection.Reverse);
					}
				}
			}
			break;
		}
		
		
		
		switch(currentActivity) {
			
		case Activity.FreeDraw:
			if (currentStep.l == 0 && currentStep.r == 0) {//done
				setNextStep();
			}
			break;
		case Activity.ConnectTheDots:
			if (currentStep.l == 0 && currentStep.r == 0) {//done
				setNextStep();
			}
			break;
		case Activity.BlockCoding:
			if (currentStep.l == 0 && currentStep.r == 0) {//done
				//hit the brakes
				BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Coast, 0, BLEToyMotorDirection.Forward);
				BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Coast, 0, BLEToyMotorDirection.Forward);
				
				//wait for cam to move up before we go next
				if (intToArmPosition(currentGotoArmPosition) == BLEToyAPI.instance.toyInput.camPosition) {
					setNextStep();
				}
			}
			break;
		}
	}
	
	private void gameUnpaused() {
		if (travelingDrawing) {
			stopDrivingDoll();//don't resume, if we wanted to do that I'd have to remember the steps and cam position we were on
		}
	}
	
	/// <summary>
	/// Counts non-rotational, non-arm steps up to and including the current one. With 3 such steps
	/// the denominator is 4, so reaching the second one reports 2/4 = 0.5.
	/// </summary>
	private void figureOutLineProgress() {//looks at current all moves
		int nonRotationalStepsSoFar = 0;
		for(int i=0; i<=currentStepIndex; i++) {
			if (stepList[i][0].r != stepList[i][0].l && Mathf.Abs(stepList[i][0].r) == Mathf.Abs(stepList[i][0].l)) {//opposite motor steps, rotational
				continue;
			}
			if (stepList[i][0].r == 0 && stepList[i][0].l == 0) {//ignore arm changes
				continue;
			}
			
			nonRotationalStepsSoFar++;
		}
		lineProgress((float)nonRotationalStepsSoFar/(float)(nonRotationalStepCount));
	}

	/// <summary>
	/// The sign of the 2D cross product of (next - right) and (left - right) tells which side of
	/// the wheel axis the next point lies on.
	/// </summary>
	private int testDirection(Vector3 nextWheelPoint, Vector3 rightWheel, Vector3 leftWheel) {
		//kind of a hack, test which direction the cross-product is pointing to figure out what side of the line we are on, which tells us what degree to turn, if we're off course
		float result = (nextWheelPoint.x - rightWheel.x)*(leftWheel.y - rightWheel.y) - (nextWheelPoint.y - rightWheel.y)*(leftWheel.x - rightWheel.x);
		if (result < 0) {//bubble is behind destination
			return 1;
		} else {//bubble is ahead of destination
			return -1;
		}
	}
	
	/// <summary>
	/// For (0,1) and (2,5): m = 2 and b = 1.
	/// </summary>
	private lineEquation lineEquationFromPoints(Vector2 p1, Vector2 p2) {
		//y = mx + b
		lineEquation result = new lineEquation();
		result.m = (p1.y - p2.y)/(p1.x - p2.x);//this is technically dangerous, non-verticle line assumption
		result.b = p1.y - result.m*p1.x;
		return result;
	}
	
	/// <summary>
	/// Returns Vector2.zero for parallel lines, which can't be told from a real crossing at the
	/// origin. For y=2x+1 and y=-x+4, x = 1 and y = 3.
	/// </summary>
	private Vector2 linesMeetAt(lineEquation l1, lineEquation l2) {
		if (l1.m == l2.m) {//parallel
			return Vector2.zero;
		}
		//find the interesection given the slopes and b values
		Vector2 c = new Vector2();
		c.x = (l2.b - l1.b)/(l1.m - l2.m);
		
		c.y = l1.m*c.x+l1.b;//you could've used either line
		return c;
	}
	
	/// <summary>
	/// Maps 1 to 7 onto arm positions and must stay the inverse of armToIntPosition. Unknown
	/// numbers give ArmsUp, while unknown positions there give 1 (ArmsDown).
	/// </summary>
	private BLEToyCamPosition intToArmPosition(int i) {
		BLEToyCamPosition position;
		switch(i) {
		case 1:
			position = BLEToyCamPosition.ArmsDown;
			break;
		case 2:
			position = BLEToyCamPosition.ArmsOut;
			break;
		case 3:
			position = BLEToyCamPosition.ArmsForward;
			break;
		case 4:
			position = BLEToyCamPosition.LeftArmOut;
			break;
		case 5:
			position = BLEToyCamPosition.LeftArmUp;
			break;
		case 6:
			position = BLEToyCamPosition.ArmsUp;
			break;
		case 7:
			position = BLEToyCamPosition.LeftArmDown;
			break;
		default:
			position = BLEToyCamPosition.ArmsUp;
			break;
		}
		return position;
	}
	
	private int armToIntPosition(BLEToyCamPosition i) {
		int position;
		switch(i) {
		case BLEToyCamPosition.ArmsDown:
			position = 1;
			break;
		case BLEToyCamPosition.ArmsOut:
			position = 2;
			break;
		case BLEToyCamPosition.ArmsForward:
			position = 3;
			break;
		case BLEToyCamPosition.LeftArmOut:
			position = 4;
			break;
		case BLEToyCamPosition.LeftArmUp:
			position = 5;
			break;
		case BLEToyCamPosition.ArmsUp:
			position = 6;
			break;
		case BLEToyCamPosition.LeftArmDown:
			position = 7;
			break;
		default:
			position = 1;
			break;
		}
		return position;
	}

	private void toggleGrounded(BLEToyInputCode code)
	{
		if (code == BLEToyInputCode.LIFT_BUTTON_ID)
		{
			dollGrounded = true;
			ungroundedTimeout = float.PositiveInfinity;
			if (stableSurfaceDialogue.showing)
			{
				stableSurfaceDialogue.animateOut();
			}
		}
	}

	private void toggleUngrounded(BLEToyInputCode code)
	{
		if (code == BLEToyInputCode.LIFT_BUTTON_ID)
		{
			dollGrounded = false;
			ungroundedTimeout = ungroundedMaxTime;
		}
	}
	
	/// <summary>
	/// Both this and toyDisconnect are on OnToyDisconnected and run in the order they were added.
	/// toyDisconnect then stops the drive, so this fake loop ends after its first wait.
	/// </summary>
	private void dollDisconnected() {
		if (travelingDrawing && !BLEToyAPI.instance.ToyIsConnected()) {
			StopAllCoroutines();
			StartCoroutine(fakeSteps());
		}
	}

	private void toyDisconnect()
	{
		// Clears the lift countdown and hides the surface dialog, so it can't show while no toy is
		// connected.
		toggleGrounded(BLEToyInputCode.LIFT_BUTTON_ID);
		if (travelingDrawing)
		{
			stopDrivingDoll();
		}
	}

	private void toyConnected()
	{
		if (travelingDrawing)
		{
			// Stops the fake-step loop before real stepping resumes, so only one loop advances the
			// index.
			StopAllCoroutines();
			StartCoroutine(setNextStepDelayed(0.5f));
		}
	}
}

/*
 * Runs the free-draw screen: the player draws a path with ink, accepts it, fills the slots placed
 * along it with arm or rotation commands, and plays the result back. Pressing the finish button
 * places slots on drawPath.points and records their positions in tweenSteps. Once every slot is
 * assigned, insertCommandsToStepList merges each slot's wheel steps into the drawn step list and
 * hands the result to playDrawnLine. During playback, status updates move a spline progress
 * marker, light the line sparkles and make slots glow. Confirming the reset dialog destroys the
 * slots and re-enables drawing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dreamteck.Splines;

public class FreeDrawGameState : MonoBehaviour
{
  /// <summary>
  /// Set to Playing when playback starts and to Drawing on reset; onStartDraw acts only when this
  /// is Finished.
  /// </summary>
  private GameState gameState;

  /// <summary>
  /// Every item is routed to OnButtonClick, and items are told apart by GameObject name, so
  /// renaming "FinishDrawingButton" or "PlayDrawingButton" breaks both the button lookup and the
  /// click handling.
  /// </summary>
  public tk2dUIItem[] buttons;
  public DrawPath drawPath;

  public PlayDrawnLine playDrawnLine;

  public GameObject hexSlotPrefab;
  public GameObject circleSlotPrefab;

  public TrayScroll trayScroll;

  public SplineFollower progressTracker;
  /// <summary>
  /// Holds the percent the tracker tween last wrote, so each new tween starts from where the
  /// previous one left off.
  /// </summary>
  private double progressTrackerValue;
  private Tween progressTrackerTween;

  /// <summary>
  /// Copied from drawPath on finish; its outer index is matched against the point indices recorded
  /// in tweenSteps.
  /// </summary>
  private List<List<wheelSteps>> stepList;
  [HideInInspector]
  public List<ConnectionSlot> slots;
  /// <summary>
  /// For the k-th slot, holds its point index plus k, which is its position in the merged list
  /// where each earlier slot's command takes one extra entry. Example: slots at points 0 and 9 give
  /// entries 0 and 10.
  /// </summary>
  private List<int> tweenSteps;

  /// <summary>
  /// Taken from drawPath on finish; during playback only the sparkles up to the current step index
  /// are shown.
  /// </summary>
  private List<Transform> lineSparkles;

  private BasePlayButton playDrawnLineButton;
  private BasePlayButton finishedDrawingButton;

  public tk2dSpriteFromTexture floorDesignTexture;
  /// <summary>
  /// Indexed by SaveManager.CurrentFloorDesign, which LoadFloorDesign advances and wraps on each
  /// load.
  /// </summary>
  private string[] floorDesigns = new string[] { "floor-castle", "floor-crown", "floor-heart", "floor-rose", "floor-shoe" };

  private InkManager inkManager;

  public static FreeDrawGameState instance;


  public tk2dUIItem autoArmsButton;
  public tk2dUIItem resetButton;
  private Vector3 resetButtonInitPosition;
  public ConfirmDialogBox confirmClearDialog;

  public Transform lowerRightAnchor;

  /// <summary>
  /// Index of the next slot to glow during playback; it goes back to 0 when playback stops.
  /// </summary>
  private int nextTweenStepToGlow;

  void Awake()
  {
    instance = this;
  }

  void OnEnable()
  {
    // These subscriptions are mirrored in OnDisable, so a disabled component gets no clicks or
    // confirmations.
    autoArmsButton.OnClick += autoAssign;
    resetButton.OnClick += confirmClearDialog.animateIn;
    confirmClearDialog.confirmAction += confirmResetDrawing;
  }

  void OnDisable()
  {
    autoArmsButton.OnClick -= autoAssign;
    resetButton.OnClick -= confirmClearDialog.animateIn;
    confirmClearDialog.confirmAction -= confirmResetDrawing;
  }

  void Start()
	{
    LoadFloorDesign();

    // Captured before any tween moves the button; later tweens return the reset button here or 275
    // units to the left of it.
    resetButtonInitPosition = resetButton.transform.localPosition;
    
    for (int i = 0; i < buttons.Length;  i++) {
      buttons[i].OnClickUIItem += OnButtonClick;
    }
    // Caches the play components by name; if a name is absent, the field stays null.
    for (int i = 0; i < buttons.Length; i++) {
      if (buttons[i].name == "FinishDrawingButton") {
        finishedDrawingButton = buttons[i].GetComponent<BasePlayButton>();
      }
      if (buttons[i].name == "PlayDrawingButton") {
        playDrawnLineButton = buttons[i].GetComponent<BasePlayButton>();
      }
    }

    inkManager = FindObjectOfType<InkManager>();

    drawPath.onStartDraw += onStartDraw;

    // The first visit shows the video tutorial; once the "drawing" section is complete, a rotating
    // hint plays instead.
    if(SaveManager.CheckSectionComplete("drawing")){
      PlayHint();
    }else{
      TutorialData tutData = new TutorialData("tut-drawing-1");
      tutData.useVideo = true;
      tutData.videoName = "tutorial-3.2";
      TutorialManager.instance.ShowTutorial(tutData);
    }
	}

  // When the arms scene loads, it sets the Level to what's in the save:
  void LoadFloorDesign()
  {
    // The save index must lie within floorDesigns, or the array access throws.
    floorDesignTexture.texture = Resources.Load<Texture>("Draw/"+floorDesigns[SaveManager.CurrentFloorDesign]);
    floorDesignTexture.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
    floorDesignTexture.spriteCollectionSize.pixelsPerMeter = 1f;

    floorDesignTexture.ForceBuild();

    // Get the next background ready for next time
    SaveManager.CurrentFloorDesign = (SaveManager.CurrentFloorDesign+1 >= floorDesigns.Length) ? 0 : SaveManager.CurrentFloorDesign+1;

  }

  void PlayHint(){

    string tutorialName = "cogsworth-hint-" + SaveManager.CurrentCogsworthHint;
    TutorialData tutData = new TutorialData(tutorialName);
    tutData.showFade = false;
    tutData.useGeneralClicker = false;
    tutData.disableItems = false;
    tutData.autoDismiss   = true;

    // Character set up
    tutData.showCharacter   = true;
    tutData.anchor          = TutorialData.TutorialAnchor.LowerLeft;
    tutData.character       = TutorialData.TutorialCharacter.Cogsworth;
    tutData.offsetCharacterX = 200f;
    tutData.characterScale  = 0.75f;

    // Belle talking
    tutData.belleResponse = true;
    tutData.belleResponsePhrase = new BLEToyAudioPhrase[]{BLEToyAudioPhrase.eP792,
      BLEToyAudioPhrase.eP717,
      BLEToyAudioPhrase.eP720,
      BLEToyAudioPhrase.eP713};

    TutorialManager.instance.ShowTutorial(tutData);

    // Cycles through ten hint names; after hint 9 it wraps to 0.
    SaveManager.CurrentCogsworthHint++;
    if(SaveManager.CurrentCogsworthHint > 9)
      SaveManager.CurrentCogsworthHint = 0;
  }


	private void OnButtonClick (tk2dUIItem item) {
    switch (item.name) {
      case "FinishDrawingButton": {
          //function to generate slots
          stepList = drawPath.stepList;

          lineSparkles = drawPath.sparkles;

          slots = new List<ConnectionSlot>();
          tweenSteps = new List<int>();
          int newSlots = 0;

          // Once a slot is placed, the next 8 points are skipped, so slots sit at least 9 points
          // apart.
          int skipSlot = 0; //only want to add a slot every 8 points
          for (int i = 0; i < drawPath.points.Count; i++) {
            if (skipSlot > 0) {
              skipSlot--;
              continue;
            }

            //adds a slot if new slot is not too contrained (not on top of each other)
            float shortestDist = float.PositiveInfinity;
            for (int j = 0; j < slots.Count; j++) {
              shortestDist = Mathf.Min(Vector2.Distance(new Vector2(slots[j].transform.position.x,slots[j].transform.position.y), new Vector2(drawPath.points[i].x,drawPath.points[i].y)), shortestDist);
            }
            bool addSlot = true;

            // Extra check to make sure slots are not placed underneath UI
            if(drawPath.points[i].x > lowerRightAnchor.position.x - 387f){
              if(drawPath.points[i].y < lowerRightAnchor.position.y + 565f){
                addSlot = false;
              }
            }

            // A point becomes a slot only if it lies more than 200 units from every existing slot.
            // A rejected point does not start the skip count.
            if (shortestDist > 200 && addSlot) {
              // The entry is recorded before newSlots is incremented, so it counts only the slots
              // before this one.
              tweenSteps.Add(i+newSlots);
              newSlots++;
              GameObject g;
              // Every third slot (counts 2, 5, 8…) is a circle slot; the rest are hex slots.
              if (slots.Count % 3 == 2) {
                g = Instantiate(circleSlotPrefab);
              } else {
                g = Instantiate(hexSlotPrefab);
              }
              // The z offset of -5 places the slot in front of the drawn line.
              g.transform.position = drawPath.points[i] + new Vector3(0, 0, -5);
              g.transform.eulerAngles = Vector3.zero;
              g.transform.localScale = Vector3.one;
              slots.Add(g.GetComponent<ConnectionSlot>());
              skipSlot = 8;
            }
          }

          // Locks the drawing, hides the finish button, switches the tray to command icons,
          // listens for slot assignment and slides the auto-assign button into view.
          drawPath.enableDraw = false;
          item.GetComponent<BasePlayButton>().animateOut();
          trayScroll.state = TrayScroll.State.TopIcons;
          for (int i = 0; i < slots.Count; i++) {
            slots[i].assignedCallback += OnSlotAssigned;
          }
          autoArmsButton.transform.DOLocalMove(new Vector3(0, 0, autoArmsButton.transform.position.z), 0.5f);
          
          // Analytics
          string inkString = AnalyticsManager.GetBucketString(inkManager.ink,
            new float[]{0.2f, 0.4f, 0.6f, 0.8f, 1f},
            new string[]{"0% - 19%","20% - 39%","40% - 59%","60% - 79%","80% - 99%","100%"});

          string gameLabel = "Free Draw - Accepted Drawing";
          Dictionary<string, string> parameters = new Dictionary<string, string>();
          parameters.Add("Ink Remaining", inkString);
          AnalyticsManager.TagEvent(gameLabel, parameters);

          // The tray tutorial waits half a second before showing.
          StartCoroutine(DelayedTutorial());
        break;
      }
      case "PlayDrawingButton": {
          // OnStopPlayingDoll removes these handlers, so each playback run adds them again.
          playDrawnLine.OnStop += OnStopPlayingDoll;
          playDrawnLine.statusUpdate += OnPlayProgress;
          gameState = GameState.Playing;
          trayScroll.state = TrayScroll.State.Rose;
          playDrawnLine.Play();

          AnalyticsManager.TagEvent("Free Draw - Pressed Play");
          
          // This is dependent on the way the stiches are drawn:
          if(playDrawnLine.travelingDrawing == true){
            // Animate the reset button box in...
            resetButton.transform.DOLocalMove(resetButtonInitPosition,0.25f);
          }

          break;
      }
    }
	}

  private IEnumerator DelayedTutorial() {
    yield return new WaitForSeconds(0.5f);


    // Needs an active object named "CommandTray", whose position centres the highlight.
    GameObject objTray = GameObject.Find("CommandTray");
    TutorialData tutData = new TutorialData("tut-drawing-gems-1");
    tutData.showFade = false;
    tutData.showCharacter = false;
    tutData.useGeneralClicker = true;
    tutData.showHighlight = true;
    tutData.autoDismiss = true;
    tutData.highlightPos = objTray.transform.position;
    tutData.highlightSize = new Vector2(600f, 1536f);
    TutorialManager.instance.ShowTutorial(tutData);
  }

  private void OnPlayProgress(int stepIndex, int stepListLength) {
    // Converts the step index to a 0–1 fraction of the last index; Max(1, …) avoids dividing by
    // zero for lists of one or no steps. Example: step 5 of 11 gives 0.5.
    double percentage = (double)stepIndex / (double)Mathf.Max(1, stepListLength - 1);
    // Kills the previous tween so only one tween drives the tracker at a time.
    progressTrackerTween.Kill();
    progressTrackerTween = DOTween.To(() => progressTrackerValue, x => 
      {
        // SetPercent repositions the follower; the old z is restored so its depth does not change.
        float tempz = progressTracker.transform.position.z;
        progressTrackerValue = x;
        progressTracker.SetPercent(x);
        progressTracker.transform.position = new Vector3(progressTracker.transform.position.x, progressTracker.transform.position.y, tempz);
      }, percentage, 0.25f);

    for (int i = 0; i < lineSparkles.Count; i++) {
      //play status update
      if (i <= stepIndex) {
        lineSparkles[i].gameObject.SetActive(true);
      } else {
        lineSparkles[i].gameObject.SetActive(false);
      }
    }
    // At most one slot starts glowing per update; if an update passes several slot entries, the
    // rest catch up on later updates.
    if (nextTweenStepToGlow < tweenSteps.Count && tweenSteps[nextTweenStepToGlow] <= stepIndex) {
      slots[nextTweenStepToGlow].makeGlow(1, 4);
      nextTweenStepToGlow++;
    }
  }

  private void OnStopPlayingDoll() {
    playDrawnLine.OnStop -= OnStopPlayingDoll;
    playDrawnLine.statusUpdate -= OnPlayProgress;

    // When playback ends, every sparkle is shown again.
    for (int i = 0; i < lineSparkles.Count; i++) {
      //play status update
      lineSparkles[i].gameObject.SetActive(true);
    }
    nextTweenStepToGlow = 0;

    playDrawnLineButton.OnStopPlaying();

    progressTrackerTween.Kill();
    progressTrackerValue = 0;

    // Parks the tracker at x 2000, keeping its depth.
    progressTracker.transform.position = new Vector3(2000, 0, progressTracker.transform.position.z);

    // Bring the reset button on at the end too
    resetButton.transform.DOLocalMove(new Vector3(resetButtonInitPosition.x- 275f,resetButtonInitPosition.y,resetButtonInitPosition.z),0.25f);
  }


  void confirmResetDrawing(){
    resetButton.transform.DOLocalMove(resetButtonInitPosition,0.25f);

    gameState = GameState.Drawing;
    inkManager.Reset();
    trayScroll.state = TrayScroll.State.Pen;
    playDrawnLineButton.animateOut();

    // The slot objects are destroyed, but the list keeps its entries until the next finish
    // rebuilds it.
    for(int i = 0; i < slots.Count; i++){
      Destroy(slots[i].gameObject);
    }

    drawPath.enableDraw = true;
    drawPath.clearLine();
  }



  void OnSlotAssigned(){
    bool allAssigned = true;
    for (int i = 0; i < slots.Count; i++) {
      if (slots[i].assigned == false) {
        allAssigned = false;
      }
    }

    if (allAssigned) {
      autoArmsButton.transform.DOLocalMove(new Vector3(450, 0, autoArmsButton.transform.localPosition.z), 0.5f);
      playDrawnLineButton.animateIn();
      // Runs only after every slot is assigned, because it reads each slot's type.
      insertCommandsToStepList();

      AnalyticsManager.TagEvent("Free Draw - Filled In Commands");

      TriggerAllAssignedTutorial();
    }
  }

  /// <summary>
  /// Gives each unassigned slot one random hex command and one random round command through
  /// assignCommand. Random.Range excludes its upper bound, so both indices stay inside their
  /// arrays.
  /// </summary>
  void autoAssign() {
    CommandType[] hexTypes = new CommandType[]{
      CommandType.ArmsDown,
      CommandType.ArmsForward,
      CommandType.ArmsOut,
      CommandType.ArmsUp,
      CommandType.LeftArmDown,
      CommandType.LeftArmOut,
      CommandType.LeftArmUp
    };
    CommandType[] circleTypes = new CommandType[]{
      CommandType.CounterFull,
      CommandType.CounterHalf,
      CommandType.ClockwiseFull,
      CommandType.ClockwiseHalf
    };
    for (int i = 0; i < slots.Count; i++) {
      if (slots[i].assigned == false) {
        slots[i].assignCommand(CommandShape.hex, hexTypes[Random.Range(0,hexTypes.Length)]);
        slots[i].assignCommand(CommandShape.round, circleTypes[Random.Range(0,circleTypes.Length)]);
      }
    }
  }

  public void TriggerAllAssignedTutorial()
  {
    // Needs an active object named "PlayDrawingButton" with a MeshRenderer for the sparkle.
    GameObject objPlay = GameObject.Find("PlayDrawingButton");

    TutorialData tutData = new TutorialData("tut-drawing-gems-2");
    tutData.showTargets = new GameObject[]{objPlay};
    tutData.showSparkle = true;
    tutData.sparkleMesh = objPlay.GetComponent<MeshRenderer>();
    tutData.autoDismiss = true;
    tutData.useGeneralClicker = true;
    tutData.offsetCharacterX = 200f;
    tutData.anchor = TutorialData.TutorialAnchor.LowerLeft;
    tutData.character = TutorialData.TutorialCharacter.Cogsworth;
    TutorialManager.instance.ShowTutorial(tutData);
  }

  /// <summary>
  /// Before the drawn step at original index i, inserts the current slot's command when tweenSteps
  /// equals i plus the number already inserted. Each half-turn command flips the reverse flag, and
  /// drawn steps are added with l and r negated while the flag is set. Example: drawn steps between
  /// a ClockwiseHalf and a CounterHalf are mirrored, while the half-turn commands themselves are
  /// added unchanged. Slots whose entry lies past the end of stepList are never inserted.
  /// </summary>
  private void insertCommandsToStepList() {
    List<List<wheelSteps>> newStepList = new List<List<wheelSteps>>();
    bool reverse = false;
    int curTween = 0;
    for (int i = 0; i < stepList.Count; i++) {
      //check if tween turned on
      if (curTween < tweenSteps.Count && tweenSteps[curTween] == i + curTween) {
        List<wheelSteps> t = typeToSteps(slots[curTween].type);
        if (slots[curTween].type == CommandType.ClockwiseHalf || slots[curTween].type == CommandType.CounterHalf) {
          reverse = !reverse;
        }
        newStepList.Add(t);
        curTween++;
      }
      
      if (reverse) {
        List<wheelSteps> rev = new List<wheelSteps>();
        for (int j = 0; j < stepList[i].Count; j++) {
          rev.Add(new wheelSteps(-stepList[i][j].l, -stepList[i][j].r, stepList[i][j].arm));
        }
        newStepList.Add(rev);
      } else {
        newStepList.Add(stepList[i]);
      }
    }

    playDrawnLine.stepList = newStepList;
  }


  /// <summary>
  /// An arm command gives one step with zero wheel values and arm code 1–7. A rotation gives a
  /// random arm code from 1 to 7, then 11 (full) or 6 (half) wheel steps: (1, -1) for counter and
  /// (-1, 1) for clockwise. Any other type gives an empty list.
  /// </summary>
  private List<wheelSteps> typeToSteps(CommandType type) {
    List<wheelSteps> steps = new List<wheelSteps>();
    //one arm step then zero arm steps
    switch (type) {
      case CommandType.ArmsDown: {
        steps.Add(new wheelSteps(0, 0, 1));
        break;
      }
      case CommandType.ArmsOut: {
        steps.Add(new wheelSteps(0, 0, 2));
        break;
      }
      case CommandType.ArmsForward: {
        steps.Add(new wheelSteps(0, 0, 3));
        break;
      }
      case CommandType.LeftArmOut: {
        steps.Add(new wheelSteps(0, 0, 4));
        break;
      }
      case CommandType.LeftArmUp: {
        steps.Add(new wheelSteps(0, 0, 5));
        break;
      }
      case CommandType.ArmsUp: {
        steps.Add(new wheelSteps(0, 0, 6));
        break;
      }
      case CommandType.LeftArmDown: {
        steps.Add(new wheelSteps(0, 0, 7));
        break;
      }
      case CommandType.CounterFull: {
        int numSteps = 11;
        steps.Add(new wheelSteps(0, 0, Random.Range(1, 8)));
        for (int i = 0; i < numSteps; i++) {
          steps.Add(new wheelSteps(1, -1, 0));
        }
        break;
      }
      case CommandType.ClockwiseFull: {
        int numSteps = 11;
        steps.Add(new wheelSteps(0, 0, Random.Range(1, 8)));
        for (int i = 0; i < numSteps; i++) {
          steps.Add(new wheelSteps(-1, 1, 0));
        }
        break;
      }
      case CommandType.CounterHalf: {
        int numSteps = 6;
        steps.Add(new wheelSteps(0, 0, Random.Range(1, 8)));
        for (int i = 0; i < numSteps; i++) {
          steps.Add(new wheelSteps(1, -1, 0));
        }
        break;
      }
      case CommandType.ClockwiseHalf: {
        int numSteps = 6;
        steps.Add(new wheelSteps(0, 0, Random.Range(1, 8)));
        for (int i = 0; i < numSteps; i++) {
          steps.Add(new wheelSteps(-1, 1, 0));
        }
        break;
      }
    }

    return steps;
  }
  
	/// <summary>
	/// Acts only in the Finished state, and destroys the slots only if the mouse button went down
	/// this frame.
	/// </summary>
	private void onStartDraw () {
    if (gameState == GameState.Finished) {
      gameState = GameState.Drawing;
      playDrawnLineButton.animateOut();
      if (Input.GetMouseButtonDown(0)) {
        for (int i = 0; i < slots.Count; i++) {
          Destroy(slots[i].gameObject);
        }
      }
      drawPath.enableDraw = true;
    }
	}


  private enum GameState {
    Drawing,
    FillSlots,
    ReadyToPlay,
    Playing,
    Finished
  }
}

/*
 * Runs a block-coding page made of an ordered row of command containers. The row fills from the
 * front, and selectIndex marks the first free slot, which holds a placeholder "phantom" command.
 * Start builds the phantom, loads saved book data into the containers and may play a voice-over.
 * After that, UpdateSelection refreshes frames, glow, phantom placement and the connector spline,
 * then raises onChange. Dragged blocks go through handleHover, which hit-tests the middle triggers
 * and shifts commands with swap. clearPage and reorganizeContainers compact the row and recount
 * selectIndex. Each frame, Update runs the idle timer, shows or hides the play button, and moves
 * the spline points to follow blocks that are being dragged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Awake stores the component in the static instance, so other scripts reach whichever book woke
/// last.
/// </summary>
public class CodingBook : MonoBehaviour {
    /// <summary>
    /// Raised by UpdateSelection and swap after the arrangement of commands changes.
    /// </summary>
    public delegate void OnChange();
    /// <summary>
    /// Raised first in clearPage, before any container is emptied.
    /// </summary>
    public delegate void OnClear();

    [HideInInspector]
    public bool isNew = true;
    [HideInInspector]
    public int color = 1;
    public GameObject connectorPrefab;
    public GameObject nextConnectorPrefab;
    public BlockContainer[] containerList;
    /// <summary>
    /// Count of filled containers, which is also the index of the first free one. Slots below it
    /// hold real commands. When it goes past 11, no free slot is left and the phantom is detached
    /// instead of placed.
    /// </summary>
    public int selectIndex = 0;
    private CommandTray commandTray;
    [HideInInspector]
    public BlockCommand phantomCommand;
    /// <summary>
    /// One trigger per slot, tested by raycastAgainstMiddleTriggers. Entries 3, 6 and 9 also have
    /// an alternativeTrigger, used when an already placed block is dragged forward.
    /// </summary>
    public MiddleTriggers[] middleTriggers;
    /// <summary>
    /// Curve through the placed commands. UpdateConnectorSpline rebuilds it, and
    /// UpdateSplinePositions moves its points each frame.
    /// </summary>
    public RageSpline ConnectorSpline;
    public Transform garbageCan;
    public BlockCodingSequenceLoader saveManager;
    public SongSelectionMenu songMenu;
    /// <summary>
    /// Template commands; commandFromType clones the one whose type matches.
    /// </summary>
    public BlockCommand[] commandList;
    public BasePlayButton playButton;

    [HideInInspector]
    public int time = 0;

    private bool _garbageCanShowing = false;
    public static CodingBook instance;

    /// <summary>
    /// Invoked whenever the layout changes; listeners decide what to do, such as saving.
    /// </summary>
    public OnChange onChange;

    /// <summary>
    /// Drops left before an encouragement voice-over may play. It starts at 3 and is re-rolled to
    /// 3, 4 or 5 by resetEncouragement.
    /// </summary>
    private float dropTillNextBoost = 3;

    //idle stuff
    private float idleTimeout = 15;

    //clear button stuff
    public tk2dUIItem clearButton;
    /// <summary>
    /// Opened by the clear button; its confirmAction runs clearPage.
    /// </summary>
    public ConfirmDialogBox confirmDialogBox;
    public OnClear onClear;

    //line drawing stuff
    public PlayDrawnLine playDrawnLine;

    /// <summary>
    /// Scale tween of the clear button. It is killed on every press and release, so at most one
    /// runs at a time.
    /// </summary>
    private Tween buttonTween;

    /// <summary>
    /// Moves the garbage can only when the value actually changes, so setting the same value twice
    /// starts no second tween.
    /// </summary>
    public bool garbageCanShowing
    {
        get
        {
            return _garbageCanShowing;
        }
        set {
            if (value != _garbageCanShowing) {
                if (value) {
                    showGarbageCan();
                }
                else {
                    hideGarbageCan();
                }

                
            }
            // Stored after the animation call, so the show or hide methods never see the new
            // value.
            _garbageCanShowing = value;
        } }

    private void Awake()
    {
        CodingBook.instance = this;
    }

    /// <summary>
    /// The clear button opens the confirm dialog and scales on press and release, and confirming
    /// clears the page. Drawing playback hides the slot glow while it plays and restores it when it
    /// stops. OnDisable removes the same handlers, so a disabled book receives no callbacks.
    /// </summary>
    private void OnEnable(){
        clearButton.OnClick += confirmDialogBox.animateIn;
        clearButton.OnDownUIItem += buttonDown;
        clearButton.OnUpUIItem += buttonUp;

        confirmDialogBox.confirmAction += clearPage;

        playDrawnLine.OnStop += ShowEmtpySlotGlow;
        playDrawnLine.OnPlay += HideEmtpySlotGlow;
    }

    private void OnDisable(){
        clearButton.OnClick -= confirmDialogBox.animateIn;
        clearButton.OnDownUIItem -= buttonDown;
        clearButton.OnUpUIItem -= buttonUp;

        confirmDialogBox.confirmAction -= clearPage;

        playDrawnLine.OnStop -= ShowEmtpySlotGlow;
        playDrawnLine.OnPlay -= HideEmtpySlotGlow;
    }

    // Use this for initialization
    void Start ()
    {
        // Starts from an empty row before the saved data is applied.
        selectIndex = 0;
        UpdateSelection(true, false);
        commandTray = GameObject.FindObjectOfType<CommandTray>();

        // Placeholder is built here and put into container 0 before parsing, so the first free
        // slot is occupied even when nothing is loaded.
        phantomCommand = new GameObject().AddComponent<BlockCommand>();
        phantomCommand.shape = CommandShape.none;
        containerList[0].SetCommand(phantomCommand);

        // Loads the book selected by SaveManager.LoadedCodingBook; parseBookData then fills the
        // containers and advances selectIndex.
        BookData bookData = saveManager.Load(SaveManager.LoadedCodingBook);
        parseBookData(bookData);

        // Runs after parsing, so isNew already reflects the saved book.
        PlayVO();
    }

    /// <summary>
    /// Checks the sections from the latest to the earliest and shows the tutorial for the stage
    /// after the highest completed one. For example, with "coding" and "coding2nd" complete but not
    /// "coding3rd", it shows "tut-coding3rd-1". Once "coding5th" is complete it shows nothing.
    /// </summary>
    public void PlayTutorial()
    {
        if (SaveManager.CheckSectionComplete("coding5th"))
        {
            return;
        }
        else if (SaveManager.CheckSectionComplete("coding4th"))
        {
            TutorialData td = new TutorialData("tut-coding5th-1");
            td.useVideo = true;
            td.videoName = "tutorial-1.13";
            TutorialManager.instance.ShowTutorial(td);
        }
        else if (SaveManager.CheckSectionComplete("coding3rd"))
        {
            TutorialData td = new TutorialData("tut-coding4th-1");
            td.useVideo = true;
            td.videoName = "tutorial-1.12";
            TutorialManager.instance.ShowTutorial(td);
        }
        else if (SaveManager.CheckSectionComplete("coding2nd"))
        {
            TutorialData td = new TutorialData("tut-coding3rd-1");
            td.useVideo = true;
            td.videoName = "tutorial-1.11";
            TutorialManager.instance.ShowTutorial(td);
        }
        else if (SaveManager.CheckSectionComplete("coding"))
        {
            // This stage points a hand at the tray's scroll button instead of playing a video.
            // Both objects are found by scene name, and the button must exist, since its
            // tk2dUIItem and its "target" child are read.
            GameObject target = GameObject.Find("CommandTray");
            GameObject button = GameObject.Find("ScrollDown");
            TutorialData td = new TutorialData("tut-coding2nd-1");
            td.showCharacter = false;
            td.showFade = true;
            td.showTargets = new GameObject[]{target};
            td.clickTarget = new tk2dUIItem[]{button.GetComponent<tk2dUIItem>()};
            td.showHand = true;
            td.handStart = button.transform.Find("target");
            td.handFlip = new Vector2(-1, -1);
            TutorialManager.instance.ShowTutorial(td);
        }
        else
        {
            TutorialData td = new TutorialData("tut-coding-1");
            td.useVideo = true;
            td.videoName = "tutorial-1.3";
            TutorialManager.instance.ShowTutorial(td);
        }
    }

    /// <summary>
    /// Plays only for a book marked new.
    /// </summary>
    public void PlayVO(){
        if(!isNew){
            return;
        }

        bool fade = false;

        // Fade is true unless all five sections are complete. For example, with only "coding" done
        // it is true, and the voice-over dims the screen, uses the general clicker and disables
        // items.
        if(!SaveManager.CheckSectionComplete("coding5th") ||
            !SaveManager.CheckSectionComplete("coding4th") ||
            !SaveManager.CheckSectionComplete("coding3rd") ||
            !SaveManager.CheckSectionComplete("coding2nd") || 
            !SaveManager.CheckSectionComplete("coding") ){
            fade = true;
        }

        // The id suffix comes from the hint counter kept by SaveManager.
        string id = "lumiere-hint-new-" + SaveManager.CurrentLumiereHint;

        TutorialData vo = new TutorialData(id);
        vo.showFade = fade;
        vo.useGeneralClicker = fade;
        vo.disableItems = fade;
        vo.autoDismiss = true;
        vo.showCharacter = true;
        vo.anchor = TutorialData.TutorialAnchor.LowerRight;
        vo.character = TutorialData.TutorialCharacter.Lumiere;
        vo.characterScale = 0.75f;
        vo.belleResponse = true;
        vo.belleResponsePhrase = new BLEToyAudioPhrase[]{BLEToyAudioPhrase.eP792, BLEToyAudioPhrase.eP717, BLEToyAudioPhrase.eP720, BLEToyAudioPhrase.eP713};

        TutorialManager.instance.ShowTutorial(vo);
    }

    /// <summary>
    /// Metadata is always applied. Commands are loaded only after the "coding" section is complete,
    /// so before that the book stays empty apart from the phantom.
    /// </summary>
    void parseBookData(BookData bd){
        //metadata
        isNew = bd.isNew;
        time = bd.time;
        songMenu.changeSelectionTo(bd.song);
        color = bd.color;

        if(!SaveManager.CheckSectionComplete("coding")){
            return;
        }

        //load commands
        for(int i = 0; i < bd.data.Count;i++){
            // Each data entry is a list of command type values. The first becomes the container's
            // command, and a second, when present, is combined into the same container.
            containerList[i].SetCommand(commandFromType((CommandType)bd.data[i][0]));

            if(bd.data[i].Count > 1){
                containerList[i].CombineBlock(commandFromType((CommandType)bd.data[i][1]));
            }

            // Snaps the loaded block to its container's x and y while keeping the block's own z.
            containerList[i].assignedCommand.transform.position = new UnityEngine.Vector3(containerList[i].transform.position.x, containerList[i].transform.position.y, containerList[i].assignedCommand.transform.position.z);

            // One SelectNext per entry, so selectIndex ends equal to bd.data.Count. For example,
            // three entries leave selectIndex at 3 with the phantom in container 3.
            SelectNext();
        }

        //make sure its displaying properly
        UpdateSelection(true, false);
    }

    /// <summary>
    /// Listeners hear onClear before anything changes. Every real command is then emptied and
    /// destroyed, while the phantom is kept for reuse. reorganizeContainers then recounts
    /// selectIndex to 0 and returns the phantom to container 0 before the book is saved.
    /// </summary>
    void clearPage(){
        if(onClear != null){
            onClear();
        }

        CuriousSound.instance.PlaySound("block-code-clear", CuriousSoundSFX.Coding);

        //check every container
        for(int i = 0; i < containerList.Length; i++){
            BlockCommand cb = containerList[i].assignedCommand;

            //check if container is not empty
            if(cb != null && cb != phantomCommand){
                containerList[i].emptyContainer();
                GameObject.Destroy(cb.gameObject);
            }
        }

        selectIndex = 0;

        reorganizeContainers();

        saveManager.Save(null);
    }

    /// <summary>
    /// Loops over every template without stopping, so when several share a type the clone of the
    /// last match is returned. Null is returned when none match.
    /// </summary>
    BlockCommand commandFromType(CommandType type){
        BlockCommand command = null;

        for(int i = 0; i < commandList.Length; i++){
            if(commandList[i].type == type){
                command = commandList[i].clone();
            }
        }

        return command;
    }

    BlockCommand commandFromType(CommandType type, CommandType secondaryType){
        BlockCommand command = null;

        for(int i = 0; i < commandList.Length; i++){
            if(commandList[i].type == type){
                command = commandList[i].clone();
            }
        }

        return command;
    }

    /// <summary>
    /// Frames are shown from selectIndex onward and hidden on filled slots. Glow and sparkles
    /// appear only on the slot at selectIndex. Each container is also handed a reference back to
    /// this book.
    /// </summary>
    public void UpdateSelection(bool updateNow = false, bool saveAfterUpdate = true)
    {
        //managing new ui per container
        for (int i = 0; i < containerList.Length; i++)
        {
            if (i >= selectIndex)
            {
                containerList[i].ShowFrame(true);
            }
            else
            {
                containerList[i].ShowFrame(false);
            }

            if (i == selectIndex)
            {
                containerList[i].ShowGlow(true, updateNow);

                containerList[i].ShowSparkles(true);
            }
            else
            {
                containerList[i].ShowSparkles(false);
                containerList[i].ShowGlow(false, updateNow);
            }

            containerList[i].codingBook = this;
        }

        //so that the phantom always appears on the last free container
        if(selectIndex <= 11){
            // Keeps the phantom on the first free slot. Past slot 11 it is detached, so no
            // container holds it.
            containerList[selectIndex].SetCommand(phantomCommand);
        }
        else{
            phantomCommand.container = null;
        }

        //update splines
        UpdateConnectorSpline();

        //saving
		if(onChange != null){
			// Fires on every refresh, including each step of parseBookData and SelectNext.
			onChange();
		}
    }

    /// <summary>
    /// Subscribed to drawing playback start; clears glow and sparkles on every container.
    /// </summary>
    public void HideEmtpySlotGlow()
    {
        Debug.Log("Hide Glow");

        for (int i = 0; i < containerList.Length; i++)
        {
            containerList[i].ShowGlow(false, false);
            containerList[i].ShowSparkles(false);
        }
    }

    /// <summary>
    /// Restores the effects only on the current free slot, and only if one exists.
    /// </summary>
    public void ShowEmtpySlotGlow()
    {
        Debug.Log("Show Glow");

        if(selectIndex <= 11){
            containerList[selectIndex].ShowGlow(true, false);
            containerList[selectIndex].ShowSparkles(true);
        }
    }

    /// <summary>
    /// Idle handling runs first, then play-button visibility, then the spline updates, so the curve
    /// follows this frame's block positions.
    /// </summary>
    void Update()
    {
        checkIdle();

        // The first placed block reveals the play button and shows a tutorial that sparkles on it;
        // an empty row hides the button again.
        if (selectIndex > 0 && !playButton.buttonVisible)
        {
            playButton.animateIn();

            GameObject button = GameObject.Find("PlayButton");
            TutorialData td = new TutorialData("tut-coding-2");
            td.useGeneralClicker = true;
            td.autoDismiss = true;
            td.showTargets = new GameObject[] {button};
            td.showSparkle = true;
            td.sparkleMesh = button.GetComponent<MeshRenderer>();
            td.anchor = TutorialData.TutorialAnchor.LowerLeft;
            td.character = TutorialData.TutorialCharacter.Lumiere;
            TutorialManager.instance.ShowTutorial(td);
        }
        else if (selectIndex < 1 && playButton.buttonVisible)
        {
            playButton.animateOut();
        }

        UpdateSplinePositions();
        UpdateSplineAlpha();
    }

    /// <summary>
    /// Alpha is the minimum, over filled slots, of 1 - d/300, where d is the x–y distance from a
    /// container to its command. For example, a block dragged 150 units away gives 0.5, and 300 or
    /// more gives 0. The phantom is ignored, and the result is clamped at 0.
    /// </summary>
    void UpdateSplineAlpha()
    {
        float a = 1.0f;

        for (int i = 0; i < containerList.Length && i < selectIndex; i++)
        {
            if (containerList[i].assignedCommand != null && containerList[i].assignedCommand != phantomCommand)
            {
                float d = Vector2.Distance(new Vector2(containerList[i].transform.position.x, containerList[i].transform.position.y), new Vector2(containerList[i].assignedCommand.transform.position.x, containerList[i].assignedCommand.transform.position.y));
                a = Mathf.Min(a, Mathf.Min(1 - d / 300, 1));
            }
        }

        ConnectorSpline.outlineColor1 = new Color(1, 1, 1, Mathf.Max(a, 0));
    }

    /// <summary>
    /// Moves the points UpdateConnectorSpline added, without adding any, so the point count must
    /// match: one per ordinary slot and five for slots 3, 6 and 9. For example, selectIndex 4 uses
    /// points 0–2 for slots 0–2 and points 3–7 for slot 3.
    /// </summary>
    void UpdateSplinePositions()
    {
        int numPoints = 0;

        int splinePointIndex = 0;

        //add points for new spline
        for (int i = 0; i < containerList.Length && i < selectIndex; i++)
        {
            if (containerList[i].assignedCommand != null)
            {
                numPoints++;

                // A block more than 300 units (3D distance) from its container no longer pulls the
                // line; the container position is used instead.
                Vector3 currentAttachedPointPos = Vector3.Distance(containerList[i].assignedCommand.transform.position, containerList[i].transform.position) < 300 ?
                    containerList[i].assignedCommand.transform.position :
                    containerList[i].transform.position;

                // These slots get a bent link from the previous slot. It leaves 100 units right of
                // the previous block and enters 100 units left of this one, so the previous slot
                // must hold a command.
                if (i == 3 || i == 6 || i == 9)
                {
                    Vector3 previousAssignedPointPos = Vector3.Distance(containerList[i - 1].assignedCommand.transform.position, containerList[i-1].transform.position) < 300 ?
                        containerList[i - 1].assignedCommand.transform.position :
                        containerList[i - 1].transform.position;

                    float yOffset = Mathf.Min(150, (previousAssignedPointPos.y - currentAttachedPointPos.y) / 2);
                    float angle = Mathf.Min(90, Vector3.Angle(previousAssignedPointPos + Vector3.right * 100 - currentAttachedPointPos + Vector3.left * 100, Vector3.left));
                    Vector3 axis = Vector3.Cross(previousAssignedPointPos + Vector3.right * 100 - currentAttachedPointPos + Vector3.left * 100, Vector3.right);
                    Quaternion rotation = Quaternion.AngleAxis(angle, axis);
                    // Handle length is 35% of the distance between the exit and entry points,
                    // capped at 125. For example, 300 apart gives 105, and 400 apart gives 140,
                    // capped to 125.
                    float multiplier = Mathf.Min(125, Vector3.Magnitude(previousAssignedPointPos + Vector3.right * 100 - (currentAttachedPointPos + Vector3.left * 100)) * 0.35f);
                    Vector3 newTan1 = rotation * (Vector3.right * multiplier);
                    Vector3 newTan2 = rotation * (Vector3.left * multiplier);
                    Vector3 newTan3 = currentAttachedPointPos + Vector3.left * 100 + newTan2 - (previousAssignedPointPos + Vector3.right * 100 + newTan1);
                    Vector3 newTan4 = previousAssignedPointPos + Vector3.right * 100 + newTan1 - (currentAttachedPointPos + Vector3.left * 100 + newTan2);

                    // Adds a vertical push of min(125, max(0, dy - 50)), where dy is how far the
                    // previous block sits above this one. For example, dy 100 gives 50 and dy 200
                    // gives 125.
                    newTan3 = newTan3 + Vector3.down*Mathf.Min(125, Mathf.Max(0, previousAssignedPointPos.y-currentAttachedPointPos.y-50));
                    newTan4 = newTan4 + Vector3.up*Mathf.Min(125, Mathf.Max(0, previousAssignedPointPos.y-currentAttachedPointPos.y-50));

                    // Five points in order: the exit point, two bend points built from the rotated
                    // handles, the entry point, and finally this block itself with the same
                    // 150-unit handles as ordinary points.
                    ConnectorSpline.SetPoint(splinePointIndex, previousAssignedPointPos + Vector3.right * 100, Vector3.left * 25, Vector3.right * multiplier * 0.75f, 1);
                    ConnectorSpline.SetPoint(splinePointIndex + 1, previousAssignedPointPos + Vector3.right * 100 + newTan1, newTan3 * -0.15f, newTan3 * 0.15f, 1);
                    ConnectorSpline.SetPoint(splinePointIndex + 2, currentAttachedPointPos + Vector3.left * 100 + newTan2, newTan4 * 0.15f, newTan4 * -0.15f, 1);
                    ConnectorSpline.SetPoint(splinePointIndex + 3, currentAttachedPointPos + Vector3.left * 100, Vector3.left * multiplier * 0.75f, Vector3.right * 25, 1);
                    ConnectorSpline.SetPoint(splinePointIndex + 4, currentAttachedPointPos, Vector3.left * 150, Vector3.right * 150, 1);

                    splinePointIndex += 5;
                }
                else
                {
                    // Ordinary points use the spline's own z instead of the block's.
                    ConnectorSpline.SetPoint(splinePointIndex, new Vector3(currentAttachedPointPos.x, currentAttachedPointPos.y, ConnectorSpline.transform.position.z), Vector3.left * 150, Vector3.right * 150, 1);
                    splinePointIndex++;
                }
            }
        }

        // The mesh is refreshed only when at least two points were written.
        if(splinePointIndex > 1)
            ConnectorSpline.RefreshMesh();
    }


    /// <summary>
    /// Rebuilds the spline from scratch while it is hidden. It reads assignedCommand for every slot
    /// below selectIndex, so all of those slots must hold commands. Slot 3, 6 or 9 adds five points
    /// using the same geometry as UpdateSplinePositions, but always at the block positions.
    /// </summary>
    void UpdateConnectorSpline()
    {
        ConnectorSpline.gameObject.SetActive(false);
        int numPoints = 0;

        int splinePointIndex = 0;

        if(ConnectorSpline.GetPointCount() > 1)
            ConnectorSpline.ClearPoints();

        //add points for new spline
        for(int i = 0; i < containerList.Length && i < selectIndex; i++){
                numPoints++;

                if (i == 3 || i == 6 || i == 9)
                {
                    float yOffset = Mathf.Min(150, (containerList[i-1].assignedCommand.transform.position.y - containerList[i].assignedCommand.transform.position.y) / 2);
                    float angle = Mathf.Min(90, Vector3.Angle(containerList[i-1].assignedCommand.transform.position + Vector3.right * 100 - containerList[i].assignedCommand.transform.position + Vector3.left * 100, Vector3.left));
                    Vector3 axis = Vector3.Cross(containerList[i - 1].assignedCommand.transform.position + Vector3.right * 100 - containerList[i].assignedCommand.transform.position + Vector3.left * 100, Vector3.right);
                    Quaternion rotation = Quaternion.AngleAxis(angle, axis);
                    float multiplier = Mathf.Min(125, Vector3.Magnitude(containerList[i - 1].assignedCommand.transform.position + Vector3.right * 100 - (containerList[i].assignedCommand.transform.position + Vector3.left * 100)) * 0.35f);
                    Vector3 newTan1 = rotation * (Vector3.right * multiplier);
                    Vector3 newTan2 = rotation * (Vector3.left * multiplier);
                    Vector3 newTan3 = containerList[i].assignedCommand.transform.position + Vector3.left * 100 + newTan2 - (containerList[i -1].assignedCommand.transform.position + Vector3.right * 100 + newTan1);
                    Vector3 newTan4 = containerList[i - 1].assignedCommand.transform.position + Vector3.right * 100 + newTan1 - (containerList[i].assignedCommand.transform.position + Vector3.left * 100 + newTan2);

                    newTan3 = newTan3 + Vector3.down*Mathf.Min(125, Mathf.Max(0, containerList[i - 1].assignedCommand.transform.position.y - containerList[i].assignedCommand.transform.position.y - 50));
                    newTan4 = newTan4 + Vector3.up*Mathf.Min(125, Mathf.Max(0, containerList[i - 1].assignedCommand.transform.position.y - containerList[i].assignedCommand.transform.position.y - 50));

                    ConnectorSpline.AddPoint(splinePointIndex, containerList[i - 1].assignedCommand.transform.position + Vector3.right * 100, Vector3.left * 25, Vector3.right * multiplier * 0.75f, 1);
                    ConnectorSpline.AddPoint(splinePointIndex + 1, containerList[i - 1].assignedCommand.transform.position + Vector3.right * 100 + newTan1, newTan3 * -0.15f, newTan3 * 0.15f, 1);
                    ConnectorSpline.AddPoint(splinePointIndex + 2, containerList[i].assignedCommand.transform.position + Vector3.left * 100 + newTan2, newTan4 * 0.15f, newTan4 * -0.15f, 1);
                    ConnectorSpline.AddPoint(splinePointIndex + 3, containerList[i].assignedCommand.transform.position + Vector3.left * 100, Vector3.left * multiplier * 0.75f, Vector3.right * 25, 1);
                    ConnectorSpline.AddPoint(splinePointIndex + 4, containerList[i].assignedCommand.transform.position, Vector3.left * 150, Vector3.right * 150, 1);

                    splinePointIndex += 5;
                }
                else
                {
                    ConnectorSpline.AddPoint(splinePointIndex, containerList[i].assignedCommand.transform.position, Vector3.left * 150, Vector3.right * 150, 1);
                    splinePointIndex++;
                }
        }

        // With at least two points the spline is shown. Otherwise, as when selectIndex is 1, two
        // points are added at y = 500 and the spline stays hidden.
        if (ConnectorSpline.GetPointCount() > 1)
        {
            ConnectorSpline.gameObject.SetActive(true);
            ConnectorSpline.RefreshMesh();
        }
        else
        {
            ConnectorSpline.AddPoint(0, Vector3.up*500, Vector3.up*500 + Vector3.left);
            ConnectorSpline.AddPoint(1, Vector3.up*500, Vector3.up*500 + Vector3.left);
            ConnectorSpline.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Advances the free slot; UpdateSelection handles values past 11 by detaching the phantom.
    /// </summary>
    public void SelectNext(){
        selectIndex++;
        UpdateSelection(false, false);
    }

    /// <summary>
    /// Does nothing at zero, so selectIndex never goes negative.
    /// </summary>
    public void SelectPrevious(){
        if(selectIndex == 0){
            return;
        }

        selectIndex--;
        UpdateSelection(false, true);
    }

    public int SelectIndex(){
        return selectIndex;
    }

    /// <summary>
    /// Uses the main camera to turn the mouse position into world space. A container is hit when it
    /// lies within 100 units in x and y.
    /// </summary>
    public bool raycastAgainstContainer(int index){
        Vector3 touchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        BlockContainer container = containerList[index];

        float distance = Vector2.Distance(new Vector2(container.transform.position.x, container.transform.position.y), new Vector2(touchPos.x, touchPos.y));
        if(distance < 100)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Same 100-unit test against a given point; an index past the end of the array returns false.
    /// </summary>
    public bool raycastAgainstContainer(int index, Vector3 touchPos){
        if (index >= containerList.Length)
            return false;

        BlockContainer container = containerList[index];

        float distance = Vector2.Distance(new Vector2(container.transform.position.x, container.transform.position.y), new Vector2(touchPos.x, touchPos.y));
        if(distance < 100)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Returns the first container in array order within 100 units of the point, or null when none
    /// is close enough.
    /// </summary>
    public BlockContainer raycastAgainstContainers(Vector3 point){
        for(int i = 0; i < containerList.Length; i++){
            if(raycastAgainstContainer(i, point)){
                return containerList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Scans triggers up to selectIndex inclusive, covering one slot past the last filled one, and
    /// returns the first hit or -1. When a placed block is dragged forward past slot 3, 6 or 9,
    /// only that slot's alternativeTrigger counts. For example, a block from slot 1 is tested only
    /// against trigger 3's alternative.
    /// </summary>
    public int raycastAgainstMiddleTriggers(Vector3 point, int currentCommandIndex = -1){
        for(int i = 0; i < middleTriggers.Length && i < selectIndex+1; i++){
            if (currentCommandIndex > -1 && currentCommandIndex < i)
            {
                if (i == 3 || i == 6 || i == 9)
                {
                    if (middleTriggers[i].alternativeTrigger.OverlapPoint(point))
                    {
                        return i;
                    }

                    continue;
                }
            }

            if(middleTriggers[i].colliderTrigger.OverlapPoint(point)){
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A tray block is ignored once the book is full, while a placed block can still be reordered.
    /// Every template's combine preview is cleared first.
    /// </summary>
    public void handleHover(BlockCommand command){
        if(selectIndex > 11 && !command.isClone){
            return;
        }

        //turn off all previews
        for(int i = 0; i < commandList.Length; i++){
            commandList[i].combinePreview = false;
        }

        Vector3 position = command.transform.position;

        int currentTouchCommandIndex = -1;

        if (command.isClone && command.container != null)
        {
            currentTouchCommandIndex = Array.IndexOf(containerList, command.container);
        }
        
        int raycastResult = raycastAgainstMiddleTriggers(position, currentTouchCommandIndex);

        //if we hit a middle trigger
        if(raycastResult != -1){
            int initialIndex;
            int targetIndex;

            //if this is not a clone
            if(!command.isClone){
                //if the command does not have a container, then we need to set it, which really means selecting a new one
                //if the command does have a container, then the swap will take place because selectIndex will be larger/smaller
                //based on the position of the command.
                initialIndex = Array.IndexOf(containerList, phantomCommand.container);
                // For a tray block, the phantom's slot is the origin. A target equal to
                // selectIndex means it has not yet reached a filled slot, so nothing moves.
                targetIndex = raycastResult;

                // if the target index is still the selected index, then we need to wait to move to the next one
                if (targetIndex == selectIndex)
                    return;

                if(command.container == null){
                    // First contact grows the row by one slot, moving the phantom forward before
                    // the block is given its target container.
                    SelectNext();
                }


                command.container = containerList[targetIndex];

            }
            //else, the command is a clone and the hover preview code needs to kick in.
            else{
                //find the initial index of this command
                initialIndex = Array.IndexOf(containerList, command.container);
                targetIndex = raycastResult;
            }

            
            //if the targetIndex is higher than our selectIndex, we don't need to do anything. 
            //This command can not preview outside the expansion of the book.
            if(targetIndex > selectIndex){
                return;
            }

            //if they are the same, so we don't go further
            if (targetIndex == initialIndex)
                return;

            //if we are going down
            if(initialIndex >= targetIndex){
                swap(initialIndex, targetIndex, true, command);
            }
            //if we are going up
            else{
                // Moving up targets one slot less, because taking the block out shifts later
                // blocks back by one. For example, a block from slot 1 on trigger 4 becomes
                // swap(1, 3).
                swap(initialIndex, Mathf.Max(0, targetIndex-1), true, command);
            }

        }

        // Fades the connector if the reorder left blocks away from their containers.
        UpdateSplineAlpha();
    }

    /// <summary>
    /// Matches on each container's own GetIndex value, not on its array position, and returns null
    /// when none matches.
    /// </summary>
    public BlockContainer GetContainerByIndex(int index){
        for(int i = 0; i < containerList.Length; i++){
            if(index == containerList[i].GetIndex()){
                return containerList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The first container gets no connector. Names containing "4", "7" or "10" (a substring test)
    /// get nextConnectorPrefab at local (376, 108, 5); all others get connectorPrefab at (-187, 2,
    /// 5). The container keeps the created object so RemoveConnector can destroy it.
    /// </summary>
    public void AddConnector(BlockContainer container)
    {
        //don't add connector if its the first in the sequence
        if(container == containerList[0]){
            return;
        }

        float yoffset = 0;

        GameObject connector = null;

        //InstantiateObject
        if(container.name.Contains("4") || container.name.Contains("7") || container.name.Contains("10"))
        {
            connector = GameObject.Instantiate(nextConnectorPrefab);

            connector.transform.parent = container.transform;
            connector.transform.localPosition = new Vector3(376, 108 + yoffset, 5);
        }
        else
        {
            connector = GameObject.Instantiate(connectorPrefab);

            connector.transform.parent = container.transform;
            connector.transform.localPosition = new Vector3(-187, 2 + yoffset, 5);
        }

        //keep reference to the connector
        container.connector = connector;
    }

    public void RemoveConnector(int index)
    {
        // Does nothing while the row is empty.
        if (selectIndex <= 0)
            return;

        //clear connector variable on corresponding container
        GameObject.Destroy(containerList[index].connector);
        containerList[index].connector = null;
    }

    public void SetContainer(int index, BlockCommand command){
        containerList[index].SetCommand(command);
    }

    /// <summary>
    /// Fills the free slot, advances it, and then places the phantom in the new free slot if one
    /// remains.
    /// </summary>
    public void AddCommand(BlockCommand command){
        containerList[selectIndex].SetCommand(command);
        SelectNext();
        if(selectIndex <= 11){
            containerList[selectIndex].SetCommand(phantomCommand);
        }
    }

    /// <summary>
    /// Removes the phantom wherever it is, then moves the remaining commands to the front in their
    /// order and recounts selectIndex. For example, commands in slots 0, 2 and 5 end in 0, 1 and 2,
    /// with selectIndex 3 and the phantom in slot 3.
    /// </summary>
    public void reorganizeContainers(){
        if(phantomCommand.container != null){
            phantomCommand.container.emptyContainer();
        }
        
        for(int i = 0; i < containerList.Length; i++){
            if(containerList[i].assignedCommand == phantomCommand){
                containerList[i].emptyContainer();
            }    
        }
        
        
        int cIndex = 0;
        for(int i = 0; i < containerList.Length; i++){
            if(containerList[i].assignedCommand != null)
            {
                //get the command 
                BlockCommand cmd = containerList[i].assignedCommand;
                //empty the contianer
                containerList[i].emptyContainer();

                //set a new container's command
                containerList[cIndex].SetCommand(cmd);
                cIndex++;
            }


        }

        selectIndex = 0;

        for(int i = 0; i < containerList.Length; i++){
            if(containerList[i].assignedCommand != null)
                selectIndex ++;
        }

        UpdateSelection(false, true);

        //make sure the phantom is shown
        if(selectIndex <= 11){
            containerList[selectIndex].SetCommand(phantomCommand);
        }
        else{
            phantomCommand.container = null;
        }
    }

    /// <summary>
    /// Moves the command at from to to, shifting the ones between by one slot toward from. For
    /// example, swap(4, 1) fills 4←3, 3←2 and 2←1, then puts the old slot-4 command in slot 1. An
    /// analytics event is sent only for user swaps of different commands, and placed defaults to
    /// the moved command.
    /// </summary>
    public void swap(int from, int to, bool userSwap = true, BlockCommand placed = null){
        BlockCommand command1 = containerList[from].assignedCommand;
        BlockCommand command2 = containerList[to].assignedCommand;

        if(userSwap && command1 != command2){
            //a block from the tray is placed where the phantom holds its place
            if(placed == null) placed = command1;
            string eventName = "Dance Coding - Placed Block Between";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Command Shape", placed.shape.ToString());
            data.Add("Command Type", placed.type.ToString());
            data.Add("From Tray", (!placed.isClone).ToString());
            AnalyticsManager.TagEvent(eventName, data);
        }

        //swap down
        if(to < from){
            for(int i = from; i> to; i--){
                containerList[i].SetCommand(containerList[i-1].assignedCommand);
            }

            containerList[to].SetCommand(command1);
        } 
        //swap up
        else if(from < to){
            for(int i = from; i < to; i++){
                containerList[i].SetCommand(containerList[i+1].assignedCommand);
            }

            containerList[to].SetCommand(command1);
        }

        // Recenters the phantom inside whichever container now holds it.
        phantomCommand.transform.localPosition = Vector3.zero;

        if(onChange != null){
            onChange();
        }
    }

    private void hideGarbageCan() {
        // Both garbage-can tweens keep x and z and take 0.5 s; they differ only in the target y.
        garbageCan.DOMove(new Vector3(281.7f, -914, 0), 0.5f);
    }

    private void showGarbageCan() {
        garbageCan.DOMove(new Vector3(281.7f, -601, 0), 0.5f);
    }

    private void buttonUp(tk2dUIItem item) {
        // Kill(false) stops the press tween where it is, and the button then springs back to full
        // scale with OutBack.
        buttonTween.Kill(false);

        buttonTween = item.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);

    }

    private void buttonDown(tk2dUIItem item) {
        // The press snaps straight to 90% scale with no tween.
        buttonTween.Kill(false);

        item.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
    }

    void resetEncouragement(){
        // Integer Random.Range excludes its maximum, so the result is 3, 4 or 5.
        dropTillNextBoost = UnityEngine.Random.Range(3, 6);
    }

    public void playEncouragementVO(){
        // Each call counts one drop. At zero the counter is re-rolled before the busy check, so a
        // voice-over skipped because a tutorial is showing still restarts the count.
        dropTillNextBoost--;

        if(dropTillNextBoost <= 0){
            resetEncouragement();

            //spam check
            if(!string.IsNullOrEmpty(TutorialManager.instance.GetCurrentTutorial())){
                return;
            }

            //number of vo's we have
            int index = UnityEngine.Random.Range(0, 15);

            string id = "lumiere-encouragement-" + index.ToString();

            TutorialData vo = new TutorialData(id);
            vo.showFade = false;
            vo.useGeneralClicker = false;
            vo.disableItems = false;
            vo.autoDismiss = true;
            vo.showCharacter = true;
            vo.anchor = TutorialData.TutorialAnchor.LowerRight;
            vo.character = TutorialData.TutorialCharacter.Lumiere;
            vo.characterScale = 0.75f;

            TutorialManager.instance.ShowTutorial(vo);
        }
    }

    /// <summary>
    /// Fifteen seconds without input triggers the idle voice-over.
    /// </summary>
    void resetIdle(){
        idleTimeout = 15;
    }

    void playIdle(){
        // Another tutorial is on screen, so the timer restarts instead of interrupting it.
        if(!string.IsNullOrEmpty(TutorialManager.instance.GetCurrentTutorial())){
            resetIdle();
            
            return;
        }

        string id = "lumiere-idle-0";

        TutorialData vo = new TutorialData(id);
        vo.showFade = false;
        vo.useGeneralClicker = false;
        vo.disableItems = false;
        vo.autoDismiss = true;
        vo.showCharacter = true;
        vo.anchor = TutorialData.TutorialAnchor.LowerRight;
        vo.character = TutorialData.TutorialCharacter.Lumiere;
        vo.characterScale = 0.75f;

        TutorialManager.instance.ShowTutorial(vo);

        // After an idle prompt the next one waits 300 seconds, unless input brings the timer back
        // to 15.
        idleTimeout = 300;
    }

    /// <summary>
    /// Touches, a mouse press or drawing playback reset the timer.
    /// </summary>
    void checkIdle(){
        //if theres any input
        if((Input.touchCount > 0 || Input.GetMouseButtonDown(0) || playDrawnLine.travelingDrawing)){
            //then reset
            resetIdle();
        }

        // A non-idle tutorial also holds the timer at 15. An idle one lets the countdown continue,
        // but playIdle then only resets the timer.
        if(!string.IsNullOrEmpty(TutorialManager.instance.GetCurrentTutorial()) && !TutorialManager.instance.GetCurrentTutorial().Contains("idle") ){
            resetIdle();
            return;
        }

        //count down
        idleTimeout -= Time.deltaTime;
        if(idleTimeout <= 0){
            playIdle();
        }
    }
}

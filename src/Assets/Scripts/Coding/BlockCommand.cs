/*
 * Handles a draggable command block that is either an original sitting in the tray or a clone
 * placed in one of the coding book's containers. Pressing starts a drag, and each frame UpdateDrag
 * keeps the block under the pointer. It also samples the pointer to spot a pause that triggers the
 * book's hover handling, and switches combine previews and the trash indicator. Releasing places a
 * clone in the selected slot, merges it with a block of a different shape, returns it, or trashes
 * it, and then saves. When not dragged, a clone eases toward its container every frame.
 */
using UnityEngine;
using System;
using TMPro;
using DG.Tweening;
using Spine.Unity;
using UnityEngine.UI;
using System.Collections.Generic;

public class BlockCommand : MonoBehaviour {

    public CommandShape shape;
    public CommandType type;

    tk2dUIItem item;

    Vector3 dragStart;
    /// <summary>
    /// Offset from the pointer's world point to the block, taken on press and moved 10 units back
    /// along z, so the block keeps its grab point while it follows the pointer.
    /// </summary>
    Vector3 dragPosition;
    Vector3 dragEnd;
    Vector3 origin;
    /// <summary>
    /// Local position captured in Start. On release, tray originals either tween back here or snap
    /// back here.
    /// </summary>
    Vector3 positionInDrawer;

    bool mouseDrag;
    /// <summary>
    /// True for blocks made by clone() or by a container's CombineBlock, and false for tray
    /// originals.
    /// </summary>
    public bool isClone;
    [HideInInspector]
    public BlockCommand prevCommand;

    [HideInInspector]
    public BlockContainer container;

    CommandTray commandTrayInstance;
    /// <summary>
    /// Caps how far a clone may move toward its container in a single frame.
    /// </summary>
    float maxSpeed = 50;
    Vector3 twinPosition;


    public Transform previewIcon;
    private bool _combinePreview;
    /// <summary>
    /// Acts only on a change of value. Turning it on shows previewIcon at the container, so
    /// container must be set on the block that receives it.
    /// </summary>
    public bool combinePreview {
        get { return _combinePreview; }
        set {
            if (_combinePreview != value) {
                _combinePreview = value;
                if (_combinePreview) {
                    previewIcon.gameObject.SetActive(true);
                    previewIcon.position = container.transform.position;
                } else {
                    previewIcon.gameObject.SetActive(false);
                }
            }
        }
    }
    int hoverContainerIndex = -1;

    CodingBook codingBook;

    /// <summary>
    /// Time accumulated since the last pointer sample. A sample is taken once this passes
    /// historyInterval.
    /// </summary>
    float historyStep;
    float historyInterval = 0.025f;
    Vector3[] inputHistory;

    /// <summary>
    /// Set when the block is trashed, so Update stops moving it while the fly-away tween runs until
    /// Destroy.
    /// </summary>
    bool isDead;

    /// <summary>
    /// Hooks the press and release events of the tk2d UI item, if there is one, to OnDown and
    /// OnRelease.
    /// </summary>
    void Awake()
    {
        item = GetComponent<tk2dUIItem>();
        if(item != null)
        {
            item.OnDown += OnDown;
            item.OnRelease += OnRelease;
        }
    }

	// Use this for initialization
	void Start () {
        commandTrayInstance = GameObject.FindObjectOfType<CommandTray>();
        positionInDrawer = transform.localPosition;
        codingBook = GameObject.FindObjectOfType<CodingBook>();

    }

    void DefaultParticles() {
        Transform childTransform = transform.Find("Sparkles");
        if(childTransform) {
            ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.rateOverTime = 3;
            ParticleSystem.MainModule colorModule = particleSystem.main;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Once trashed, the block is left entirely to its tween.
        if(isDead){
            return;
        }
        if (mouseDrag)
        {
            UpdateDrag();
        }
        else if (isClone)
        {
            // The clone moves a quarter of the remaining gap each frame, capped at maxSpeed. For
            // example, a 400-unit gap gives 100, which is cut to 50, while a 40-unit gap gives 10.
            Vector2 parentPos = new Vector2(container.transform.position.x, container.transform.position.y);
            if(combinePreview){
                // While a merge is previewed, a round block aims 75 units right of the container
                // and eases the preview icon to 75 units left, so the two sit side by side. Other
                // shapes do the mirror image.
                if(shape == CommandShape.round) {
                    parentPos += Vector2.right * 75;
                    previewIcon.position = previewIcon.position + ((container.transform.position - Vector3.right * 75) - previewIcon.position) * 0.25f;
                }else{
                    parentPos += -Vector2.right * 75;
                    previewIcon.position = previewIcon.position + ((container.transform.position + Vector3.right * 75) - previewIcon.position) * 0.25f;
                }
            }
            Vector3 diff = new Vector3((parentPos.x - transform.position.x) * 0.25f, (parentPos.y - transform.position.y) * 0.25f, 0.0f);
            if(diff.magnitude > maxSpeed){
                diff *= (maxSpeed / diff.magnitude);
            }
            transform.position = transform.position + diff;
            float distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y), new Vector2(container.transform.position.x, container.transform.position.y));
            // A clone far from its slot is drawn at local z -2, in front of settled blocks. Within
            // 0.001 units it is snapped exactly onto the container at world z 0.
            if (distance > 5 ) {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -2);
            } else if(distance < 0.001f) {
                transform.position = new Vector3(container.transform.position.x, container.transform.position.y, 0);
            } else {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            }
        }

    }

    void UpdateDrag () {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        transform.position = dragPosition + mousePos;

        mousePos.z = codingBook.containerList[0].transform.position.z;
        Vector3 commandPosition = transform.position;

        // Keeps a three-sample window of world pointer positions. Samples shift left and the
        // newest goes last, about every 0.025 s.
        historyStep += Time.deltaTime;
        if(historyStep > historyInterval) {
            historyStep = 0;
            for(int i = 1; i < inputHistory.Length; i++) {
                inputHistory[i - 1] = inputHistory[i];
            }
            inputHistory[inputHistory.Length - 1] = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }

        // The zero check waits until the zero-filled array from OnDown holds a real sample. A gap
        // under 5 units between the oldest and newest sample counts as a pause. Originals only
        // hover while no slot is held for them, and clones always hover.
        if(inputHistory[0] != Vector3.zero && Vector3.Distance(inputHistory[inputHistory.Length - 1], inputHistory[0]) < 5) {
            if(!isClone) {
                if(container == null) {
                    codingBook.handleHover(this);
                }
            } else {
                codingBook.handleHover(this);
            }
        }


        // Combined blocks skip the merge scan. Other clones scan the filled containers before
        // selectIndex. The first raycast hit turns on its preview when the shapes are compatible
        // and stops the scan, and each container passed before the hit has its preview cleared.
        if(isClone) {
            bool shouldShowTrash = true;
            if(!(this is CombinedBlockCommand)) {
                for(int i = 0; i < codingBook.containerList.Length && i < codingBook.selectIndex; i++) {
                
                    if(codingBook.raycastAgainstContainer(i, commandPosition)) {
                        if(codingBook.containerList[i].CheckCombinationCompatability(shape)) {
                            shouldShowTrash = false;
                            codingBook.containerList[i].assignedCommand.combinePreview = true;
                        }
                        break;
                    } else {
                        codingBook.containerList[i].assignedCommand.combinePreview = false;
                    }
                }
            }

            // A clone still within 300 units of its own container never shows the trash.
            if(Vector2.Distance(new Vector2(transform.position.x, transform.position.y), new Vector2(container.transform.position.x, container.transform.position.y)) < 300) {
                shouldShowTrash = false;
            }

            if(shouldShowTrash){
                codingBook.garbageCanShowing = true;
            }else{
                codingBook.garbageCanShowing = false;
            }
        } else {
            // An original that holds a slot drags the phantom along with it. Moving 300 units or
            // more from the phantom's container gives up the slot and reorganizes the book.
            if(container != null) {
                codingBook.phantomCommand.transform.position = transform.position;
                float distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y), new Vector2(codingBook.phantomCommand.container.transform.position.x, codingBook.phantomCommand.container.transform.position.y));
                if(distance >= 300) {
                    container = null;
                    codingBook.reorganizeContainers();
                }
            }

            // Originals only preview a merge while they hold no slot.
            for(int i = 0; i < codingBook.selectIndex; i++) {
                if(codingBook.raycastAgainstContainer(i, commandPosition)) {
                    if(codingBook.containerList[i].CheckCombinationCompatability(shape) && container == null) {
                        codingBook.containerList[i].assignedCommand.combinePreview = true;
                    }
                    break;
                } else {
                    codingBook.containerList[i].assignedCommand.combinePreview = false;
                }
            }


        }

        // A dragged block is drawn at local z -4, in front of everything else in its parent.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -4);
    }

    void AlignToMouse () {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        transform.position = new Vector3( mousePos.x, mousePos.y, transform.position.z );
        
    }

    /// <summary>
    /// Starts a drag with a fresh zeroed three-sample history and records the grab offset.
    /// </summary>
    void OnDown () {
        CuriousSound.instance.PlaySound("pick-up-object", 1, 1);

        inputHistory = new Vector3[3];
        dragStart = Camera.main.ScreenToWorldPoint( Input.mousePosition );
        dragPosition = transform.position - Camera.main.ScreenToWorldPoint( Input.mousePosition );
        dragPosition -= Vector3.forward * 10;
        mouseDrag = true;
        CommandTray.StartChainAudio();
        // Hides the glow and sparkles on the selected slot while a clone is being dragged, except
        // when selectIndex is the last or second-to-last index.
        if(isClone && codingBook.selectIndex < codingBook.containerList.Length - 1) {
            codingBook.containerList[codingBook.selectIndex].ShowGlow(false);
            codingBook.containerList[codingBook.selectIndex].ShowSparkles(false);
        }
    }

    void OnRelease () {

        // Ignores a release when no drag was started by OnDown.
        if(!mouseDrag){
            return;
        }

        CommandTray.FadeChainAudio();

        // Stays true unless a placement or merge below takes the block. At the end, true means a
        // clone is trashed or an original tweens back to the tray.
        bool droppedClone = true;

        // Combined blocks skip placing and merging and can only stay in place or be trashed.
        if(!(this is CombinedBlockCommand)) {
            if(!isClone) {
                // An original holding a slot drops a clone into that slot. The phantom moves to
                // the selected slot, or is detached when selectIndex is 11 or more, and the book
                // is reorganized.
                if(container != null) {
                    BlockCommand newBlock = clone();
                    newBlock.mouseDrag = false;
                    if(codingBook.selectIndex < 11) {
                        codingBook.containerList[codingBook.selectIndex].SetCommand(codingBook.phantomCommand);
                    } else {
                        codingBook.phantomCommand.container = null;
                    }
                    container.SetCommand(newBlock);
                    droppedClone = false;
                    container = null;
                    codingBook.reorganizeContainers();
                } else {
                    // An original with no slot scans containers up to and including selectIndex. A
                    // hit on the selected slot places a clone where the phantom sits and advances
                    // the selection. A hit on an earlier compatible container merges a clone with
                    // that container's block.
                    for(int i = 0; i < codingBook.containerList.Length && i < codingBook.selectIndex + 1; i++) {
                        Vector3 commandPosition = transform.position;
                        if(codingBook.raycastAgainstContainer(i, commandPosition)) {

                            if(i == codingBook.selectIndex && container == null) {
                                BlockCommand newBlock = clone();
                                newBlock.mouseDrag = false;
                                codingBook.phantomCommand.container.SetCommand(newBlock);
                                codingBook.SelectNext();

                                droppedClone = false;

                                string eventName = "Dance Coding - Placed Block";
                                var data = new Dictionary<string,string>();
                                data.Add("Command Shape", newBlock.shape.ToString());
                                data.Add("Command Type", newBlock.type.ToString());
                                data.Add("From Tray", (!isClone).ToString());
                                AnalyticsManager.TagEvent(eventName, data);

                                codingBook.playEncouragementVO();
                            } else if(codingBook.containerList[i].CheckCombinationCompatability(shape) && container == null) {
                                codingBook.containerList[i].assignedCommand.combinePreview = false;
                                BlockCommand twin = clone();
                                twin.mouseDrag = false;
                                CombinedBlockCommand newBlock = codingBook.containerList[i].CombineBlock(twin);
                                droppedClone = false;

                                string eventName = "Dance Coding - Placed Combined Block";
                                var data = new Dictionary<string,string>();
                                data.Add("Command Shape", newBlock.shape.ToString());
                                data.Add("Command Type", newBlock.type.ToString());
                                data.Add("Command Type Secondary", newBlock.secondaryType.ToString());
                                data.Add("From Tray", (!isClone).ToString());
                                AnalyticsManager.TagEvent(eventName, data);

                                codingBook.playEncouragementVO();
                            }

                            // After any hit, the phantom is put back in the selected slot, or
                            // detached when selectIndex has run past the list. The original
                            // shrinks to zero and pops back to full size over 0.25 s.
                            if(codingBook.selectIndex < codingBook.containerList.Length) {
                                codingBook.containerList[codingBook.selectIndex].SetCommand(codingBook.phantomCommand);
                            } else {
                                codingBook.phantomCommand.container = null;
                            }
                            transform.localScale = Vector3.zero;
                            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
                        }
                    }
                }
            } else {
                // A dragged clone can merge into an earlier compatible container. Its own
                // container is emptied first so the freed slot is counted in reorganizeContainers,
                // and CombineBlock then destroys this object.
                for(int i = 0; i < codingBook.containerList.Length && i < codingBook.selectIndex; i++) {
                    Vector3 commandPosition = transform.position;
                    if(codingBook.raycastAgainstContainer(i, commandPosition)) {
                        if(codingBook.containerList[i].CheckCombinationCompatability(shape)) {
                            codingBook.containerList[i].assignedCommand.combinePreview = false;
                            container.emptyContainer();
                            CombinedBlockCommand newBlock = codingBook.containerList[i].CombineBlock(this);
                            codingBook.reorganizeContainers();

                            
                            droppedClone = false;
                            codingBook.containerList[i].assignedCommand.combinePreview = false;

                            string eventName = "Dance Coding - Placed Combined Block";
                            var data = new Dictionary<string,string>();
                            data.Add("Command Shape", newBlock.shape.ToString());
                            data.Add("Command Type", newBlock.type.ToString());
                            data.Add("Command Type Secondary", newBlock.secondaryType.ToString());
                            data.Add("From Tray", (!isClone).ToString());
                            AnalyticsManager.TagEvent(eventName, data);
                        }
                    }
                }
            }
        }

        // A clone released within 300 units of its container stays where it is and eases back.
        if(container != null && isClone) {
            float distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y), new Vector2(container.transform.position.x, container.transform.position.y));
            if(distance < 300) {
                droppedClone = false;
            }
        }

        // Trashing swaps the clone's container with the last filled slot, selectIndex - 1, empties
        // that slot, and reorganizes. The block then flies off and is destroyed when the tween
        // completes, while isDead stops Update from moving it.
        if(droppedClone && isClone) {
            codingBook.swap(Array.IndexOf(codingBook.containerList, container), codingBook.selectIndex - 1, false);
            codingBook.containerList[codingBook.selectIndex - 1].emptyContainer();
            codingBook.reorganizeContainers();
            transform.DOMove(new Vector3(281, -914, 0), 0.75f).OnComplete(() => { Destroy(gameObject); });
            isDead = true;

            container = null;
            codingBook.garbageCanShowing = false;

            string eventName = "Dance Coding - Trashed Block";
            var data = new Dictionary<string,string>();
            data.Add("Command Shape", shape.ToString());
            data.Add("Command Type", type.ToString());
            data.Add("From Tray", (!isClone).ToString());
            AnalyticsManager.TagEvent(eventName, data);
        }

        // An original that placed nothing tweens back to its tray position over 0.25 s. One that
        // did place a block snaps back at once and pops in from zero scale.
        if (!isClone)
        {
            if (droppedClone)
            {
                transform.DOLocalMove(new Vector3(positionInDrawer.x, positionInDrawer.y, transform.localPosition.z), 0.25f).OnComplete(()=>{
                    transform.localPosition = positionInDrawer;
                });
                transform.DOScale(Vector3.one, 0.25f);
            }
            else
            {
                transform.localPosition = positionInDrawer;
                transform.localScale = Vector3.zero;
                transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
            }
        }

        mouseDrag = false;
        // Restores the selected slot's glow and sparkles hidden in OnDown, under the same index
        // condition.
        if(isClone && codingBook.selectIndex < codingBook.containerList.Length - 1) {
            codingBook.containerList[codingBook.selectIndex].ShowGlow(true);
            codingBook.containerList[codingBook.selectIndex].ShowSparkles(true);
        }
        
        if(droppedClone) {
            CuriousSound.instance.PlaySound("drop-object", 1, 1);
        } else {
            CuriousSound.instance.PlaySound("place-object", 1, 1);
        }

        // Every completed release saves the book's state, whatever the outcome.
        codingBook.saveManager.Save(null);
    }

    /// <summary>
    /// Copies this block's game object at the same world position and flags it as a clone. Callers
    /// clear mouseDrag on the copy before placing it.
    /// </summary>
    public BlockCommand clone () {
        GameObject instance = GameObject.Instantiate(gameObject);
        BlockCommand command = instance.GetComponent<BlockCommand>();
        command.isClone = true;
        command.transform.position = transform.position;
        return command;
    }

    /// <summary>
    /// Turns input on or off for this block. BlockContainer.commandsSetEnabled calls it for the
    /// block it holds.
    /// </summary>
    public void SetEnabled (bool enabled) {
        GetComponent<tk2dUIItem>().enabled = enabled;
    }

}

/*
 * Models one slot in the coding book's sequence, holding at most one assigned command that it
 * places just in front of itself. It decides when a dropped block of a different shape may merge
 * with the one it holds, and builds the merged block. Dot slots pop in with a staggered scale and
 * have a filler sprite, while other slots have sparkles. A glow sprite pulses or fades through
 * ShowGlow and Update, and the slot's index is its position in the book's container list.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class BlockContainer : MonoBehaviour {
    public CommandShape shape;
    public BlockCommand assignedCommand;
    GameObject frame;
    tk2dSprite glow;
    tk2dSprite filler;
    ParticleSystem sparkles;
    public bool isDot;
    bool glowHide;
    [HideInInspector]
    public CodingBook codingBook;
    [HideInInspector]
    public bool canDrop;
    [HideInInspector]
    public GameObject connector;

    public float pathPercent;
    /// <summary>
    /// Glow state: glowSpeed's sign gives the fade direction (zero means idle), glowValue is the
    /// alpha, and glowDelay holds off the fade after ShowGlow(true).
    /// </summary>
    float glowSpeed, glowValue, glowDelay;

    Sequence sequence, fillerSequence;

    public Vector3 nextCommandPosition;

    public GameObject CombinedBlockPrefab;
    
    void Awake() {
        frame = gameObject.FindInChildren("Frame");
        canDrop = false;
        glow = gameObject.FindInChildren("Glow").GetComponent<tk2dSprite>();
        if(isDot) {
            transform.localScale = Vector3.zero;
            // Staggers the pop-in by index. For example, index 3 starts after (3 - 1) × 0.05 = 0.1
            // s.
            transform.DOScale(Vector3.one, 0.5f).SetDelay((GetIndex() - 1) * 0.05f).SetEase(Ease.OutBack);
            if(name == "Dot1") {
                ShowGlow(true, false);
            } else {
                ShowGlow(false, true);
            }
            filler = gameObject.FindInChildren("Filler").GetComponent<tk2dSprite>();
        } else {
            sparkles = gameObject.FindInChildren("Sparkles").GetComponent<ParticleSystem>();
        }
    }

    // Use this for initialization
    void Start () {
        codingBook = GameObject.FindObjectOfType<CodingBook>();
        
    }

    // Update is called once per frame
    void Update () {
        // After the delay, alpha rises at 1 per second to just over 1, then reverses. While shown,
        // it bounces between 0.3 and 1. When hiding, it falls below 0, then the glow is disabled
        // and the hide flag cleared.
        if(glowSpeed != 0) {
            if(glowDelay <= 0) {
                glowValue += glowSpeed * Time.deltaTime;
                if(glowValue > 1 && glowSpeed > 0) {
                    glowSpeed *= -1;
                }
                if(glowValue < 0.3f && glowSpeed < 0 && !glowHide ) {
                    glowSpeed *= -1;
                }
                UpdateGlow();
                if(glowValue < 0 && glowHide) {
                    glow.gameObject.SetActive(false);
                    glowHide = false;
                }
            } else {
                glowDelay -= Time.deltaTime;
            }
        }
    }

    void UpdateGlow() {
        glow.color = new Color(1, 1, 1, glowValue);
    }

    public void ShowFrame(bool show) {
        if(frame) {
            frame.SetActive(show);
        }
    }

    public void ShowFiller(bool show) {
        if(filler) {
            if(show) {
                filler.gameObject.SetActive(true);
                filler.transform.localScale = Vector3.one;
            } else {
                // Hiding the filler shrinks it to 0.9 and then to 0, while the slot pulses to 1.2
                // and back, each step 0.25 s. Earlier sequences are killed first so repeated calls
                // don't stack.
                float time = 0.25f;
                int index = GetIndex() - 1;
                DOTween.Kill(fillerSequence);
                fillerSequence = DOTween.Sequence();
                fillerSequence.Append(filler.transform.DOScale(0.9f, time));
                fillerSequence.Append(filler.transform.DOScale(0f, time));
                fillerSequence.Play();

                DOTween.Kill(sequence);
                sequence = DOTween.Sequence();
                sequence.Append(transform.DOScale(1.2f, time));
                sequence.Append(transform.DOScale(1f, time));
                sequence.Play();
            }
        }
    }

    /// <summary>
    /// Showing restarts the glow from transparent after a 0.25 s delay. An immediate hide disables
    /// the glow at once, and any other hide only reverses the fade so Update fades it out.
    /// </summary>
    public void ShowGlow(bool show, bool immediate = false) {
        if(glow) {
            glowHide = !show;
            if(show) {
                glow.gameObject.SetActive(true);
                glowValue = 0;
                glowSpeed = 1;
                glowDelay = 0.25f;
                UpdateGlow();
            } else if(immediate) {
                glow.gameObject.SetActive(false);
            } else  {
                if(glowSpeed > 0) {
                    glowSpeed *= -1;
                }
            }
        }
    }

    public void ShowSparkles(bool show) {
        if(sparkles) {
            sparkles.gameObject.SetActive(show);
        }
    }

    public bool FrameVisible() {
        if(frame) {
            return frame.activeSelf;
        }
        return false;
    }

    /// <summary>
    /// True for the currently selected slot, or when canDrop has been set.
    /// </summary>
    public bool CanDrop() {
        return GetIndex() == codingBook.SelectIndex() || canDrop;
    }

    public int GetIndex() {
        return Array.IndexOf(codingBook.containerList, this);
    }

    /// <summary>
    /// Null only clears the slot. Otherwise the command gets a back-link, moves under this
    /// container's parent while keeping its world position, and is set one unit nearer in local z
    /// so it draws in front.
    /// </summary>
    public void SetCommand(BlockCommand command) {
        assignedCommand = command;
        if(command == null) {
            return;
        }
        command.container = this;
        command.transform.SetParent(transform.parent, true);
        command.transform.localPosition = new Vector3(command.transform.localPosition.x, command.transform.localPosition.y, transform.localPosition.z - 1);
        command.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// True only when the slot holds a plain, uncombined block, both shapes are set, and the shapes
    /// differ. For example, the same shape twice returns false.
    /// </summary>
    public bool CheckCombinationCompatability(CommandShape shape) {
        if(assignedCommand == null || assignedCommand is CombinedBlockCommand || shape == CommandShape.none || assignedCommand.shape == CommandShape.none) {
            return false;
        }
        if(assignedCommand.shape != shape) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spawns the merged block halfway between the two blocks. If the held block is round, the
    /// dropped block's type becomes primary and the held one's secondary; otherwise the held
    /// block's type is primary. Both source objects are destroyed, so assignedCommand must be
    /// non-null.
    /// </summary>
    public CombinedBlockCommand CombineBlock(BlockCommand command) {
        if(command == null) {
            return null;
        }
        BlockCommand prevCommand = assignedCommand;
        GameObject newBlock = Instantiate(CombinedBlockPrefab, assignedCommand.transform.parent);
        newBlock.transform.position = command.transform.position + (((prevCommand.transform.position - command.transform.position) / 2));
        newBlock.transform.localEulerAngles = Vector3.zero;
        newBlock.transform.localScale = Vector3.one;
        CombinedBlockCommand combinedBlockCommand = newBlock.GetComponent<CombinedBlockCommand>();
        combinedBlockCommand.isClone = true;
        if(prevCommand.shape == CommandShape.round) {
            combinedBlockCommand.type = command.type;
            combinedBlockCommand.secondaryType = prevCommand.type;
        } else {
            combinedBlockCommand.type = prevCommand.type;
            combinedBlockCommand.secondaryType = command.type;
        }
        assignedCommand = combinedBlockCommand;
        combinedBlockCommand.container = this;
        combinedBlockCommand.UpdateIcons();
        Destroy(prevCommand.gameObject);
        Destroy(command.gameObject);
        return combinedBlockCommand;
    }
    
    /// <summary>
    /// Expects a command to be held. It breaks both links, fades the glow, and asks the book to
    /// remove the connector at this slot's index.
    /// </summary>
    public void emptyContainer() {
        assignedCommand.container = null;
        assignedCommand = null;
        ShowGlow(false);
        codingBook.RemoveConnector(Array.IndexOf(codingBook.containerList, this));
    }

    public void commandsSetEnabled(bool enabled) {
        if(assignedCommand != null) {
            assignedCommand.SetEnabled(enabled);
        }
    }
}

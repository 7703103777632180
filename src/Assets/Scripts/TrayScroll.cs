/*
 * Slides a tray and its three sections between four fixed layouts with DOTween, one layout per
 * State value. Writing the state property runs SwitchState, which tweens the tray, the two scroll
 * buttons and the sections, and turns each button's collider on or off. Only after that is the new
 * value stored. Start caches the colliders before it applies startState.
 */
using DG.Tweening;
using UnityEngine;

public class TrayScroll : MonoBehaviour {
    public enum State {
        Rose,
        TopIcons,
        BottomIcons,
        Pen
    }
    public State startState;
    public Transform topScrollButton;
    public Transform bottomScrollButton;
    /// <summary>
    /// Backing value of state. Assigning it directly stores the value but moves nothing and leaves
    /// the colliders as they are.
    /// </summary>
    public State _state;
    private float position;
    public State state {
        get {
            return _state;
        }
        set {
            SwitchState(value);
            _state = value;
        }
    }
    public Transform topSection;
    public Transform midSection;
    public Transform botSection;
    /// <summary>
    /// These arrays are indexed by the State's position in the enum (Rose 0, TopIcons 1,
    /// BottomIcons 2, Pen 3), so each needs at least four entries. bgPos holds the tray's world y;
    /// the other three hold the sections' local y.
    /// </summary>
    public float[] bgPos;
    public float[] topPos;
    public float[] midPos;
    public float[] botPos;
    private CircleCollider2D topCol;
    private CircleCollider2D bottomCol;

    private void Start() {
        topCol = topScrollButton.GetComponent<CircleCollider2D>();
        bottomCol = bottomScrollButton.GetComponent<CircleCollider2D>();
        // This must come after the collider lookups, because SwitchState writes to topCol and
        // bottomCol.
        state = startState;
    }

    /// <summary>
    /// Each case runs the same steps with different targets, so reapplying the current state
    /// restarts tweens toward the same places. Sections move in local space with x forced to 0,
    /// while the tray and buttons keep their current x and z.
    /// </summary>
    private void SwitchState(State newState) {
        switch (newState) {
            case State.Rose:
                transform.DOMove(new Vector3(transform.position.x, bgPos[0], transform.position.z), 0.5f).SetEase(Ease.InOutSine);

                topCol.enabled = false;
                bottomCol.enabled = false;

                // Buttons tween in 0.25 s, half the tray's time, so they settle first. The top
                // button sits at -767 only in TopIcons and at -917 otherwise. The bottom button
                // sits at 552 only in BottomIcons and at 702 otherwise.
                topScrollButton.DOMove(new Vector3(topScrollButton.position.x, -917, topScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);
                bottomScrollButton.DOMove(new Vector3(bottomScrollButton.position.x, 702, bottomScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);

                topSection.DOLocalMove(new Vector3(0, topPos[0], topSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                midSection.DOLocalMove(new Vector3(0, midPos[0], midSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                botSection.DOLocalMove(new Vector3(0, botPos[0], botSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                break;
            case State.TopIcons:
                transform.DOMove(new Vector3(transform.position.x, bgPos[1], transform.position.z), 0.5f).SetEase(Ease.InOutSine);

                // Only the top button is clickable here, matching its moved position.
                topCol.enabled = true;
                bottomCol.enabled = false;

                topScrollButton.DOMove(new Vector3(topScrollButton.position.x, -767, topScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);
                bottomScrollButton.DOMove(new Vector3(bottomScrollButton.position.x, 702, bottomScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);

                topSection.DOLocalMove(new Vector3(0, topPos[1], topSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                midSection.DOLocalMove(new Vector3(0, midPos[1], midSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                botSection.DOLocalMove(new Vector3(0, botPos[1], botSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                break;
            case State.BottomIcons:
                transform.DOMove(new Vector3(transform.position.x, bgPos[2], transform.position.z), 0.5f).SetEase(Ease.InOutSine);
                
                topCol.enabled = false;
                // Only the bottom button is clickable here, matching its moved position.
                bottomCol.enabled = true;

                topScrollButton.DOMove(new Vector3(topScrollButton.position.x, -917, topScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);
                bottomScrollButton.DOMove(new Vector3(bottomScrollButton.position.x, 552, bottomScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);

                topSection.DOLocalMove(new Vector3(0, topPos[2], topSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                midSection.DOLocalMove(new Vector3(0, midPos[2], midSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                botSection.DOLocalMove(new Vector3(0, botPos[2], botSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                break;
            case State.Pen:
                transform.DOMove(new Vector3(transform.position.x, bgPos[3], transform.position.z), 0.5f).SetEase(Ease.InOutSine);

                // Pen matches Rose for the buttons and colliders; only the index-3 array entries
                // differ.
                topCol.enabled = false;
                bottomCol.enabled = false;

                topScrollButton.DOMove(new Vector3(topScrollButton.position.x, -917, topScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);
                bottomScrollButton.DOMove(new Vector3(bottomScrollButton.position.x, 702, bottomScrollButton.position.z), 0.25f).SetEase(Ease.InOutSine);

                topSection.DOLocalMove(new Vector3(0, topPos[3], topSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                midSection.DOLocalMove(new Vector3(0, midPos[3], midSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                botSection.DOLocalMove(new Vector3(0, botPos[3], botSection.localPosition.z), 0.5f).SetEase(Ease.InOutSine);
                break;
        }
    }
}

/*
 * Animates a tutorial hand in one of three modes chosen by Setup: tracing a waypoint path,
 * dragging from a start transform to an end transform, or pulsing in place. The path and drag
 * modes are coroutines that scale the hand in, move it, scale it out, pause and then start
 * themselves again, until Hide or destruction stops them. Update keeps the hand following
 * savedHandStart whenever there is a start but no end. An optional ghost copy rides along as a
 * half-transparent child.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TutorialHand : MonoBehaviour {
    public Transform savedHandStart;
    public Transform savedHandEnd;
    public Vector2[] savedHandPatternWaypoints;
    public float patternTime = 1.0f;
    public Vector3 startHandPos;
    public Vector3 endHandPos;
    private Tween moveHand;
    private Tween scaleUpHand;
    private Tween scaleDownHand;
    private GameObject ghostObj;
    private PathType handPathType;

    // Update is called once per frame
    void Update() {
        // Smooth follow: each frame closes Time.deltaTime * 10 of the gap, about 1/6 of it at 60
        // fps. The hand's own z is kept.
        if (savedHandStart != null && savedHandEnd == null) {
            transform.position = Vector3.Lerp(transform.position, new Vector3(savedHandStart.position.x, savedHandStart.position.y, transform.position.z), Time.deltaTime * 10);
        }
    }

    /// <summary>
    /// pattern wins over drag; with neither, the hand pulses in place. startHandPos and endHandPos
    /// take x and y from the transforms but keep the hand's z.
    /// </summary>
    public void Setup(Transform start, Transform end, Vector2[] patternWaypoints, float handPatternTime, bool drag, bool pattern, GameObject ghost, PathType pathType) {
        if (ghost != null) {
            ghostObj = Instantiate(ghost);
            ghostObj.name = "Ghost";
            ghostObj.transform.SetParent(transform);
            ghostObj.transform.localPosition = new Vector3(0, 0, 5);

            // Strips every component except Transform, MeshFilter, MeshRenderer and tk2dSprite, so
            // the copy only displays. This call skips inactive children, while the alpha pass
            // below includes them.
            Component[] compArray = ghostObj.GetComponentsInChildren<Component>();
            foreach (Component comp in compArray) {
                if (!(comp is Transform) && !(comp is MeshFilter) && !(comp is MeshRenderer) && !(comp is tk2dSprite))
                    Destroy(comp);
            }
            
            foreach (tk2dSprite sprite in ghostObj.GetComponentsInChildren<tk2dSprite>(true)) {
                sprite.color = sprite.color.SetAlpha(0.5f);
            }
        }
        
        handPathType = pathType;

        if (start != null) {
            startHandPos = new Vector3(start.position.x, start.position.y, transform.position.z);
        }

        if (end != null) {
            endHandPos = new Vector3(end.position.x, end.position.y, transform.position.z);
        }

        if (pattern) {
            patternTime = handPatternTime;
            savedHandPatternWaypoints = patternWaypoints;
            StartCoroutine(AnimateHandPattern());
        } else if (drag) {
            savedHandStart = start;
            savedHandEnd = end;
            StartCoroutine(AnimateHandDrag());
        } else {
            savedHandStart = start;
            // The hand grows to full size in 0.25 s. After that delay, the looping tween pulses
            // its scale between 1 and 0.8 until Hide kills it.
            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutCubic);
            transform.DOScale(Vector3.one * 0.8f, 0.5f).SetEase(Ease.InCubic).SetLoops(-1, LoopType.Yoyo).SetDelay(0.25f);
        }
    }

    public void Hide() {
        StopAllCoroutines();
        transform.DOKill();

        // DOKill runs first so that a running pulse or scale tween can't fight the shrink. The
        // object is destroyed once its scale reaches zero.
        transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.OutCubic).OnComplete(DestroyObject);
    }

    private IEnumerator AnimateHandPattern() {
        // Needs at least one waypoint, because index 0 is the start. One cycle takes 0.25 +
        // patternTime + 0.25 + 0.25 s, for example 1.75 s with the default 1.0.
        transform.position = new Vector3(savedHandPatternWaypoints[0].x, savedHandPatternWaypoints[0].y, transform.position.z);
        
        scaleUpHand = transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutCubic);
        yield return scaleUpHand.WaitForCompletion();

        Vector3[] assembledWaypoints = new Vector3[savedHandPatternWaypoints.Length];
        for (int i = 0; i < assembledWaypoints.Length; i++) {
            assembledWaypoints[i] = new Vector3(savedHandPatternWaypoints[i].x, savedHandPatternWaypoints[i].y, transform.position.z);
        }
        
        // The waypoints carry the hand's z so the path stays in its plane. The final argument, 10,
        // is the path resolution.
        moveHand = transform.DOPath(assembledWaypoints, patternTime, handPathType, PathMode.TopDown2D, 10).SetEase(Ease.InOutSine);
        yield return moveHand.WaitForCompletion();
        
        scaleDownHand = transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InCubic);
        yield return scaleDownHand.WaitForCompletion();
        
        yield return new WaitForSeconds(0.25f);
        // Restarts as a new coroutine. This one then ends, so only one loop runs at a time.
        StartCoroutine(AnimateHandPattern());
    }

    private IEnumerator AnimateHandDrag() {
        transform.position = startHandPos;
        
        scaleUpHand = transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutCubic);
        yield return scaleUpHand.WaitForCompletion();

        // Feeds a value from 0 to 1 over 1 s to UpdateHandPos instead of tweening the transform,
        // so the end point can move during the drag.
        moveHand = DOVirtual.Float(0, 1, 1, UpdateHandPos).SetEase(Ease.InOutSine);
        yield return moveHand.WaitForCompletion();
        
        scaleDownHand = transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InCubic);
        yield return scaleDownHand.WaitForCompletion();
        
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(AnimateHandDrag());
    }

    private void UpdateHandPos(float value) {
        // Re-reads the end transform on each tick, so a moving target is followed. startHandPos
        // stays as Setup set it, so at value 0.5 the hand sits halfway between the two points.
        if (savedHandEnd != null) {
            endHandPos = new Vector3(savedHandEnd.position.x, savedHandEnd.position.y, transform.position.z);
        }
        
        transform.position = Vector3.Lerp(startHandPos, endHandPos, value);
    }

    private void DestroyObject() {
        Destroy(gameObject);
    } 
    
    private void OnDestroy() {
        StopAllCoroutines();

        // Kills the stored tweens so they stop with the object.
        scaleUpHand.Kill();
        moveHand.Kill();
        scaleDownHand.Kill();
    }
}

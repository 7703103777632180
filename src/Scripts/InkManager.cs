/*
 * Tracks the remaining ink as a fraction from 1 to 0 and shows it by tweening a mask's height
 * toward 783 as ink is spent; Reset refills it.
 */
using UnityEngine;
using DG.Tweening;

public class InkManager : MonoBehaviour {

  public tk2dUIMask inkMask;
  Tween inkTween;

  float maxMaskSize = 783;
  [HideInInspector]
  public float ink = 1;

	// Use this for initialization
	void Start () {
    Reset();
	}

  void Update() {
  }

  public void Reset() {
    inkTween.Kill();
    inkMask.size = new Vector2(inkMask.size.x, 0);
    ink = 1;
    inkMask.Build();
  }

  /// <summary>
  /// Returns the amount actually drained, capped at the remaining ink; for example, asking for 0.3
  /// with 0.2 left returns 0.2.
  /// </summary>
  public float Drain(float ammount) {
    if (ink < ammount) {
      ammount = ink;
    }
    ink -= ammount;
    inkTween.Kill();
    inkTween = DOTween.To(() => inkMask.size, x => inkMask.size = x, new Vector2(inkMask.size.x, (1 - ink) * maxMaskSize), 0.25f).SetEase(Ease.OutCubic).OnUpdate(BuildPlease);
    return ammount;
  }

  public void BuildPlease(){
    inkMask.Build();
  }

}

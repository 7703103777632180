/*
 * Wraps a FootGradient with a visible flag, so fades happen only on real state changes.
 */
using UnityEngine;
using DG.Tweening;

public class FootPrint : MonoBehaviour
{
	public FootGradient			gradient;
	public bool					visible = true;

	void Awake () {
		gradient = GetComponent<FootGradient>();
	}
	void Start () {}
	void Update () {}

	public void SetVisible(bool vis) {
		visible = vis;
		if (vis) {
			gradient.alpha = 1.0f;
		} else {
			gradient.alpha = 0.0f;
		}
	}

	/// <summary>
	/// The flag flips immediately, so repeated calls while the tween runs do not start new ones.
	/// </summary>
	public void FadeIn() {
		if (!visible) {
			DOTween.To(() => gradient.alpha, x => gradient.alpha = x, 1.0f, 0.25f);
			visible = true;
		}
	}

	public void FadeOut() {
		if(visible) {
			DOTween.To(() => gradient.alpha, x => gradient.alpha = x, 0.0f, 0.25f);
			visible = false;
		}
	}
}

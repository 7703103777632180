using UnityEngine;
using DG.Tweening;

// The round play / confirm button of the games: hidden until animateIn pops it up.
// A play button (one with a stop_icon beside its play_icon) shows its stop look once pressed,
// until OnStopPlaying brings its play look back.
public class BasePlayButton : MonoBehaviour {

	[HideInInspector]
	public bool buttonVisible;

	private tk2dUIItem item;
	private GameObject playIcon;
	private GameObject stopIcon;

	void Awake () {
		item = GetComponent<tk2dUIItem>();
		playIcon = gameObject.FindInChildren("play_icon");
		stopIcon = gameObject.FindInChildren("stop_icon");
		item.OnClick += OnPressed;
		transform.localScale = Vector3.zero;
		OnStopPlaying();
	}

	public void animateIn () {
		buttonVisible = true;
		transform.DOKill();
		transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
	}

	public void animateOut () {
		buttonVisible = false;
		transform.DOKill();
		transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
	}

	public void OnStopPlaying () {
		ShowPlaying(false);
	}

	void OnPressed () {
		if (stopIcon != null) {
			ShowPlaying(!stopIcon.activeSelf);
		}
	}

	void ShowPlaying (bool playing) {
		if (stopIcon == null) return;
		stopIcon.SetActive(playing);
		if (playIcon != null) playIcon.SetActive(!playing);
	}
}

using UnityEngine;
using DG.Tweening;

// A dialog that pops up over the game: its confirm button runs confirmAction, both buttons close it.
// A dialog without buttons (the flat surface warning) is closed by the game.
public class ConfirmDialogBox : MonoBehaviour {
	public delegate void ConfirmAction();

	public tk2dUIItem confirmButton;
	public tk2dUIItem cancelButton;
	public ConfirmAction confirmAction;

	[HideInInspector]
	public bool showing;

	void Awake () {
		transform.localScale = Vector3.zero;
		if (confirmButton != null) confirmButton.OnClick += Confirm;
		if (cancelButton != null) cancelButton.OnClick += animateOut;
	}

	public void animateIn () {
		if (showing) return;
		showing = true;
		transform.DOKill();
		transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
	}

	public void animateOut () {
		if (!showing) return;
		showing = false;
		transform.DOKill();
		transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
	}

	void Confirm () {
		animateOut();
		if (confirmAction != null) {
			confirmAction();
		}
	}
}

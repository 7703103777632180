/*
 * Shrinks the button to 0.9 on press and springs it back to 1 over 0.25 s on release. Handlers are
 * added in OnEnable and removed in OnDisable, so re-enabling never doubles them, and killing t
 * first stops a scale-back from overriding a new press.
 */
using DG.Tweening;
using UnityEngine;

public class standardButtonAnimation : MonoBehaviour {

	public bool enablePush = false;
	tk2dUIItem item;
	Tween t;

	void OnEnable()
	{
		if(item == null)
			item = GetComponent<tk2dUIItem>();

		item.OnDown += onDown;
		item.OnUp += onUp;
	}

	void OnDisable()
	{
		item.OnDown -= onDown;
		item.OnUp -= onUp;
	}

	void onDown()
	{
		t.Kill();
		transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
	}

	void onUp()
	{
		t.Kill();
		t=transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
	}
}

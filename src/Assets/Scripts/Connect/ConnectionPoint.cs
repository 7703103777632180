/*
 * Replaces a connection point with a slot of the same shape. TransitionToSlot spawns the slot
 * offset −5 on z at zero scale, then shrinks the point and grows the slot after the shrink. It
 * destroys the point after 0.5 s but returns the slot's ConnectionSlot at once.
 */
using UnityEngine;
using DG.Tweening;

public class ConnectionPoint : MonoBehaviour
{
	public GameObject roundSlotPrefab;
	public GameObject hexSlotPrefab;
	GameObject slot;
	public CommandShape shape;
	void Start ()
	{
	}

	void Update ()
	{
	}

	public ConnectionSlot TransitionToSlot ()
	{
		if (shape == CommandShape.round) {
			slot = Instantiate (roundSlotPrefab);
		} else {
			slot = Instantiate (hexSlotPrefab);
		}
		
		slot.transform.position = transform.position + new Vector3 (0f, 0f, -5f);
		slot.transform.localScale = Vector3.zero;
		transform.DOScale (Vector3.zero, 0.25f).SetEase (Ease.InBack).OnComplete (() => {
			
			slot.transform.DOScale (Vector3.one, 0.25f).SetEase (Ease.OutBack);
		});
		Destroy (gameObject, 0.5f);
		return slot.GetComponent<ConnectionSlot> ();
	}
}

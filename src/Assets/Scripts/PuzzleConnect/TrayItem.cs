/*
 * A tray command that the player drags onto a ConnectionSlot. A press records the grab offset and
 * lifts the item by lowering its local z; Update then follows the pointer. On release, slots whose
 * collider contains the item are tried in turn, and the first to accept ends the drag with the
 * item snapping home and popping in from zero scale. If none accepts, the item tweens back to its
 * start position.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TrayItem : MonoBehaviour
{
	public CommandShape	shape;
	public CommandType	type;

	tk2dUIItem			item;

	Vector3				startPosition;
	bool				mouseDown;

	Vector2				mouseDownOffset;

	Tween				returnTween;

	Camera				mainCamera;

	void Awake()
	{
		item = GetComponent<tk2dUIItem>();

		item.OnDown += OnDown;
		item.OnRelease += OnRelease;
	}

	void Start()
	{
		// Captured once, in local space, as the home position for both success and failure.
		startPosition = transform.localPosition;

		mainCamera = GameObject.Find("MainCamera").GetComponent<Camera>();
	}

	void Update()
	{
		if (mouseDown)
		{
			UpdateDrag();
		}
	}

	void UpdateDrag()
	{
		Vector2 toMouse = mainCamera.ScreenToWorldPoint(Input.mousePosition);

		transform.position = new Vector3(toMouse.x, toMouse.y, transform.position.z) + new Vector3(mouseDownOffset.x, mouseDownOffset.y, 0.0f);
	}

	void OnDown()
	{
		CuriousSound.instance.PlaySound("pick-up-object", 1.0f, 1.0f);

		// Stops any return tween still running so it does not pull the item away mid-drag.
		returnTween.Kill();
		mouseDown = true;

		Vector2 toMouse = mainCamera.ScreenToWorldPoint(Input.mousePosition);

		// Keeping this offset stops the item from jumping so its centre sits under the pointer.
		mouseDownOffset = new Vector2(transform.position.x, transform.position.y) - toMouse;

		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z - 2);
	}

	void OnRelease()
	{
		mouseDown = false;

		List<ConnectionSlot> slots = new List<ConnectionSlot>(GameObject.FindObjectsOfType<ConnectionSlot>());
		foreach (ConnectionSlot cs in slots)
		{
			if (cs.GetComponent<Collider2D>().OverlapPoint(new Vector2(transform.position.x, transform.position.y)))
			{
				// A slot that refuses, because of a shape mismatch or disabled assignment, lets
				// the loop try other overlapping slots.
				if (cs.assignCommand(shape, type))
				{
					// success
					transform.localPosition = startPosition;
					transform.localScale = Vector3.zero;
					transform.DOScale(Vector3.one, 0.25f);
					CuriousSound.instance.PlaySound("place-object", 1.0f, 1.0f);
					return;
				}
			}
		}

		// failed			
		CuriousSound.instance.PlaySound("drop-object", 1.0f, 1.0f);

		// The tween keeps the lifted z, and the completion callback restores the original z.
		returnTween = transform.DOLocalMove(new Vector3(startPosition.x, startPosition.y, transform.localPosition.z), 0.25f).OnComplete(delegate
		{
			transform.localPosition = startPosition;
		});
		transform.DOScale(Vector3.one, 0.25f);
	}
}

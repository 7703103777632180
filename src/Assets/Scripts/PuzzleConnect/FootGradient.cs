/*
 * Tints a footprint sprite between color2 and color1 by its world height and scales the tint's
 * alpha by alpha; the setter repaints only when the value changes.
 */
using UnityEngine;

public class FootGradient : MonoBehaviour
{
	public Color	color1;
	public Color	color2;

	private tk2dSprite	sprite;

	private float _alpha = 1.0f;

	public float alpha {
		get { return _alpha; }
		set {
			if (_alpha == value)
				return;
			_alpha = value;
			UpdateColor();
		}
	}

	void Awake () {
		sprite = GetComponent<tk2dSprite>();
	}

	void Start()
	{
		UpdateColor();
	}

	void Update () {}

	void UpdateColor() {
		// y = −300 gives color2, y = 300 gives color1 and y = 0 gives the midpoint; heights
		// outside that range are clamped.
		float fade = (transform.position.y + 300.0f) / 600.0f;
		fade = Mathf.Max(0.0f, Mathf.Min(1.0f, fade));
		Color fadeColor = color2 + (color1 - color2) * fade;
		fadeColor.a *= alpha;
		sprite.color = fadeColor;
	}
}

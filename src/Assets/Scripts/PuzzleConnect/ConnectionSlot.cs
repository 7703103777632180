/*
 * Shows one command slot that accepts a dragged command only when assignment is enabled and the
 * shapes match, then displays the icon for that command and notifies a listener. It also drives a
 * glow overlay through three kinds of fade and can shrink itself away. Start caches the icon
 * sprite and the glow sprite and makes the glow transparent, so it must run before any assign or
 * glow call.
 */
using UnityEngine;
using DG.Tweening;

public class ConnectionSlot : MonoBehaviour
{
	public delegate void AssignedCallback();

	public bool assigned;

	public CommandType		type;
	public CommandShape		shape;

	private GameObject		icon;
	private tk2dSprite		sprite;

	public AssignedCallback	assignedCallback;

	public Transform glow;
	private tk2dSprite glowSprite;
	/// <summary>
	/// Holds the current glow opacity for makeGlow's tweens, which read their starting value from
	/// it and write each step back to it.
	/// </summary>
	private float glowAlpha = 0.0f;
	private Tween glowTween;
	public bool glowVisible;
	[HideInInspector] public bool glowing;
	private bool currentlyGlowing;

	/// <summary>
	/// When false, every assignCommand call is rejected, whatever the shape.
	/// </summary>
	public bool canAssign = true;

	void Start()
	{
		icon = transform.Find("icon").gameObject;
		sprite = icon.GetComponent<tk2dSprite>();
		glowSprite = glow.GetComponent<tk2dSprite>();
		glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, 0.0f);
	}

	void Update()
	{
	}

	/// <summary>
	/// Returns false and changes nothing when assignment is disabled or the shape differs.
	/// Otherwise it replaces any earlier assignment, so a slot can be reassigned. The icon sprite
	/// is chosen from the type, and a type missing from the switch keeps the previous sprite. The
	/// callback runs only after the icon is shown.
	/// </summary>
	public bool assignCommand(CommandShape newShape, CommandType newType)
	{
		if (!canAssign) {
			return false;
		}
		if (newShape != shape)
		{
			return false;
		}

		assigned = true;
		type = newType;

		switch (type)
		{
		case CommandType.ArmsDown:
			sprite.SetSprite("block-dance-0");
			break;
		case CommandType.ArmsOut:
			sprite.SetSprite("block-dance-4");
			break;
		case CommandType.ArmsForward:
			sprite.SetSprite("block-dance-24");
			break;
		case CommandType.LeftArmOut:
			sprite.SetSprite("block-dance-8");
			break;
		case CommandType.LeftArmUp:
			sprite.SetSprite("block-dance-12");
			break;
		case CommandType.ArmsUp:
			sprite.SetSprite("block-dance-20");
			break;
		case CommandType.LeftArmDown:
			sprite.SetSprite("block-dance-16");
			break;
		case CommandType.CounterFull:
			sprite.SetSprite("block-spin-360cc");
			break;
		case CommandType.ClockwiseFull:
			sprite.SetSprite("block-spin-360cw");
			break;
		case CommandType.CounterHalf:
			sprite.SetSprite("block-spin-180cc");
			break;
		case CommandType.ClockwiseHalf:
			sprite.SetSprite("block-spin-180cw");
			break;
		}

		icon.SetActive(true);

		if (assignedCallback != null)
		{
			assignedCallback();
		}

		return true;
	}

	/// <summary>
	/// Plays a single pulse. Alpha is reset to 0, rises to 1 over fadeIn seconds, then a chained
	/// tween lowers it to 0 over fadeOut seconds and hides the glow object. These tweens are not
	/// stored in glowTween, so fadeGlowIn and fadeGlowOut do not stop them.
	/// </summary>
	public void makeGlow(float fadeIn, float fadeOut)
	{
		// fadeIn
		glow.gameObject.SetActive(true);
		glowAlpha = 0.0f;
		glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, glowAlpha);
		DOTween.To(new DG.Tweening.Core.DOGetter<float>(() => glowAlpha), x => 
		{
			glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, x);
			glowAlpha = x;
		}, 1.0f, fadeIn).OnComplete(delegate {

			// fadeOut

			DOTween.To(new DG.Tweening.Core.DOGetter<float>(() => glowAlpha), x => 
			{
				glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, x);
				glowAlpha = x;
			}, 0.0f, fadeOut).OnComplete(delegate {
				glow.gameObject.SetActive(false);
			});
		});
	}

	/// <summary>
	/// Kills the running persistent fade and tweens alpha up from its current value, so reversing a
	/// fade partway through continues smoothly.
	/// </summary>
	public void fadeGlowIn(float fadeDuration = 1.0f) {
		glowVisible = true;
		glow.gameObject.SetActive(true);
		glowTween.Kill();
		glowTween = DOTween.To(()=> glowSprite.color.a, x =>  { glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, x);}, 1f, fadeDuration);
	}

	/// <summary>
	/// The glow object is hidden only when this fade completes. If the fade is killed first, for
	/// example by fadeGlowIn, the object stays active.
	/// </summary>
	public void fadeGlowOut(float fadeDuration = 1.0f) {
		glowVisible = false;
		glowTween.Kill();
		glowTween = DOTween.To(()=> glowSprite.color.a, x =>  { glowSprite.color = new Color(glowSprite.color.r, glowSprite.color.g, glowSprite.color.b, x);}, 0f, fadeDuration).OnComplete(delegate {
			glow.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Hides the glow at once, then scales the slot uniformly to zero over 0.25 s with a back-in
	/// ease.
	/// </summary>
	public void animateOut() {
		glow.gameObject.SetActive(false);
		DOTween.To(()=> transform.localScale.x, x =>  { transform.localScale = new Vector3(x, x, x);}, 0f, 0.25f).SetEase(Ease.InBack);
	}
}

/*
 * Builds an interactive connect-the-dots drawing on a Bezier curve. Setup places numbered dots at
 * the curve's points and spaces footprints and sparkles along its length. The player drags from
 * the dot at currentSection toward the next dot, and footprints fade in in proportion to how far
 * along that curve segment the pointer lies. Finishing the last section turns every dot into a
 * ConnectionSlot, alternating hex and round shapes. It then switches the tray, fires
 * onDrawingComplete, logs an analytics event and shows a tutorial. currentSection indexes both the
 * dots list and the curve segments.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class FeetPath : MonoBehaviour
{

	public BezierCurve			curve;
	[HideInInspector]
	public List<FootPrint>		footPrints;
	public bool					closed = true;

	public float				distancePerStep = 50;
	public float				offsetFromCenter = 10;

	List<GameObject>			dots;

	public GameObject			foot;
	public GameObject			dot;
	
	public GameObject			sparklesPrefab;
	ParticleFade[]				sparkles; 

	/// <summary>
	/// Largest perpendicular distance, in world units, that the pointer may stray from the line
	/// between the current and next dot before the stroke is cancelled.
	/// </summary>
	public float 				liniency = 225;

	int							currentSection;

	CircleCollider2D			drawDestinationCollider;

	bool						drawing;
	Camera						mainCam;

	public TrayScroll			tray;

	public List<ConnectionSlot>	slots;

	public delegate void OnDrawingComplete();
	public OnDrawingComplete	onDrawingComplete;

	public static FeetPath		instance;
	private Tween TweenSFXMagic;

	/// <summary>
	/// Set on a closed path once the final dot is reached; the next mouse release then finishes the
	/// drawing.
	/// </summary>
	private bool hitSecondToLast;

	void Awake () {
		instance = this;
	}

	/// <summary>
	/// The curve must be fetched first, because GenerateDots and GenerateFootPath both read it.
	/// </summary>
	public void Setup () {
		curve = GetComponent<BezierCurve>();

		GenerateDots();

		GenerateFootPath();

		mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();

		if (SaveManager.LoadedConnectDrawing == "chip") {
			TutorialData tutData = new TutorialData("tut-connect-1");

			tutData.showFade = true;
			tutData.useGeneralClicker = true;
			tutData.autoDismiss = true;
			tutData.showCharacter = true;
			tutData.anchor = TutorialData.TutorialAnchor.LowerLeft;
			tutData.character = TutorialData.TutorialCharacter.MrsPotts;

			tutData.belleResponse = true;
			tutData.belleResponsePhrase = new BLEToyAudioPhrase[] { BLEToyAudioPhrase.eP720 };

			TutorialManager.instance.ShowTutorial(tutData);
		}
	}

	void GenerateFootPath() {
		GameObject footContainer = new GameObject("FootContainer");
		footContainer.transform.SetParent(transform);
		footContainer.transform.localPosition = Vector3.zero;

		footPrints = new List<FootPrint>();

		// The step is the fraction of the curve per footprint. For example, a length of 1000 with
		// 50 per step gives 0.05, so about 20 footprints are placed at 0, 0.05, … 0.95.
		float step = distancePerStep / curve.totalLength;
		float stepCount = curve.totalLength / distancePerStep;

		int curCount = 0;
		float curDistance = 0;
		while (curDistance < 1.0f) {
			GameObject newFoot = GameObject.Instantiate(foot);
			newFoot.transform.parent = footContainer.transform;
			newFoot.transform.localScale = Vector3.one;
			curve.PlotObject (newFoot, curDistance, true);

			float angle = Vector3.Angle(newFoot.transform.forward, newFoot.transform.right);
			Vector3 perpendicular = Vector3.Cross(newFoot.transform.forward, newFoot.transform.right);
			newFoot.transform.Rotate(perpendicular, -angle);
			angle = Vector3.Angle(newFoot.transform.forward, Vector3.forward);
			newFoot.transform.Rotate(Vector3.right, angle);

			// Alternate footprints are flipped, moved to the opposite side of the curve and tilted
			// −7° instead of +7°, which makes them read as left and right steps.
			if (curCount % 2 == 1) {
				tk2dSprite sprite = newFoot.GetComponent<tk2dSprite>();
				sprite.FlipY = true;
				newFoot.transform.Translate(-Vector3.up * offsetFromCenter);
				newFoot.transform.rotation *= Quaternion.AngleAxis(-7, Vector3.forward);
			} else {
				newFoot.transform.Translate(Vector3.up * offsetFromCenter);
				newFoot.transform.rotation *= Quaternion.AngleAxis(7, Vector3.forward);
			}

			FootPrint fp = newFoot.GetComponent<FootPrint>();
			footPrints.Add(fp);

			fp.SetVisible(false);

			curCount++;
			curDistance += step;
		}

		GameObject sparkleContainer = new GameObject("SparkleContainer");
		sparkleContainer.transform.SetParent(transform);
		sparkleContainer.transform.localPosition = Vector3.zero;

		// Sparkles are spaced one per 100 units. A curve of length 1000 gives step 0.1 and 10
		// sparkles at 0, 0.1, … 0.9; a curve shorter than 100 gives none.
		step = 100.0f / curve.totalLength;
		int total = (int)(1.0f / step);
		sparkles = new ParticleFade[total];
		for(int i = 0; i < sparkles.Length; i++) {
			sparkles[i] = GameObject.Instantiate(sparklesPrefab).GetComponent<ParticleFade>();
			sparkles[i].transform.SetParent(sparkleContainer.transform);
			curve.PlotObject(sparkles[i].transform, (float) i / (float) sparkles.Length);
			sparkles[i].gameObject.SetActive(false);
		}
	}

	void Update () {
		if (drawing) {
			DrawUpdate();
		}

		// On closed paths, reaching the final dot only arms completion; the drawing finishes when
		// the button is released.
		if (hitSecondToLast && Input.GetMouseButtonUp(0)) {
			FinishDrawing();
			hitSecondToLast = false;
		}
	}

	/// <summary>
	/// progress is a fraction of the whole curve. With 20 footprints and progress 0.5, indexes 0–9
	/// fade in and the rest fade out. FootPrint ignores repeated calls in the same direction, so
	/// calling this every frame is fine for footprints.
	/// </summary>
	public void setDrawProgress(float progress) {
		for (int i = 0; i < footPrints.Count; i++) {
			if (((float)i / (float)footPrints.Count) < progress) {
				footPrints[i].FadeIn();
			} else {
				footPrints[i].FadeOut();
			}
		}
		for (int i = 0; i < sparkles.Length; i++) {
			if (((float)i / (float)sparkles.Length) < progress) {
				sparkles[i].gameObject.SetActive(true);
				sparkles[i].fadeIn(0.25f, 1.0f);
			} else {
				sparkles[i].fadeOut(0.25f);
			}
		}
	}

	/// <summary>
	/// Turns a section plus its local progress into a fraction of the whole curve. With segments of
	/// 200, 300 and 500 (total 1000), section 1 at 0.5 gives (200 + 150) / 1000 = 0.35. A section
	/// beyond the segment array is ignored.
	/// </summary>
	public void setDrawProgress(int section, float progress) {
		if (section >= curve.segmentLength.Length) {
			return;
		}
		float newProgress = 0;
		for(int i = 0; i < section; i++) {
			newProgress += curve.segmentLength[i];
		}
		newProgress += progress * curve.segmentLength[section];
		newProgress /= curve.totalLength;

		setDrawProgress(newProgress);
	}

	/// <summary>
	/// Unlike setDrawProgress, this divides by Count − 1. Each lit sparkle also schedules a delayed
	/// fade-out, so sparkles trail behind the progress point.
	/// </summary>
	public void setPlayProgress(float progress) {
		for (int i = 0; i < footPrints.Count; i++) {
			if (((float)i / (float)(footPrints.Count - 1)) < progress) {
				footPrints[i].FadeIn();
			} else {
				footPrints[i].FadeOut();
			}
		}
		for (int i = 0; i < sparkles.Length; i++) {
			if (((float)i / (float)sparkles.Length) < progress) {
				sparkles[i].gameObject.SetActive(true);
				sparkles[i].fadeIn(0.25f, 1.0f);
				sparkles[i].StartCoroutine(sparkles[i].delayedFadeOut(1.5f, 1.0f));
			} else {
				sparkles[i].fadeOut(0.25f);
			}
		}
	}

	/// <summary>
	/// Only a press on the dot at currentSection starts a stroke, and the first dot's fill grows
	/// when the drawing begins there.
	/// </summary>
	void StartDrawing (tk2dUIItem item) {
		int itemIndex = dots.IndexOf(item.gameObject);
		if (currentSection == itemIndex) {
			drawing = true;

			if (itemIndex == 0) {
				Transform circle = dots[0].transform.Find("fill");
				circle.DOScale(Vector3.one, 0.25f);
			}
		}

		if (drawing) {
			CuriousSound.instance.PlaySoundLooping("connect-dots-magic-loop", CuriousSoundSFX.Connect, 0, 0f, 1f);

			if (Random.Range(0,2) == 0) 
				{
					CuriousSound.instance.PlaySound("connect-dots-connect-1", CuriousSoundSFX.Connect, 1.0f, 1.0f);
				} else {
					CuriousSound.instance.PlaySound("connect-dots-connect-2", CuriousSoundSFX.Connect, 1.0f, 1.0f);
				}

			TweenSFXMagic.Kill();
			// Killing the previous volume tween stops start and stop fades from fighting over the
			// loop volume.
			TweenSFXMagic = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume("connect-dots-magic-loop", CuriousSoundSFX.Connect), x => CuriousSound.instance.SetSoundLoopingVolume("connect-dots-magic-loop", CuriousSoundSFX.Connect, x), 1.0f, 0.25f);
		}
	}

	void StopDrawing () {
		TweenSFXMagic.Kill();
		// Fades the loop out and then stops it. Resetting the current section to 0 hides only the
		// unfinished stroke; footprints of completed sections stay lit.
		TweenSFXMagic = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume("connect-dots-magic-loop", CuriousSoundSFX.Connect), x => CuriousSound.instance.SetSoundLoopingVolume("connect-dots-magic-loop", CuriousSoundSFX.Connect, x), 0.0f, 0.25f).OnComplete(delegate { CuriousSound.instance.StopSoundLooping("connect-dots-magic-loop", CuriousSoundSFX.Connect); });

		drawing = false;
		setDrawProgress(currentSection, 0.0f);
	}

	/// <summary>
	/// Unsubscribes every dot so no new stroke can begin. Each dot is then converted to a slot;
	/// because ind starts at 1, the first dot becomes hex, the second round, and so on alternately.
	/// dots is cleared afterwards, so the drawing code must not run again.
	/// </summary>
	void FinishDrawing() {
		for(int i = 0; i < dots.Count; i++) {
			tk2dUIItem item = dots[i].GetComponent<tk2dUIItem>();
			item.OnDownUIItem -= StartDrawing;
		}

		StopDrawing();

		setDrawProgress(1.0f);

		int ind = 1;

		slots = new List<ConnectionSlot>();
		for(int i = 0; i < dots.Count; i++) {
			ConnectionPoint point = dots[i].GetComponent<ConnectionPoint>();
			if ((ind++) % 2 == 0 ) {
				point.shape = CommandShape.round;
			} else {
				point.shape = CommandShape.hex;
			}
			slots.Add(point.TransitionToSlot());
			slots[i].transform.SetParent(transform);
		}
		dots = null;

		tray.state = TrayScroll.State.TopIcons;

		for(int i = 0; i < sparkles.Length; i++) {
			sparkles[i].fadeOut(0.5f);
		}

		if (onDrawingComplete != null) {
			onDrawingComplete();
		}
			
		string code = "Connect the Dots - Connected All Dots";
		Dictionary<string, string> tags = new Dictionary<string, string>();
		tags.Add("Drawing", SaveManager.LoadedConnectDrawing);
		AnalyticsManager.TagEvent(code, tags);

		StartCoroutine(dragGemsOutTutorial());
	}

	IEnumerator dragGemsOutTutorial() {
		yield return new WaitForSeconds(1.0f);

		TutorialData tutData = new TutorialData("tut-connect-end-1");
		tutData.useVideo = true;
		tutData.videoName = "tutorial-2.6";

		TutorialManager.instance.ShowTutorial(tutData);
	}

	/// <summary>
	/// point is the pointer relative to the current dot, and normal points to the next dot.
	/// sin(angle)·|point| is the sideways distance and cos(angle)·|point| the distance along the
	/// segment. For example, a pointer 100 along and 30 sideways on a 200-unit segment passes the
	/// 225 limit check and gives progress 0.5.
	/// </summary>
	void DrawUpdate() {
		if (Input.GetMouseButtonUp(0)) {
			StopDrawing();
		} else {
			int nextSection = currentSection + 1;
			// On a closed path the last dot's target wraps to dot 0.
			if (nextSection >= dots.Count) 
				nextSection = 0;

			Vector3 mousePosWorld = mainCam.ScreenToWorldPoint(Input.mousePosition);
			// Matching z keeps both vectors in the plane of the dots, so the angle ignores depth.
			mousePosWorld.z = dots[currentSection].transform.position.z;

			Vector3 normal = dots[nextSection].transform.position - dots[currentSection].transform.position;
			Vector3 point = mousePosWorld - dots[currentSection].transform.position;

			float angle = Vector3.Angle(normal, point) * Mathf.Deg2Rad;
			float distLiniency = Mathf.Sin(angle) * point.magnitude;

			if (distLiniency > liniency) {
				StopDrawing();
				return;
			}

			float distanceFromStart;

			// A pointer behind the start dot gives zero progress, and the stroke ends if it strays
			// more than 150 units away.
			if (angle >= Mathf.PI / 2.0f) {
				distanceFromStart = 0;
				float distanceAlong = point.magnitude;

				if (distanceAlong > 150) {
					StopDrawing();
				}
			} else {
				distanceFromStart = Mathf.Cos(angle) * point.magnitude;
			}

			// Progress is normalised by the curve segment's length, so going more than 10% past it
			// cancels the stroke.
			distanceFromStart /= curve.segmentLength[currentSection];

			if (distanceFromStart > 1.1) {
				StopDrawing();
				setDrawProgress(currentSection, 0.0f);
				return;
			}

			setDrawProgress(currentSection, distanceFromStart);

			// Entering the next dot's collider advances to the following section.
			if (drawDestinationCollider.OverlapPoint(new Vector2(mousePosWorld.x, mousePosWorld.y))) {
				selectNextSection();
			}
		}
	}

	/// <summary>
	/// Example for a closed path with 5 dots (last = 4): reaching index 4 sets hitSecondToLast and
	/// waits. Touching dot 0 then makes currentSection 5, which is above 4, and finishes at once.
	/// On an open path, reaching the last index finishes immediately.
	/// </summary>
	void selectNextSection() {
		if (Random.Range(0,2) == 0) 
		{
			CuriousSound.instance.PlaySound("connect-dots-connect-1", CuriousSoundSFX.Connect, 1.0f, 1.0f);
		} else {
			CuriousSound.instance.PlaySound("connect-dots-connect-2", CuriousSoundSFX.Connect, 1.0f, 1.0f);
		}


		currentSection++;

		int last = dots.Count - 1;

		if (closed) {
			if (currentSection > last) {
				hitSecondToLast = false;
				FinishDrawing();
				return;
			} else if (currentSection >= last) {
				hitSecondToLast = true;
			}
		} else {
			if (currentSection >= last) {
				FinishDrawing();
				return;
			}
		}

		if (currentSection + 1 >= dots.Count) {
			drawDestinationCollider = dots[0].GetComponent<CircleCollider2D>();
		} else {
			drawDestinationCollider = dots[currentSection + 1].GetComponent<CircleCollider2D>();
		}

		Transform circle = dots[currentSection].transform.Find("fill");
		circle.DOScale(Vector3.one, 0.25f);
	}

	/// <summary>
	/// A closed curve gets one dot fewer than it has points; an open curve gets one per point. Dots
	/// sit one unit along −forward from their points and are labelled from 1. At least two dots are
	/// needed, because dots[1] is read.
	/// </summary>
	void GenerateDots () {
		dots = new List<GameObject>();

		int totalDots = curve.pointArray.Length - 1;
		if (!closed) {
			totalDots = curve.pointArray.Length;
		}
		for(int i = 0; i < totalDots; i++) {
			GameObject newDot = GameObject.Instantiate(dot);
			newDot.name = "ConnectionDot" + i;
			newDot.transform.position = curve.pointArray[i].transform.position - Vector3.forward;
			newDot.transform.localScale = Vector3.one;
			newDot.transform.parent = transform;

			UnityEngine.UI.Text text = newDot.GetComponentInChildren<UnityEngine.UI.Text>();
			text.text = (i + 1).ToString();

			dots.Add(newDot);
		}

		for(int i = 0; i < dots.Count; i++) {
			tk2dUIItem item = dots[i].GetComponent<tk2dUIItem>();
			item.OnDownUIItem += StartDrawing;
		}
		drawDestinationCollider = dots[1].GetComponent<CircleCollider2D>();
	}

	/// <summary>
	/// Relies on slots having been built by FinishDrawing.
	/// </summary>
	public void fadeOutPath() {
		for (int i = 0; i < footPrints.Count; i++) {
			footPrints[i].FadeOut();
		}
		for(int i = 0; i < slots.Count; i++) {
			slots[i].animateOut();
		}
		for(int i = 0; i < sparkles.Length; i++) {
			sparkles[i].fadeOut(0.25f);
		}
	}
}

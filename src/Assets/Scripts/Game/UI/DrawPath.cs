/*
 * Turns a press-and-drag on a bounded area into a path of snapped points, drawn as two splines
 * with a sparkle at each point, while ink drains by the length drawn. A press (OnDown) resets ink
 * and the line and sets the drawing flag. Each frame, Update clamps the cursor to the collider
 * rectangle, feeds it to AddPointToLine and refreshes the splines, until the button is released or
 * ink runs out. AddPointToLine never stores the cursor itself: it picks the next point from the
 * current heading and a few fixed turn sizes. It also records one wheelSteps list per segment in
 * stepList, so points and stepList stay paired segment by segment. The looping draw sound's volume
 * is faded in on press and out on stop.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;
using Prime31;
using Dreamteck.Splines;

public class DrawPath : MonoBehaviour {
	public delegate void OnStartDraw();

	public InkManager inkManager;
	public BasePlayButton confirmButton;

	/// <summary>
	/// Resolved in Start only if it has not already been set.
	/// </summary>
	private Camera cam;

	[System.NonSerialized]
	public List<Vector3> points;
	private List<Vector3> leftWheelPoints;
	private List<Vector3> rightWheelPoints;

	/// <summary>
	/// One wheelSteps list per segment; entry i describes the move from points[i] to points[i+1].
	/// </summary>
	public List<List<wheelSteps>> stepList;

	private tk2dUIItem item;
	private bool drawing;
	/// <summary>
	/// Heading of the path, set to Vector3.down at the first point and rotated by each turning
	/// segment; the angle to the cursor is measured against it.
	/// </summary>
	private Vector3 facingDirection;

	public RageSpline drawingSpline;

	private enum AxisToKeep{
		none,x,y
	}

	public float scale = 2f;
	private float axleLength = 94.5f;
	/// <summary>
	/// Base step length; a straight segment spans two steps times scale, e.g. 24.34 * 2 * 2 = 97.36
	/// units at the default scale, which is also the cursor distance needed before a new point is
	/// added.
	/// </summary>
	private float realWorldStepDistance = 24.34f;

	public SplineComputer splineComp;
	public SplineComputer splineComp_glow;
	private Spline spline;
	private Spline spline_glow;

	public OnStartDraw onStartDraw;

	private BoxCollider2D col;

	public bool enableDraw = true;

	void Awake(){
		item = GetComponent<tk2dUIItem> ();
		item.OnDown += OnDown;
		col = GetComponent<BoxCollider2D> ();

		// Collider width is tied to the lower-right anchor: twice its x minus 900, e.g. anchor x
		// 1000 gives width 1100; the height is kept.
		Transform lowerRight = GameObject.Find("Anchor (LowerRight)").transform;
		col.size = new Vector2 (lowerRight.position.x * 2 - 900, col.size.y);
	}

	void Start () {
		if(cam == null){
			cam = GameObject.Find ("MainCamera").GetComponent<Camera>();
		}

		points = null;

		spline = new Spline (Spline.Type.BSpline, 0.75f);
		spline_glow = new Spline (Spline.Type.BSpline, 0.25f);

		// Sparkles persist across clears and are repositioned by UpdateLine; nothing here removes
		// them, so this pool only grows.
		sparkles = new List<Transform> ();
	}

	void Update () {
		if(drawing){
			if(Input.GetMouseButtonUp(0)){
				stopDrawing();
			}else{
				// The cursor is converted to world space, offset 10 along z and clamped into the
				// collider rectangle before it can become a point.
				AddPointToLine(closestPointOnBounds(cam.ScreenToWorldPoint(Input.mousePosition) + new Vector3(0,0,10)));
				UpdateLine();
			}
		}
	}

	void OnDown(){
		// onStartDraw fires on every press, even when drawing is disabled just below.
		if (onStartDraw != null) {
			onStartDraw ();
		}

		if (!enableDraw) {
			return;
		}

		CuriousSound.instance.PlaySoundLooping ("free-draw-draw", CuriousSoundSFX.Draw, 0f, 0f, 1f);
		TweenSFXMagic.Kill ();
		// Any running volume fade is killed first so only one fade drives the loop's volume; the
		// volume then ramps to 1 over 0.25 s.
		TweenSFXMagic = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw), x => { CuriousSound.instance.SetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw, x);}, 1f, 0.25f);

		drawing = true;
		// Ink and line are reset before the first point is placed, and UpdateLine(true) forces a
		// full spline rebuild.
		inkManager.Reset ();
		clearLine();

		AddPointToLine (closestPointOnBounds(cam.ScreenToWorldPoint (Input.mousePosition) + new Vector3 (0, 0, 10)));
		UpdateLine (true);
	}

	Tween TweenSFXMagic;

	void stopDrawing(){
		drawing = false;

		TweenSFXMagic.Kill ();
		// Fades the looping sound to 0 over 0.25 s; the drawn path stays in points.
		TweenSFXMagic = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw), x => { CuriousSound.instance.SetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw, x);}, 0f, 0.25f);
	}

	public void clearLine(){
		confirmButton.animateOut ();
		points = new List<Vector3> ();
		rightWheelPoints = new List<Vector3> ();
		leftWheelPoints = new List<Vector3> ();
		stepList = new List<List<wheelSteps>> ();

		// Sparkles are parked at y 2000 rather than destroyed, so UpdateLine can reuse them for
		// the next path.
		for (int i = 0; i < sparkles.Count; i++) {
			sparkles [i].position = new Vector3 (0, 2000, 0);
		}

		UpdateLine (true);
	}

	/// <summary>
	/// Clamps in the object's local space so the rectangle follows the collider offset and the
	/// transform; e.g. width 1100 with offset 0 limits local x to -550..550, and z passes through
	/// unchanged.
	/// </summary>
	private Vector3 closestPointOnBounds(Vector3 point){
		Vector3 returnPoint = point;

		Vector3 localPos = transform.InverseTransformPoint (returnPoint);

		localPos.x = Mathf.Min(localPos.x, col.size.x / 2 + col.offset.x);
		localPos.x = Mathf.Max(localPos.x, -col.size.x / 2 + col.offset.x);

		localPos.y = Mathf.Min(localPos.y, col.size.y / 2 + col.offset.y);
		localPos.y = Mathf.Max(localPos.y, -col.size.y / 2 + col.offset.y);

		returnPoint = transform.TransformPoint (localPos);

		return returnPoint;
	}

	private void AddPointToLine(Vector3 point){
		// A point is accepted only when none exists or the target is farther than one straight
		// segment (97.36 at scale 2); closer targets only move the spline's trailing point.
		if (points.Count < 1 || Vector3.Distance (points[points.Count-1], point) > realWorldStepDistance * 2 * scale) {
			playEncouragementVO ();
			if (points.Count == 0) {
				points.Add (point);
				facingDirection = Vector3.down;
			} else {
				Vector3 lastPoint = points [points.Count - 1];
				// The cross product's z sign separates left from right turns, and its direction
				// serves as the rotation axis.
				Vector3 axisOfRotation = Vector3.Cross (facingDirection, point-lastPoint);
				float angle = Vector3.Angle (facingDirection, point - points[points.Count-1]);

				List<wheelSteps> steps = new List<wheelSteps>();
				// The turn is quantized by the angle between heading and target: under 14° keeps
				// the heading and advances one full segment; under 35° and under 65° rotate by
				// 14.76° or 44.28° with fixed lengths; anything wider rotates in multiples of
				// 29.51°.
				if(angle < 14){
					steps.Add (new wheelSteps (1, 1, 0));
					steps.Add (new wheelSteps (1, 1, 0));
					points.Add (lastPoint + facingDirection.normalized * realWorldStepDistance * scale *2);
				}else if(angle < 35){
					// testDirection returns 1 when the target lies counterclockwise of the
					// heading, which picks which of the mirrored step triples is recorded.
					if (testDirection (point, lastPoint, lastPoint + facingDirection) > 0) {
						steps.Add (new wheelSteps (2, 1, 0));
					} else {
						steps.Add (new wheelSteps (1, 2, 0));
					}

					Quaternion q = Quaternion.AngleAxis (14.76f, axisOfRotation);
					Vector3 dirVector = q * (facingDirection.normalized * 36.41f * scale);

					points.Add (lastPoint + dirVector);
					facingDirection = q*facingDirection;
				}else if(angle < 65){
					if (testDirection (point, lastPoint, lastPoint + facingDirection) > 0) {
						steps.Add (new wheelSteps (3, 0, 0));
					} else {
						steps.Add (new wheelSteps (0, 3, 0));
					}

					Quaternion q = Quaternion.AngleAxis (44.28f, axisOfRotation);
					Vector3 dirVector = q * (facingDirection.normalized * 47.25f * scale);

					points.Add (lastPoint +  dirVector);
					facingDirection = q*facingDirection;
				}else{
					// E.g. 90° gives round(3.05) = 3 turn steps, the heading rotates 3 * 29.51 =
					// 88.53°, and a straight segment follows; 180° gives 6.
					int turnSteps = (int)Mathf.Round (angle / 29.52f);
					// Positive z means a counterclockwise turn in the XY plane, recorded as
					// (1,-1,0) per step.
					if (axisOfRotation.z > 0) {
						for (int i = 0; i < turnSteps; i++) {
							steps.Add (new wheelSteps (1, -1, 0));
						}
					} else {
						for (int i = 0; i < turnSteps; i++) {
							steps.Add (new wheelSteps (-1, 1, 0));
						}
					}
					steps.Add (new wheelSteps (1, 1, 0));
					steps.Add (new wheelSteps (1, 1, 0));

					Quaternion q = Quaternion.AngleAxis (turnSteps * 29.51f, axisOfRotation);
					points.Add (lastPoint + q*(facingDirection.normalized * realWorldStepDistance * 2 * scale));
					facingDirection = q*facingDirection;
				}
				stepList.Add (steps);
			}

			float inkDrain = 1f;

			if (points.Count > 1) {
				// Ink drains by segment length over 4000, e.g. a straight 97.36 segment asks for
				// about 0.024; a result of 0 or less ends drawing.
				inkDrain = inkManager.Drain ((points [points.Count-1] - points [points.Count-2]).magnitude/4000f);
				// Once ink is below 0.75 and the path has left the lower-right corner, the confirm
				// button appears and the tutorial runs once; canTriggerTutorial stays latched
				// until the condition fails again.
				if(inkManager.ink < 0.75f && atLeastOneAwayFromCorner()){
					if(!canTriggerTutorial){
						confirmButton.animateIn ();
						canTriggerTutorial = true;
						TriggerTutorial();
					}
				}else{
					canTriggerTutorial = false;
				}
				if (inkDrain <= 0) {
					stopDrawing ();
					return;
				}
			}
		}

		// Recurses while the cursor is still more than one segment from the last point, so a fast
		// drag emits several snapped points in one frame; it stops when in range or when ink ends
		// drawing.
		if (points.Count < 1 || Vector3.Distance (points [points.Count - 1], point) > realWorldStepDistance * 2 * scale) {
			AddPointToLine (closestPointOnBounds(point));
		}
	}

	/// <summary>
	/// True if any point lies left of anchor x - 387 and above anchor y + 565; false for an empty
	/// path.
	/// </summary>
	private bool atLeastOneAwayFromCorner(){
		bool passCheck = false;

		for (int i = 0; i < points.Count; i++) {
			if (points [i].x > lowerRightAnchor.position.x - 387)
				continue;
			if(points[i].y < lowerRightAnchor.position.y + 565)
				continue;

			passCheck = true;
			break;
		}

		return passCheck;
	}

	public Transform lowerRightAnchor;
	private bool canTriggerTutorial;
	private void TriggerTutorial(){
		GameObject drawingObject = GameObject.Find ("DrawingObject");
		GameObject drawingConfirm = GameObject.Find ("FinishDrawingButton");

		// Both tutorials can be requested in one call when both sections are complete; the second
		// shows a hand at the check icon and names the drawing object and confirm button as click
		// targets.
		if (SaveManager.CheckSectionComplete ("drawing")) {
			TutorialData data = new TutorialData ("tut-drawing-lift-1");
			data.autoDismiss = true;
			data.disableItems = false;
			data.showFade = false;
			data.offsetCharacterX = 200;
			data.anchor = TutorialData.TutorialAnchor.LowerLeft;
			data.character = TutorialData.TutorialCharacter.Cogsworth;
			TutorialManager.instance.ShowTutorial (data);
		}

		if (SaveManager.CheckSectionComplete ("drawing") && SaveManager.CheckSectionComplete ("drawing-lift")) {
			TutorialData data = new TutorialData ("tut-drawing-confirm-1");
			data.autoDismiss = true;
			data.disableItems = true;
			data.useGeneralClicker = true;

			data.showFade = false;
			data.clickTarget = new tk2dUIItem[]{ drawingObject.GetComponent<tk2dUIItem> (), drawingConfirm.GetComponent<tk2dUIItem>() };
			data.showHand = true;
			data.handStart = drawingConfirm.transform.Find ("check_icon");
			data.offsetCharacterX = 200;
			data.anchor = TutorialData.TutorialAnchor.LowerLeft;
			data.character = TutorialData.TutorialCharacter.Cogsworth;
			TutorialManager.instance.ShowTutorial (data);
		}
	}


	/// <summary>
	/// Rotates previous toward current by the angle rounded to a multiple of degrees and returns it
	/// at one step length, e.g. 40° with 30° steps rotates 30°, giving length 48.68 at scale 2.
	/// </summary>
	private Vector3 snapToAngle(Vector3 current, Vector3 previous, float degrees){
		Vector3 retValue;

		Vector3 axisOfRotation = Vector3.Cross (previous, current);
		float angle = Vector3.Angle (previous, current);
		int turn = (int)Mathf.Round (angle / degrees);
		retValue = Quaternion.AngleAxis (turn*degrees, axisOfRotation) * previous;
		retValue = retValue.normalized*realWorldStepDistance*scale;

		return retValue;
	}

	private int lastPointCount;
	/// <summary>
	/// A full rebuild happens only when the point count changed or a rebuild is forced; otherwise
	/// only the trailing cursor point is moved.
	/// </summary>
	private void UpdateLine(bool forceReconstruct = false){
		if (lastPointCount != points.Count || forceReconstruct) {
			lastPointCount = points.Count;
			//Need to recreate all points in the spline
			if (inkManager.ink > 0) {
				// While ink remains, one extra slot holds a point that follows the cursor past the
				// last snapped point.
				spline.points = new SplinePoint[points.Count + 1];
				spline_glow.points = new SplinePoint[points.Count + 1];
			} else {
				spline.points = new SplinePoint[points.Count];
				spline_glow.points = new SplinePoint[points.Count];
			}

			float dirProj = 0.5f;

			for (int i = 0; i < points.Count; i++) {
				spline.points[i] = new SplinePoint (points [i]);
				spline.points [i].size = 70;
				spline.points [i].normal = Vector3.forward;
				if (i != 0) {
					// Width depends on direction: the segment's angle to the (1,1) diagonal is
					// folded to 0..1, then mapped to 1/3..1. E.g. a straight-down segment gives
					// 135° → 0.5 → 1.0/1.5 ≈ 0.67, so size 70 becomes about 46.7.
					dirProj = Vector3.Angle ((points [i] - points [i - 1]), new Vector3 (1, 1, 0));
					if (dirProj > 90) {
						dirProj = (180 - dirProj) / 90f;
					} else {
						dirProj = dirProj/90f;
					}

					dirProj = (dirProj+0.5f) / 1.5f;

					spline.points [i].size *= dirProj;
				}

				// Point 0 has no incoming segment, so it takes the first segment's factor in both
				// splines.
				if (i == 1) {
					spline.points [0].size *= dirProj;
					spline_glow.points [0].size *= dirProj;
				}

				// The glow point is offset one unit along +z from the main point.
				spline_glow.points [i] = spline.points [i];
				spline_glow.points [i].position += Vector3.forward;
			}

			if (inkManager.ink > 0) {
				// With only one point dirProj stays 0.5, so the trailing point's size is 35.
				spline.points[points.Count] = new SplinePoint (closestPointOnBounds (cam.ScreenToWorldPoint (Input.mousePosition) + new Vector3 (0, 0, 10)));
				spline.points [points.Count].size = 70;
				spline.points [points.Count].size *= dirProj;
				spline.points [points.Count].normal = Vector3.forward;

				spline_glow.points[points.Count] = spline.points [points.Count];
				spline_glow.points [points.Count].position += Vector3.forward;
			}

			splineComp.SetPoints (spline.points, SplineComputer.Space.World);
			splineComp_glow.SetPoints (spline_glow.points, SplineComputer.Space.World);

			// Existing sparkles are moved onto the points in order; new ones are instantiated only
			// for points beyond the pool.
			for (int i = 0; i < points.Count; i++) {
				if (i < sparkles.Count) {
					sparkles [i].position = points [i] + new Vector3 (0,0,-3);
				} else {
					addSparkleToPoint (points [i]);
				}
			}
		} else {
			// Moves only the last spline slot to the clamped cursor, in both splines.
			int pCount = spline.points.Length - 1;
			spline.points [pCount].SetPosition (closestPointOnBounds (cam.ScreenToWorldPoint (Input.mousePosition) + new Vector3 (0, 0, 10)));
			splineComp.SetPoint (pCount, spline.points [pCount], SplineComputer.Space.World);
			spline_glow.points [pCount].SetPosition (closestPointOnBounds (cam.ScreenToWorldPoint (Input.mousePosition) + new Vector3 (0, 0, 10)));
			splineComp_glow.SetPoint (pCount, spline_glow.points [pCount], SplineComputer.Space.World);
		}
	}

	public GameObject lineSparklePrefab;
	[HideInInspector]
	public List<Transform> sparkles;
	private void addSparkleToPoint(Vector3 point){
		Transform sparkle = Instantiate (lineSparklePrefab).transform;
		sparkle.SetParent (transform);
		sparkle.position = point + new Vector3 (0,0,-3);
		sparkle.localScale = Vector3.one;
		sparkle.eulerAngles = Vector3.zero;
		sparkles.Add (sparkle);
	}

	AxisToKeep axisToKeep;

	/// <summary>
	/// Sign of the 2D cross product of (forward - base) and (test - base): returns 1 for
	/// counterclockwise and -1 for clockwise or collinear. E.g. base (0,0), forward (0,1), test
	/// (-1,1) gives d = -1, so the result is 1.
	/// </summary>
	int testDirection(Vector3 testPoint, Vector3 baseLinePoint, Vector3 forwardLinePoint){
		float d = (testPoint.x - baseLinePoint.x)*(forwardLinePoint.y - baseLinePoint.y) - (testPoint.y - baseLinePoint.y)*(forwardLinePoint.x - baseLinePoint.x);
		if (d < 0)
			return 1;

		return -1;
		}

	/// <summary>
	/// Same side test for Vector2 inputs.
	/// </summary>
	int testDirection(Vector2 testPoint, Vector2 baseLinePoint, Vector2 forwardLinePoint){
		float d = (testPoint.x - baseLinePoint.x)*(forwardLinePoint.y - baseLinePoint.y) - (testPoint.y - baseLinePoint.y)*(forwardLinePoint.x - baseLinePoint.x);
		if (d < 0)
			return 1;

		return -1;
	}

	/// <summary>
	/// Counts accepted points until the next encouragement line; starts at 40.
	/// </summary>
	private float dropTillNextBoost = 40;
	void resetEncouragement(){
		// Integer Random.Range excludes the max, so the next gap is 40 to 59 points.
		dropTillNextBoost = Random.Range (40, 60);
	}

	public void playEncouragementVO(){
		dropTillNextBoost -= 1f;
		if (dropTillNextBoost <= 0) {
			resetEncouragement ();
			// The counter resets even while a tutorial is showing, so that encouragement is
			// skipped rather than delayed; the line id ends with a random 0 to 4.
			if (string.IsNullOrEmpty (TutorialManager.instance.GetCurrentTutorial ())) {
				string cogEncour = "cogsworth-encouragement-" + UnityEngine.Random.Range (0, 5);
				TutorialData data = new TutorialData (cogEncour);
				data.showFade = false;
				data.useGeneralClicker = false;
				data.disableItems = false;
				data.autoDismiss = true;
				data.showCharacter = true;
				data.anchor = TutorialData.TutorialAnchor.LowerRight;
				data.character = TutorialData.TutorialCharacter.Cogsworth;
				data.characterScale = 0.75f;

				TutorialManager.instance.ShowTutorial (data);
			}
		}
	}
}

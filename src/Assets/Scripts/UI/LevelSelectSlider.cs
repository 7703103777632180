/*
 * Lets the player drag this object sideways and springs it back to x = 0 on release, while
 * stretching a left or right background in proportion to how far it has moved. A press on the
 * attached tk2dUIItem starts the drag, Update follows the pointer and starts the return tween, and
 * the resulting x position drives the background interpolation each frame.
 */
using UnityEngine;

public class LevelSelectSlider : MonoBehaviour {
	

	[System.Serializable]
	public struct SliderBackground{
		public Transform obj;
		[HideInInspector]
		public Vector3 startScale;
		[HideInInspector]
		public Vector3 startPosition;

		public Vector3 endScale;
		public Vector3 endPosition;

	};

	public SliderBackground leftBackground;
	public SliderBackground rightBackground;

	private Camera mainCam;

	private tk2dUIItem item;

	// Use this for initialization
	void Start () {
		mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();
		item = GetComponent<tk2dUIItem>();
		item.OnDown += OnDown;

		leftBackground.startPosition = leftBackground.obj.position;
		leftBackground.startScale = leftBackground.obj.localScale;

		rightBackground.startPosition = rightBackground.obj.position;
		rightBackground.startScale = rightBackground.obj.localScale;

	}
	
	// Update is called once per frame
	void Update () {

		if(mouseDrag){
			if(Input.GetMouseButtonUp(0)){
				mouseDrag = false;

				//tween back to middle
				if(transform.position.x != 0){
					tweenBackToMiddle = DG.Tweening.DOTween.To(() =>{ return transform.position.x; }, (float x)=>{ transform.position = new Vector3(x, transform.position.y, transform.position.z); }, 0, 0.75f);
					
				}
			}
			else{
				Vector3 wp = mainCam.ScreenToWorldPoint(Input.mousePosition);
				transform.position = new Vector3(wp.x + grabPos, transform.position.y, transform.position.z);
			}

		}

		// Displacement is measured in units of 600: x = -300 gives leftAmount 0.5 and rightAmount
		// 0, so only one side moves at a time. Values are not clamped, so beyond ±600 the
		// backgrounds extrapolate past their end state.
		float leftAmount = -Mathf.Min(0, transform.position.x / 600.0f);
		float rightAmount = Mathf.Max(0, transform.position.x/ 600.0f);

		if(leftAmount > 0.0f){
			// endPosition is treated as local to the parent and converted to world space; with no
			// parent the position stays put and only the scale changes.
			Vector3 endPos = leftBackground.obj.parent == null ? leftBackground.startPosition : leftBackground.obj.parent.TransformPoint(leftBackground.endPosition);
			leftBackground.obj.position = ((endPos - leftBackground.startPosition) * leftAmount) + leftBackground.startPosition;
			leftBackground.obj.localScale = ((leftBackground.endScale - leftBackground.startScale) * leftAmount) + leftBackground.startScale;
		}

		if(rightAmount > 0.0f){
			Vector3 endPos = rightBackground.obj.parent == null ? rightBackground.startPosition : rightBackground.obj.parent.TransformPoint(rightBackground.endPosition);
			rightBackground.obj.position = ((endPos - rightBackground.startPosition) * rightAmount) + rightBackground.startPosition;
			rightBackground.obj.localScale = ((rightBackground.endScale - rightBackground.startScale) * rightAmount) + rightBackground.startScale;
		}
	}
	
	private bool mouseDrag;
	private float grabPos;

	DG.Tweening.Tween tweenBackToMiddle;
	/// <summary>
	/// Killing the return tween keeps it from fighting the new drag, and grabPos stores the
	/// object-to-pointer offset so the object does not jump under the pointer.
	/// </summary>
	private void OnDown(){
		DG.Tweening.TweenExtensions.Kill(tweenBackToMiddle);
		
		mouseDrag = true;
		grabPos = transform.position.x - mainCam.ScreenToWorldPoint(Input.mousePosition).x;
	}
}

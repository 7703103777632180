using UnityEngine;
using DG.Tweening;

// What one tutorial shows; the scene scripts fill it in and TutorialManager.ShowTutorial reads it.
// Left unset, a tutorial shows plainly: faded background, other items disabled, character at full size.
public class TutorialData
{
	public enum TutorialAnchor { MiddleCenter, LowerLeft, LowerCenter, LowerRight }
	public enum TutorialCharacter { MrsPotts, Lumiere, Cogsworth }
	public enum TutorialHandStyle { Hand, Arrow }

	public string id;
	public float delay;

	// Input: which items stay clickable, or a full-screen clicker that dismisses.
	public bool disableItems = true;
	public bool useGeneralClicker;
	public tk2dUIItem[] clickTarget;
	public bool autoDismiss;
	public float autoDismissTime;

	// What is shown.
	public bool showFade = true;
	public GameObject[] showTargets;
	public GameObject[] helpers;
	public bool useSharedVO;
	public bool useVideo;
	public string videoName;

	public bool showCharacter = true;
	public TutorialAnchor anchor;
	public TutorialCharacter character;
	public float offsetCharacterX;
	public float characterScale = 1f;
	public bool characterForceFlip;

	public bool showHighlight;
	public Vector2 highlightPos;
	public Vector2 highlightSize;

	public bool showSparkle;
	public MeshRenderer sparkleMesh;

	public bool showHand;
	public TutorialHandStyle handStyle;
	public Transform handStart;
	public Transform handEnd;
	public Vector2 handFlip = Vector2.one;
	public bool handDrag;
	public bool handPattern;
	public Vector2[] handPatternWaypoints;
	public float handPatternTime = 1f;
	public PathType handPatternPathType;
	public GameObject ghost;

	// Belle answers the tutorial (before it when belleResponseFirst).
	public bool belleResponse;
	public bool belleResponseFirst;
	public BLEToyAudioPhrase[] belleResponsePhrase;

	public TutorialData(string id)
	{
		this.id = id;
	}
}

// An item's enabled state, kept while a tutorial disables it.
public class TutorialStateData
{
	public tk2dUIItem item;
	public bool state;
}

// A shown target's layer, kept while a tutorial lifts it to the Tutorial layer.
public class TutorialShowData
{
	public GameObject target;
	public int layer;
}

/*
 * Runs scripted on-screen tutorials as a single persistent object that builds itself after the
 * first scene loads. Setup clones a dedicated camera, loads the prefabs and parses a JSON table
 * keyed by tutorial id. ShowTutorial takes a TutorialData request and does several things: it
 * disables other UI items, moves chosen objects onto the Tutorial layer, fades the screen, pops in
 * a character box or a looping video, plays voice lines, and spawns pointing hands and sparkles.
 * HideTutorial undoes all of that and records finished sections. It then calls CheckNext, which
 * reads the JSON "next" id and builds the follow-up request, so tutorials chain one after another.
 * Update drives the follow-arrow, the auto-dismiss timer and a delayed toy audio phrase.
 */
using System;
using UnityEngine;
using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// All per-tutorial state lives in these fields, so only one tutorial can be shown at a time, and
/// ShowTutorial hides any current one before it builds another.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	private GameObject TutorialPrefab;
	private GameObject HandPrefab;
	private GameObject TutorialVideoPrefab;
	private GameObject TutorialHighlightPrefab;
	private GameObject TutorialSparklePrefab;
	private GameObject currTutorial;
	private GameObject currHighlight;
	private GameObject currSparkle;
	private Tween fadeTween;
	/// <summary>
	/// Each entry holds a shown target and the layer it had before it was moved onto the Tutorial
	/// layer, so HideTutorial can put it back.
	/// </summary>
	private List<TutorialShowData> savedTargets;
	private tk2dSlicedSprite fade;
	private tk2dUIItem clicker;
	private JSONNode json;
	/// <summary>
	/// Each entry holds a UI item that ShowTutorial disabled, together with its earlier enabled
	/// flag, so HideTutorial can restore it.
	/// </summary>
	private List<TutorialStateData> stateData;
	private Transform savedArrowTarget;
	private Vector2 savedArrowOffset;
	private string currID;
	/// <summary>
	/// The items allowed to stay clickable during the current tutorial. HandleGeneralClick compares
	/// a click against them, and HideTutorial clears the array.
	/// </summary>
	private tk2dUIItem[] savedClickTarget;
	private List<TutorialHand> savedHands;
	private List<GameObject> savedHelpers;
	private bool autoDismiss;
	private float dismissTimer;
	private float dismissTime;
	private bool belleResponse;
	private BLEToyAudioPhrase belleResponsePhrase;
	private float belleTimer;
	private float belleTime;

	/// <summary>
	/// Created on first access as a new object on the Tutorial layer that survives scene loads, so
	/// every caller shares one manager.
	/// </summary>
	private static TutorialManager _instance = null;
	public static TutorialManager instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject ttmObj = new GameObject("Tutorial Manager");
				ttmObj.layer = LayerMask.NameToLayer("Tutorial");
				DontDestroyOnLoad(ttmObj);
				_instance = ttmObj.AddComponent<TutorialManager>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Runs once after the first scene has loaded. Touching instance creates the manager, and Setup
	/// then loads its camera, prefabs and data.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void Load()
	{
		instance.Setup();
	}

	/// <summary>
	/// The camera must be cloned first, because the fade sprite and the full-screen clicker are
	/// looked up by path beneath it. Both start hidden: the fade is transparent and the clicker is
	/// inactive.
	/// </summary>
	public void Setup()
	{
		print("Tutorial Manager Setup!");
		// Clone camera from prefab.
		GameObject cameraObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/TutorialCamera"));
		cameraObj.name = "TutorialCamera";
		cameraObj.transform.SetParent(this.transform);
		cameraObj.transform.localPosition = Vector3.zero;

		// Grab assets.
		TutorialPrefab = Resources.Load<GameObject>("Prefabs/TutorialPrefab");
		HandPrefab = Resources.Load<GameObject>("Prefabs/TutorialHandPrefab");
		TutorialVideoPrefab = Resources.Load<GameObject>("Prefabs/TutorialVideoPrefab");
		TutorialHighlightPrefab = Resources.Load<GameObject>("Prefabs/TutorialHighlightPrefab");
		TutorialSparklePrefab = Resources.Load<GameObject>("Prefabs/TutorialSparklePrefab");

		fade = cameraObj.transform.Find("Anchor (MiddleCenter)/Fade").GetComponent<tk2dSlicedSprite>();
		fade.color = fade.color.SetAlpha(0f);
		fade.gameObject.SetActive(false);

		clicker = cameraObj.transform.Find("Anchor (MiddleCenter)/Clicker").GetComponent<tk2dUIItem>();
		clicker.OnClickUIItem += HandleGeneralClick;
		clicker.gameObject.SetActive(false);

		// Loads the tutorials file from the Resources/Tutorials folder.
		TextAsset tutorialFile = Resources.Load<TextAsset>("Tutorials/tutorials");
		// The parsed table is indexed by tutorial id and read for "section", "vo" and "next".
		// ShowTutorial and CheckNext both need it, so Setup must run before either of them.
		json = JSON.Parse(tutorialFile.text);
	}

	/// <summary>
	/// Press feedback for the video skip button. Any running scale tween is killed first so that
	/// the snap to 0.9 is not overwritten.
	/// </summary>
	private void HandleDown(tk2dUIItem clickedItem)
	{
		DOTween.Kill(clickedItem.transform);
		clickedItem.transform.localScale = Vector3.one * 0.9f;
	}

	/// <summary>
	/// Tweens back to full size with an OutBack overshoot of 5, after killing the press state or
	/// any earlier release tween.
	/// </summary>
	private void HandleUp(tk2dUIItem clickedItem)
	{
		DOTween.Kill(clickedItem.transform);
		clickedItem.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);
	}

	/// <summary>
	/// Only an item named "SkipButton" reacts, and it hides the tutorial, which also lets CheckNext
	/// chain the next one.
	/// </summary>
	private void HandleClick(tk2dUIItem clickedItem)
	{
		switch (clickedItem.name)
		{
			case "SkipButton":
				HideTutorial();
				break;
		}
	}
	
	/// <summary>
	/// Per-frame work: it keeps the container at a fixed offset from the arrow target at local z
	/// -100, and it counts up the two timers that ShowTutorial arms.
	/// </summary>
	void Update()
	{
		if (currTutorial != null && savedArrowTarget != null)
		{
			currTutorial.transform.position = savedArrowTarget.position - (Vector3)savedArrowOffset;
			currTutorial.transform.SetLocalPosZ(-100f);
		}
		// Example: autoDismissTime 0.5 with a 3 s voice chain and no delay gives dismissTime 3.5,
		// so the tutorial hides itself 3.5 s after ShowTutorial. The flag is cleared first so that
		// HideTutorial runs only once.
		if (autoDismiss == true)
		{
			dismissTimer += Time.deltaTime;
			if (dismissTimer >= dismissTime)
			{
				autoDismiss = false;
				HideTutorial();
			}
		}
		// Plays the chosen toy phrase once, when belleTime has elapsed. That is 0 when the phrase
		// comes first, and otherwise the length of the voice chain plus 0.25 s.
		if (belleResponse == true)
		{
			belleTimer += Time.deltaTime;
			if (belleTimer >= belleTime)
			{
				belleResponse = false;
				BLEToyAPI.instance.PlayAudioSequence(belleResponsePhrase);
			}
		}
	}

	/// <summary>
	/// Hides the tutorial only when every saved click target is the clicked item. With
	/// useGeneralClicker the only target is the full-screen clicker, so a tap anywhere dismisses
	/// the tutorial.
	/// </summary>
	private void HandleGeneralClick(tk2dUIItem clickedItem)
	{
		foreach (tk2dUIItem item in savedClickTarget)
		{
			if (item != clickedItem) return;
		}
		HideTutorial();
	}

	/// <summary>
	/// Returns the id being shown. It is empty after a hide, and null before the first
	/// ShowTutorial.
	/// </summary>
	public string GetCurrentTutorial()
	{
		return currID;
	}

	// Automatically checks if the tutorial that just played is supposed to trigger another one right away.
	private float additionalBelleDelay = 0.25f;
	/// <summary>
	/// Reads the finished tutorial's "next" id and, for the ids listed below, finds scene objects
	/// by name and builds the follow-up request. Any other "next" id does nothing. Some ids call
	/// other managers instead of showing a tutorial.
	/// </summary>
	void CheckNext(string id)
	{
		if (json[id]["next"] == null) return;
		string nextID = json[id]["next"].Value;

		TutorialData tutData = new TutorialData(string.Empty);

		// Consolidated disconnected tutorials.
		switch (nextID)
		{
			case "tut-intro-close":
				ToyManager.instance.HideConnectionPopup(false, true);
				break;
			case "tut-intro-offline-close":
				if (MainMenuManager.instance != null)
				{
					MainMenuManager.instance.TriggerLevelTutorial();
				}
				break;
			case "tut-levelselect-2":
				GameObject sliderLeft = GameObject.Find("SliderLeft");
				GameObject leftBtnPos = GameObject.Find("Anchor (LowerLeft)");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.useGeneralClicker = true;
				tutData.showCharacter = false;
				tutData.showHighlight = true;
				tutData.autoDismiss = true;
				tutData.autoDismissTime = 0.5f;
				// The highlight is centred halfway between the slider and the lower-left anchor
				// and is as wide as that gap. Example: slider at x -400 and anchor at -512 give a
				// width of 112, a centre of -456 and a height of 1536.
				tutData.highlightPos = new Vector2(sliderLeft.transform.position.x - Mathf.Abs(leftBtnPos.transform.position.x - sliderLeft.transform.position.x) * 0.5f, 0f);
				tutData.highlightSize = new Vector2(Mathf.Abs(leftBtnPos.transform.position.x - sliderLeft.transform.position.x), 1536f);

				ShowTutorial(tutData);
				break;
			case "tut-levelselect-3":
				GameObject sliderRight = GameObject.Find("SliderRight");
				GameObject rightBtnPos = GameObject.Find("Anchor (LowerRight)");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.useGeneralClicker = true;
				tutData.showCharacter = false;
				tutData.showHighlight = true;
				tutData.autoDismiss = true;
				tutData.autoDismissTime = 0.5f;
				// This mirrors the left case: the centre lies halfway from the slider towards the
				// lower-right anchor.
				tutData.highlightPos = new Vector2(sliderRight.transform.position.x + Mathf.Abs(rightBtnPos.transform.position.x - sliderRight.transform.position.x) * 0.5f, 0f);
				tutData.highlightSize = new Vector2(Mathf.Abs(rightBtnPos.transform.position.x - sliderRight.transform.position.x), 1536f);

				ShowTutorial(tutData);
				break;
			case "tut-lumiere-2":
				GameObject lumiereBook = GameObject.Find("new_book_1");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.clickTarget = new tk2dUIItem[] { lumiereBook.GetComponent<tk2dUIItem>() };
				tutData.showCharacter = false;
				tutData.showHand = true;
				tutData.handStart = lumiereBook.transform.Find("target");

				ShowTutorial(tutData);
				break;
			case "tut-lumiere2nd-2":
				GameObject newBook = GameObject.Find("new_book_1");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.useGeneralClicker = true;
				tutData.autoDismiss = true;
				tutData.showCharacter = false;
				tutData.showSparkle = true;
				tutData.sparkleMesh = newBook.GetComponent<MeshRenderer>();

				ShowTutorial(tutData);
				break;
			case "tut-lumiere2nd-3":
				GameObject firstBook = GameObject.Find("book_0");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.useGeneralClicker = true;
				tutData.autoDismiss = true;
				tutData.showCharacter = false;
				tutData.showSparkle = true;
				tutData.sparkleMesh = firstBook.GetComponent<MeshRenderer>();

				ShowTutorial(tutData);
				break;
			case "tut-potts-2":
				GameObject pottsBook = GameObject.Find("potts_book");

				tutData = new TutorialData(nextID);
				tutData.showFade = false;
				tutData.clickTarget = new tk2dUIItem[] { pottsBook.GetComponent<tk2dUIItem>() };
				tutData.showCharacter = false;
				tutData.showHand = true;
				tutData.handStart = pottsBook.transform.Find("book_icon");

				ShowTutorial(tutData);
				break;
			case "tut-connect-2":
				tutData = new TutorialData(nextID);
				tutData.useVideo = true;
				tutData.videoName = "tutorial-2.5";

				ShowTutorial(tutData);
				break;
			case "tut-connect-reveal-2":
				GameObject nextButton = GameObject.Find("NextDrawingButton");

				tutData = new TutorialData(nextID);
				tutData.showCharacter = false;
				tutData.showTargets = new GameObject[] { nextButton };
				tutData.clickTarget = new tk2dUIItem[] { nextButton.GetComponent<tk2dUIItem>() };
				tutData.showHand = true;
				tutData.handStart = nextButton.transform.Find("play_icon");

				ShowTutorial(tutData);
				break;
			case "tut-coding2nd-2":
				GameObject bookButton = GameObject.Find("FavoriteBook");

				tutData = new TutorialData(nextID);
				tutData.showCharacter = false;
				tutData.showFade = true;
				tutData.autoDismiss = true;
				tutData.showTargets = new GameObject[] { bookButton };
				tutData.clickTarget = new tk2dUIItem[] { bookButton.GetComponent<tk2dUIItem>() };
				tutData.showHand = true;
				tutData.handStart = bookButton.transform;

				ShowTutorial(tutData);
				break;
			case "tut-drawing-end-2":
				GameObject playButton = GameObject.Find("PlayDrawingButton");
				GameObject eraserButton = GameObject.Find("clearButton");

				tutData = new TutorialData(nextID);
				tutData.showFade = true;
				tutData.showTargets = new GameObject[] { playButton, eraserButton };
				tutData.useGeneralClicker = true;
				tutData.autoDismiss = true;
				tutData.showCharacter = false;
				tutData.showSparkle = true;
				tutData.sparkleMesh = eraserButton.GetComponent<MeshRenderer>();

				ShowTutorial(tutData);
				break;
			case "tut-drawing-gems-2":
				GameObject gemDisplay = GameObject.Find("AutoArms");
				tutData = new TutorialData(nextID);
				tutData.useGeneralClicker = true;
				tutData.autoDismiss = true;
				tutData.showTargets = new GameObject[] { gemDisplay };
				tutData.showSparkle = true;
				tutData.sparkleMesh = gemDisplay.GetComponent<MeshRenderer>();
				tutData.anchor = TutorialData.TutorialAnchor.LowerLeft;
				tutData.character = TutorialData.TutorialCharacter.Cogsworth;
				ShowTutorial(tutData);
				break;
			case "tut-potts2nd-2":
				GameObject nextPage = GameObject.Find("forward");
				GameObject prevPage = GameObject.Find("back");
				GameObject pottsBook2nd = GameObject.Find("potts_book");
				GameObject pageNumber = pottsBook2nd.transform.Find("page").gameObject;

				tutData = new TutorialData(nextID);
				tutData.showCharacter = false;
				tutData.useGeneralClicker = true;
				tutData.autoDismiss = true;
				tutData.showTargets = new GameObject[] { nextPage, prevPage, pottsBook2nd, pageNumber };
				tutData.showSparkle = true;
				tutData.sparkleMesh = pottsBook2nd.GetComponent<MeshRenderer>();

				ShowTutorial(tutData);
				break;
			case "lumiere-hint":
				if (CodingBook.instance != null)
					CodingBook.instance.PlayTutorial();
				break;
			// Shown only when another caller has set tut2Queued. The flag is cleared first so that
			// the chain does not show it twice.
			case "tut-intro-2":
				if (tut2Queued)
				{
					tut2Queued = false;
					tutData = new TutorialData("tut-intro-2");
					tutData.useSharedVO = true;
					tutData.showFade = false;
					tutData.useGeneralClicker = false;
					tutData.disableItems = false;
					tutData.showCharacter = false;

					TutorialManager.instance.ShowTutorial(tutData);
				}
				break;
		}
	}

	public bool tut2Queued = false;

	/// <summary>
	/// Copies the string value of each JSON array element, in order, into the key list that the
	/// sound calls expect.
	/// </summary>
	string[] AssembleVO(JSONArray array)
	{
		List<string> voKeys = new List<string>();
		foreach (var voKey in array)
		{
			string key = voKey.Value;
			voKeys.Add(key);
		}
		return voKeys.ToArray();
	}

	void PlayVideo(MediaPlayer videoPlayer)
	{
		videoPlayer.Play();
	}

	/// <summary>
	/// Builds and shows one tutorial. It skips the request when the JSON section is already saved
	/// as complete or when this id is already showing. The order matters: the old tutorial is
	/// hidden without chaining, then currID is set, then input, layers, fade, visuals, voice, hands
	/// and timers are configured.
	/// </summary>
	public void ShowTutorial(TutorialData tutData)
	{
		string section = json[tutData.id]["section"].Value;
		if (SaveManager.CheckSectionComplete(section) == true) return; // don't tut a section that was already played
		if (tutData.id == currID) return; // don't tut what is already playing
        HideTutorial(false); // safety purposes

		// The character box stays allowed only for connect-1, hint, reveal, encouragement and idle
		// ids. Every other id has showCharacter forced off, whatever the caller asked for.
		if (!(
			tutData.id.Contains("tut-connect-1") || // connect tutorial
			tutData.id.Contains("hint") || // hints
			tutData.id.Contains("reveal") || // reveals
			tutData.id.Contains("encouragement") || // encouragements
			tutData.id.Contains("idle") // idles
			))
		{
			tutData.showCharacter = false;
		}

		currID = tutData.id;

		// Picks one phrase at random from the offered list. The delay logic below and Update both
		// play or time this same phrase.
		if (tutData.belleResponsePhrase != null)
		{
			this.belleResponsePhrase = tutData.belleResponsePhrase[UnityEngine.Random.Range(0, tutData.belleResponsePhrase.Length)];
		}
		float belleResponseDelay = 0f;
		// When the toy phrase plays first and the toy is connected, the pop-in and the voice are
		// pushed back by the phrase length plus 0.25 s so that they do not overlap it.
		if (tutData.belleResponse == true && tutData.belleResponseFirst == true)
		{
			if (BLEToyAPI.instance.ToyIsConnected())
				belleResponseDelay += BLEToyAudio.TimeForPhrase(belleResponsePhrase) + additionalBelleDelay;
		}

		string analyticsTag = "Tutorial - Viewed";
		Dictionary<string, string> analyticsData = new Dictionary<string, string>();
		analyticsData.Add("ID", tutData.id);
		analyticsData.Add("Section", section);
		AnalyticsManager.TagEvent(analyticsTag, analyticsData);

		stateData = new List<TutorialStateData>();
		// Disables every tk2dUIItem in the scene except the click targets and records each one's
		// earlier state. With useGeneralClicker, the full-screen clicker is switched on and
		// becomes the sole target first.
		if (tutData.disableItems == true)
		{
			if (tutData.useGeneralClicker)
			{
				tutData.clickTarget = new tk2dUIItem[] { clicker };
				clicker.gameObject.SetActive(true);
			}
			savedClickTarget = tutData.clickTarget;
			var clickableItems = FindObjectsOfType<tk2dUIItem>();
			foreach (var item in clickableItems)
			{
				// They are the click target for this tutorial, don't mess with them.
				if (tutData.clickTarget != null && tutData.clickTarget.Contains(item)) continue;
				// Save the current state of the item.
				TutorialStateData data = new TutorialStateData();
				data.state = item.GetComponent<tk2dUIItem>().enabled;
				data.item = item.GetComponent<tk2dUIItem>();
				stateData.Add(data);
				// Disable the item.
				item.GetComponent<tk2dUIItem>().enabled = false;
			}
		}

		// Set all target objects to tutorial layer and save their layer.
		savedTargets = new List<TutorialShowData>();
		// The layers are recorded before any object is changed, so a target nested under another
		// target still gets its own original layer saved.
		if (tutData.showTargets != null)
		{
			foreach (var item in tutData.showTargets)
			{
				TutorialShowData data = new TutorialShowData();
				data.target = item;
				data.layer = item.layer;
				savedTargets.Add(data);
			}
			foreach (var item in tutData.showTargets)
			{
				item.SetLayerRecursive(LayerMask.NameToLayer("Tutorial"));
			}
		}

		// Display the faded background.
		if (tutData.showFade == true)
		{
			fadeTween.Kill();
			fadeTween = DOTween.ToAlpha(() => fade.color, x => fade.color = x, 0.85f, 0.25f).SetEase(Ease.OutCubic);
			fade.gameObject.SetActive(true);
		}

		float voWait = 0f;
		float voBelleWait = 0f;

		// Video mode: the container starts at zero scale, scales to 1 in 0.25 s after the delay,
		// and only then starts the looping clip loaded from
		// StreamingAssets/Tutorials/<videoName>.mp4.
		if (tutData.useVideo == true)
		{
			// Create tutorial object.
			currTutorial = new GameObject("Tutorial-Container");
			currTutorial.transform.SetParent(this.transform.Find("TutorialCamera/Anchor (MiddleCenter)"));
			currTutorial.transform.localPosition = new Vector3(0f, 0f, -100f);
			currTutorial.transform.localScale = Vector3.zero;
			GameObject tutVideo = Instantiate(TutorialVideoPrefab);
			tutVideo.name = "TutorialVideo";
			tutVideo.transform.SetParent(currTutorial.transform);
			tutVideo.transform.localPosition = new Vector3(0f, 0f, 0f);
			tutVideo.transform.localScale = Vector3.one;

			tk2dUIItem skipButton = tutVideo.transform.Find("SkipButton").GetComponent<tk2dUIItem>();
			skipButton.OnDownUIItem += HandleDown;
			skipButton.OnReleaseUIItem += HandleUp;
			skipButton.OnClickUIItem += HandleClick;

			var videoPlayer = tutVideo.transform.Find("AVPro Video Media Player").GetComponent<MediaPlayer>();
			videoPlayer.m_Loop = true;
			videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, "Tutorials/" + tutData.videoName + ".mp4", false);

			float delay = tutData.delay;
			float appearTime = 0.25f;
			currTutorial.transform.DOScale(Vector3.one, appearTime).SetEase(Ease.OutBack).SetDelay(delay).OnComplete(() => PlayVideo(videoPlayer));
		}
		else
		{
			// The container is parented to the camera child named after the anchor enum value, so
			// each TutorialAnchor needs a matching "Anchor (...)" object. The lower corners are
			// nudged 300 units inward.
			string anchorID = tutData.anchor.ToString();
			float offset = 0f;
			switch (tutData.anchor)
			{
				case TutorialData.TutorialAnchor.LowerLeft:
					offset = 300f;
					break;
				case TutorialData.TutorialAnchor.LowerRight:
					offset = -300f;
					break;
			}
			// Create tutorial object.
			currTutorial = new GameObject("Tutorial-Container");
			currTutorial.transform.SetParent(this.transform.Find("TutorialCamera/Anchor (" + anchorID + ")"));
			currTutorial.transform.localPosition = new Vector3(offset + tutData.offsetCharacterX, 0f, -100f);
			currTutorial.transform.localScale = Vector3.zero;
			GameObject tut = Instantiate(TutorialPrefab);
			tut.name = "Tutorial";
			tut.transform.SetParent(currTutorial.transform);
			tut.transform.localPosition = new Vector3(0f, 0f, 0f);
			tut.transform.localScale = Vector3.one;
			tut.SetActive(tutData.showCharacter);

			// Set character icon.
			tk2dSprite icon = tut.transform.Find("Box/Icon").GetComponent<tk2dSprite>();
			switch (tutData.character)
			{
				case TutorialData.TutorialCharacter.MrsPotts:
					icon.SetSprite("tut-potts");
					break;
				case TutorialData.TutorialCharacter.Lumiere:
					icon.SetSprite("tut-lumiere");
					break;
				case TutorialData.TutorialCharacter.Cogsworth:
					icon.SetSprite("tut-cogsworth");
					break;
			}
			// Flip character if they are on the right side of the screen.
			if (currTutorial.transform.position.x > 0f)
			{
				icon.scale = new Vector3(-1f, 1f, 1f);
				if (tutData.characterForceFlip)
				{
					icon.scale = new Vector3(1f, 1f, 1f);
				}
			}
			else
			{
				icon.scale = new Vector3(1f, 1f, 1f);
				if (tutData.characterForceFlip)
				{
					icon.scale = new Vector3(-1f, 1f, 1f);
				}
			}

			// Create highlight.
			if (tutData.showHighlight == true)
			{
				currHighlight = Instantiate(TutorialHighlightPrefab);
				currHighlight.name = "TutorialHighlight";
				currHighlight.transform.SetLocalPosZ(-1f);
				currHighlight.transform.position = new Vector3(tutData.highlightPos.x, tutData.highlightPos.y, currHighlight.transform.position.z);
				tk2dSlicedSprite highlightSprite = currHighlight.GetComponent<tk2dSlicedSprite>();
				highlightSprite.dimensions = tutData.highlightSize;
				highlightSprite.color = highlightSprite.color.SetAlpha(0f);
				// The tween id is the sprite's instance id, so HideTutorial can kill this fade-in
				// before it starts the fade-out.
				DOTween.ToAlpha(() => highlightSprite.color, x => highlightSprite.color = x, 1f, 0.5f).SetEase(Ease.OutCubic).SetDelay(tutData.delay).SetId(highlightSprite.GetInstanceID());
			}

			// Create sparkle.
			if (tutData.showSparkle == true)
			{
				currSparkle = Instantiate(TutorialSparklePrefab);
				currSparkle.name = "TutorialSparkle";
				// The sparkle sits 0.1 in front of the mesh in z and on the same layer. It emits
				// from the mesh's shape and is sorted above it when that mesh is on the Tutorial
				// layer.
				currSparkle.transform.position = tutData.sparkleMesh.transform.position;
				currSparkle.transform.SetPosZ(tutData.sparkleMesh.transform.position.z - 0.1f);
				currSparkle.layer = tutData.sparkleMesh.gameObject.layer;
				var sparkles = currSparkle.GetComponent<ParticleSystem>();
				var sparklesShape = sparkles.shape;
				sparklesShape.meshRenderer = tutData.sparkleMesh;
				if (currSparkle.layer == LayerMask.NameToLayer("Tutorial"))
				{
					sparkles.GetComponent<Renderer>().sortingOrder = 1;
				}
			}

			// Pop in tutorial item.
			float delay = tutData.delay;
			float appearTime = 0.25f;
			// Pops in to characterScale, waiting for the tutorial delay plus any leading toy
			// phrase.
			currTutorial.transform.DOScale(Vector3.one * tutData.characterScale, appearTime).SetEase(Ease.OutBack).SetDelay(delay + belleResponseDelay);
		}

		// Play vo.
		if (json[tutData.id]["vo"] != null && Enum.IsDefined(typeof(CuriousSoundVO), "Tutorials__" + Application.loadedLevelName))
		{
			CuriousSoundVO VObank = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO), "Tutorials__" + Application.loadedLevelName);
			if (tutData.useSharedVO == true)
			{
				VObank = CuriousSoundVO.All;
			}
			string[] voKeys = AssembleVO(json[tutData.id]["vo"].AsArray);
			// voWait includes the tutorial delay and extends the auto-dismiss time. voBelleWait
			// skips the delay but adds 0.25 s and times a trailing toy phrase.
			voWait = CuriousSound.instance.GetVOChainTime(voKeys, VObank) + tutData.delay;
			voBelleWait = CuriousSound.instance.GetVOChainTime(voKeys, VObank) + additionalBelleDelay;

			CuriousSound.instance.PlayVOChain(voKeys, VObank, 1f, tutData.delay + belleResponseDelay);
		}

		// Move the hand if there is one.
		savedHands = new List<TutorialHand>();
		// Hands are skipped for auto-dismissing tutorials. The coroutine waits the delay plus two
		// 0.25 s appear times, for example 1.0 s + 0.5 s = 1.5 s.
		if (tutData.autoDismiss == false && tutData.showHand == true)
		{
			float appearTime = 0.25f;
			float waitTime = 0f;
			StartCoroutine(ShowHand(tutData.handPatternPathType, tutData.handStyle, tutData.ghost, tutData.id, tutData.handFlip, tutData.handStart, tutData.handEnd, tutData.handPatternWaypoints, tutData.handPatternTime, tutData.handDrag, tutData.handPattern, tutData.delay + appearTime + appearTime + waitTime));
		}

		savedHelpers = new List<GameObject>();
		if (tutData.helpers != null)
		{
			savedHelpers = tutData.helpers.ToList();
		}

		// Resetting the timers here means a tutorial shown from CheckNext does not inherit elapsed
		// time from the one just hidden.
		dismissTimer = 0f;
		dismissTime = tutData.autoDismissTime + voWait;
		autoDismiss = tutData.autoDismiss;

		belleTimer = 0f;
		belleTime = voBelleWait;
		if (tutData.belleResponseFirst == true)
		{
			belleTime = 0f;
		}
		belleResponse = tutData.belleResponse;
		// Without a connected toy the phrase is dropped entirely. When it will play, the dismiss
		// time grows by its length plus 0.25 s so that the tutorial stays up until the phrase
		// ends.
		if (BLEToyAPI.instance.ToyIsConnected() == false)
		{
			belleResponse = false;
		}
		if (belleResponse == true)
		{
			dismissTime += BLEToyAudio.TimeForPhrase(belleResponsePhrase) + additionalBelleDelay;
		}
	}
	
	/// <summary>
	/// Does nothing when no container exists. Otherwise it restores input and layers, records the
	/// finished section, animates every visual out and destroys it, and optionally chains the next
	/// tutorial.
	/// </summary>
	public void HideTutorial(bool checkNext = true)
	{
		if (currTutorial == null) return;

		// HideHands stops all coroutines on this component, so a hand still waiting in ShowHand
		// never appears.
		HideHands();
		DestroyHelpers();

		// The id is copied before it is cleared, because FinishSection and CheckNext still need
		// it.
		string currTut = currID;
		currID = string.Empty;
		autoDismiss = false;
		belleResponse = false;
		CuriousSound.instance.StopVO();
		clicker.gameObject.SetActive(false);
		savedClickTarget = null;

		// Revert all items back to the way they were.
		if (stateData != null)
		{
			foreach (TutorialStateData data in stateData)
			{
				if (data.item != null)
				{
					data.item.enabled = data.state;
				}
			}
		}

		// Only the final tutorial of each section is listed there. Its section is saved as
		// complete, and ShowTutorial then checks that through the JSON "section" value.
		FinishSection(currTut);
		savedArrowTarget = null;
		savedHands = null;
		savedHelpers = null;
		// Revert target layer.
		if (savedTargets != null)
		{
			// Each target and its children get back the target's own saved layer.
			foreach (TutorialShowData item in savedTargets)
			{
				item.target.SetLayerRecursive(item.layer);
			}
		}

		// Moves the outgoing container off the -100 depth that new containers use, so a chained
		// tutorial appearing during the shrink does not share its depth.
		currTutorial.transform.SetLocalPosZ(-90f);
		if (currHighlight != null)
		{
			// The highlight's particle child is detached and stopped so its live particles can
			// finish. It is destroyed after 1 s, a timer that ignores time scale.
			var sparkles = currHighlight.transform.Find("Sparkles").GetComponent<ParticleSystem>();
			sparkles.transform.SetParent(null);
			sparkles.Stop();
			DOVirtual.DelayedCall(1f, () => DestroyObject(sparkles.gameObject), true);

			var highlight = currHighlight;
			tk2dSlicedSprite highlightSprite = highlight.GetComponent<tk2dSlicedSprite>();
			DOTween.Kill(highlightSprite.GetInstanceID());
			DOTween.ToAlpha(() => highlightSprite.color, x => highlightSprite.color = x, 0f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => DestroyObject(highlight)).SetId(highlightSprite.GetInstanceID());
		}
		if (currSparkle != null)
		{
			var sparkles = currSparkle.GetComponent<ParticleSystem>();
			sparkles.Stop();
			var sparkle = currSparkle;
			DOVirtual.DelayedCall(1f, () => DestroyObject(sparkle), true);
		}
		
		fadeTween.Kill();
		// Fades the overlay to transparent, and ResetFade then deactivates it. This runs even when
		// no fade was shown.
		fadeTween = DOTween.ToAlpha(() => fade.color, x => fade.color = x, 0f, 0.25f).SetEase(Ease.OutCubic).OnComplete(ResetFade);

		float hideTime = 0.2f;
		var container = currTutorial;
		DOTween.Kill(container.transform);
		// Shrinks over 0.2 s after a 0.05 s delay and then destroys the container. A local copy is
		// captured because the fields are nulled next.
		container.transform.DOScale(Vector3.zero, hideTime).SetEase(Ease.InBack).OnComplete(() => DestroyObject(container)).SetDelay(hideTime * 0.25f);
		// Clearing the fields before CheckNext makes the nested ShowTutorial's HideTutorial(false)
		// return at once instead of hiding the new tutorial.
		currTutorial = null;
		currHighlight = null;
		currSparkle = null;

		if (checkNext) CheckNext(currTut);
	}

	/// <summary>
	/// Maps the last tutorial id of each section to the section name saved as complete. Unlisted
	/// ids save nothing.
	/// </summary>
	void FinishSection(string id)
	{
		switch (id)
		{
			case "tut-intro-offline-1":
				SaveManager.AddSectionComplete("intro-offline");
				break;
			case "tut-levelselect-3":
				SaveManager.AddSectionComplete("levelselect");
				break;
			case "tut-lumiere-2":
				SaveManager.AddSectionComplete("lumiere-menu");
				break;
			case "tut-lumiere2nd-3":
				SaveManager.AddSectionComplete("lumiere2nd-menu");
				break;
			case "tut-potts-2":
				SaveManager.AddSectionComplete("potts-menu");
				break;
			case "tut-connect-2":
				SaveManager.AddSectionComplete("connect");
				break;
			case "tut-connect-end-1":
				SaveManager.AddSectionComplete("connect-end");
				break;
			case "tut-connect-play-1":
				SaveManager.AddSectionComplete("connect-play");
				break;
			case "tut-connect-reveal-2":
				SaveManager.AddSectionComplete("connect-reveal");
				break;
			case "tut-coding-2":
				SaveManager.AddSectionComplete("coding");
				break;
			case "tut-coding2nd-2":
				SaveManager.AddSectionComplete("coding2nd");
				break;
			case "tut-coding3rd-1":
				SaveManager.AddSectionComplete("coding3rd");
				break;
			case "tut-coding4th-1":
				SaveManager.AddSectionComplete("coding4th");
				break;
			case "tut-coding5th-1":
				SaveManager.AddSectionComplete("coding5th");
				break;
			case "tut-drawing-1":
				SaveManager.AddSectionComplete("drawing");
				break;
			case "tut-drawing-lift-1":
				SaveManager.AddSectionComplete("drawing-lift");
				break;
			case "tut-drawing-confirm-1":
				SaveManager.AddSectionComplete("drawing-confirm");
				break;
			case "tut-drawing-gems-2":
				SaveManager.AddSectionComplete("drawing-gems");
				break;
			case "tut-drawing-end-2":
				SaveManager.AddSectionComplete("drawing-end");
				break;
			case "tut-potts2nd-2":
				SaveManager.AddSectionComplete("potts2nd-menu");
				break;
		}
	}

	/// <summary>
	/// Waits, then spawns one hand or arrow under the middle anchor at local z -150 and zero scale.
	/// It starts at start, or at the first pattern waypoint when start is null, and hands the
	/// motion settings to TutorialHand.
	/// </summary>
	IEnumerator ShowHand(DG.Tweening.PathType handPathType, TutorialData.TutorialHandStyle handStyle, GameObject ghost, string id, Vector2 flip, Transform start, Transform end, Vector2[] patternWaypoints, float handPatternTime, bool drag, bool pattern, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		GameObject hand = Instantiate(HandPrefab);
		hand.name = "Hand";
		hand.transform.SetParent(this.transform.Find("TutorialCamera/Anchor (MiddleCenter)"));
		if (start != null)
		{
			hand.transform.position = start.position;
		}
		else
		{
			hand.transform.position = new Vector3(patternWaypoints[0].x, patternWaypoints[0].y, 0f);
		}
		hand.transform.SetLocalPosZ(-150f);
		hand.transform.localScale = Vector3.zero;
		// flip is applied as the sprite's x and y scale, so a value of -1 mirrors that axis.
		hand.transform.Find("Hand").GetComponent<tk2dSprite>().scale = new Vector3(flip.x, flip.y, 1f);
		tk2dSprite handSprite = hand.transform.Find("Hand").GetComponent<tk2dSprite>();
		switch (handStyle)
		{
			case TutorialData.TutorialHandStyle.Arrow:
				handSprite.SetSprite("tut-arrow");
				break;
			case TutorialData.TutorialHandStyle.Hand:
				handSprite.SetSprite("tut-hand");
				break;
		}

		TutorialHand tutHand = hand.GetComponent<TutorialHand>();
		tutHand.Setup(start, end, patternWaypoints, handPatternTime, drag, pattern, ghost, handPathType);
		// Registered so that HideHands can hide it. It is added to the list that the current
		// ShowTutorial created.
		savedHands.Add(tutHand);
	}

	void HideHands()
	{
		StopAllCoroutines();
		if (savedHands != null)
		{
			foreach (TutorialHand item in savedHands)
			{
				item.Hide();
			}
		}
	}

	/// <summary>
	/// Makes an unparented object copying the given transform's world position and rotation and its
	/// local scale.
	/// </summary>
	public GameObject CreateHelper(Transform helperParent)
	{
		GameObject helper = new GameObject("Tutorial-Helper");
		helper.transform.position = helperParent.position;
		helper.transform.rotation = helperParent.rotation;
		helper.transform.localScale = helperParent.localScale;
		return helper;
	}

	/// <summary>
	/// Destroys every helper object passed in with the current tutorial's TutorialData.
	/// </summary>
	void DestroyHelpers()
	{
		if (savedHelpers != null)
		{
			foreach (GameObject helper in savedHelpers)
			{
				Destroy(helper);
			}
		}
	}

	/// <summary>
	/// Completion callback of the fade-out, so the overlay is deactivated only once it is fully
	/// transparent.
	/// </summary>
	private void ResetFade()
	{
		fade.gameObject.SetActive(false);
	}

	/// <summary>
	/// Wraps Destroy so it can be used as a tween or delayed-call callback.
	/// </summary>
	private void DestroyObject(GameObject obj)
	{
		Destroy(obj);
	}
}

/*
 * Keeps one persistent object, built before the first scene loads, that shows a pause overlay
 * while the toy is in free play. It pauses on BLEToyAPI's OnToyFreePlayStarted and unpauses on
 * OnToyFreePlayEnded. Pausing sets timeScale to 0, so every overlay tween uses unscaled time
 * (SetUpdate(true)). Unpausing stops toy sequences, lowers the arms, fades the overlay out and
 * reports how long the pause lasted.
 */
using DG.Tweening;
using UnityEngine;

public class PauseManager : MonoBehaviour {

	static PauseManager _instance = null;
	
	public static PauseManager instance {
		get {
			if (_instance == null)
			{
				GameObject g = new GameObject("Pause Manager");
				g.layer = LayerMask.NameToLayer("Pause");

				DontDestroyOnLoad(g);

				_instance = g.AddComponent<PauseManager>();
			}

			return _instance;
		}
	}
	
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Load()
	{ 
		instance.Setup(); 
	}

	GameObject pauseMenu;
	tk2dUIItem playButton;
	tk2dSlicedSprite fade;
	Tween fadeTween;

	/// <summary>
	/// Public flag that other scripts can read while the overlay is up.
	/// </summary>
	public bool gamePaused = false;

	public delegate void  OnPause();
	public OnPause onPause;
	public delegate void  OnUnpause();
	public OnUnpause onUnpause;
	
	float timePaused;
	/// <summary>
	/// Target alpha of the dark fade sprite; the other sprites fade to full opacity.
	/// </summary>
	float fadeAmount = 0.7f;

	public void Setup()
	{
		pauseMenu = Instantiate(Resources.Load<GameObject>("Prefabs/PauseCamera"));
		pauseMenu.name = "PauseCamera";
		pauseMenu.transform.SetParent(transform);
		pauseMenu.transform.localPosition = Vector3.zero;

		fade = pauseMenu.transform.Find("Anchor (MiddleCenter)/Fade").GetComponent<tk2dSlicedSprite>();
		
		playButton = pauseMenu.transform.Find("Anchor (MiddleCenter)/PlayButton").GetComponent<tk2dUIItem>();
		// The button does not call UnpauseGame itself; unpausing happens only through
		// OnToyFreePlayEnded.
		playButton.OnClick += BLEToyAPI.instance.EndConnectedFreePlay;
		playButton.OnDown += ()=>{
			playButton.transform.localScale = new Vector3(0.9f, 0.9f ,0.9f);
		};
		
		playButton.OnUp += ()=>{
			// Unscaled update is needed here because the button is only visible while timeScale is
			// 0.
			playButton.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetUpdate(true);
		};

		pauseMenu.SetActive(false);
		
		BLEToyAPI.instance.OnToyFreePlayStarted += PauseGame;
		BLEToyAPI.instance.OnToyFreePlayEnded += UnpauseGame;
	}

	void PauseGame()
	{
		if(onPause != null) onPause();

		// Uses unscaled time because scaled time stops while paused.
		timePaused = Time.unscaledTime;
		
		gamePaused = true;

		Time.timeScale = 0.0f;

		pauseMenu.SetActive(true);

		fadeTween.Kill(false);
		// The alpha is reset to 0 so every pause fades in from transparent.
		fade.color = fade.color.SetAlpha (0.0f);
		fadeTween = DOTween.ToAlpha( ()=>{ return fade.color; }, x=>fade.color = x, fadeAmount, 0.5f)
			.SetEase(Ease.OutCubic).SetUpdate(true);
	
		// Includes inactive children. Each tween's id is its sprite's instance ID, so Kill stops
		// only that sprite's earlier fade.
		foreach(tk2dSprite sprite in pauseMenu.GetComponentsInChildren<tk2dSprite>(true))
		{
			DOTween.Kill(sprite.gameObject.GetInstanceID());
			sprite.color = sprite.color.SetAlpha (0.0f);
			DOTween.ToAlpha( ()=>{ return sprite.color; }, x=>sprite.color = x, 1.0f, 0.5f)
				.SetEase(Ease.OutCubic)
				.SetId(sprite.gameObject.GetInstanceID())
				.SetUpdate(true);
		}
	}

	void UnpauseGame()
	{
		if(onUnpause != null) onUnpause();

		// Clears queued toy sequences and lowers the arms before the game resumes.
		BLEToyAPI.instance.sequenceQueue.StopAndClear(CuriousToyCore.BLEToyStopSequenceFlag.All);
		BLEToyAPI.instance.CamGotoPosition(CuriousToyCore.BLEToyCamPosition.ArmsDown, CuriousToyCore.BLEToyCamDirection.Closest);
		
		gamePaused = false;
		
		Time.timeScale = 1.0f;
		fadeTween.Kill(false);
		fadeTween = DOTween.ToAlpha( ()=>{ return fade.color; }, x=>fade.color = x, 0.0f, 0.5f)
			.SetEase(Ease.OutCubic).SetUpdate(true)
				.OnComplete(delegate() {
					// The menu is deactivated only after the fade finishes, so it stays visible
					// while fading out.
					pauseMenu.SetActive(false);
				});
		
		foreach(tk2dSprite sprite in pauseMenu.GetComponentsInChildren<tk2dSprite>(true))
		{
			DOTween.Kill(sprite.gameObject.GetInstanceID());
			DOTween.ToAlpha( ()=>{ return sprite.color; }, x=>sprite.color = x, 0.0f, 0.5f)
				.SetEase(Ease.OutCubic)
					.SetId(sprite.gameObject.GetInstanceID())
					.SetUpdate(true);
		}

		// Example: paused at unscaled time 100 and resumed at 145, so 45 seconds go to bucketing.
		FreePlayTimeAnalytics(Time.unscaledTime - timePaused);
	}

	void FreePlayTimeAnalytics(float timeDiff)
	{
		float[] thresholds = {10f, 30f, 60f, 180f, 600f, 1800f, 3600f};
		string[] bucketNames = {"0 to 10 seconds", "11 to 30 seconds", "31 to 60 seconds", "1 to 3 minutes", "3 to 10 minutes", "10 to 30 minutes", "30 to 60 minutes", "1 hour or more"};
		string bucketString = AnalyticsManager.GetBucketString(timeDiff, thresholds, bucketNames);
		
		AnalyticsManager.TagEvent("App Paused - Free Play Mode", new System.Collections.Generic.Dictionary<string, string>{
			{"Time",bucketString}
		});
	}
}

/*
 * Keeps one persistent object, created before the first scene loads, that owns a full-screen
 * loader overlay and performs every scene switch. LoadSceneInstant swaps audio and loads at once.
 * LoadScene fades the background and loader sprites in; when the loader fade ends, LoadSceneReady
 * swaps the voice and effect sets and starts LoadSceneAsync, which ends in LoadSceneComplete
 * fading the overlay out and DisableFade hiding it. currentScene, previousLoadedScene and
 * previousTime are shared by both paths for analytics and audio unloading. Setup must have run
 * first, because only Setup fills the sprite and blocker fields.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LoaderManager : MonoBehaviour {

	/// <summary>
	/// Backing field for the lazy singleton; the first read of instance creates a GameObject on the
	/// "Loader" layer that survives scene loads.
	/// </summary>
	static LoaderManager _instance = null;
	
	public static LoaderManager instance {
		get {
			if (_instance == null)
			{
				GameObject g = new GameObject("Loader Manager");
				g.layer = LayerMask.NameToLayer("Loader");

				DontDestroyOnLoad(g);

				_instance = g.AddComponent<LoaderManager>();
			}

			return _instance;
		}
	}
	
	/// <summary>
	/// Runs before the first scene loads, so the overlay exists and music is preloaded before any
	/// scene can ask for a load.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Load()
	{ 
		instance.Setup(); 
	}

	tk2dSprite Background;
	tk2dSprite Loader;
	ParticleSystem Particles;
	GameObject InputBlocker;

	string currentScene = "";
	DateTime previousTime = DateTime.Now;
	/// <summary>
	/// Scene left by the most recent load call; its audio sets are unloaded and
	/// getPreviousSceneName returns it.
	/// </summary>
	string previousLoadedScene;

	public void Setup()
	{
		print("Loader Manager Setup!");
		
		// Preload all the time so sounds are available immediately
		CuriousSound.instance.LoadMusicSet( CuriousSoundMusic.All );

		GameObject loaderCamera = Instantiate(Resources.Load<GameObject>("Prefabs/LoaderCamera"));
		loaderCamera.name = "LoaderCamera";
		loaderCamera.transform.SetParent(transform);
		loaderCamera.transform.localPosition = Vector3.zero;

		Background = loaderCamera.transform.Find("Anchor (MiddleCenter)/Background").GetComponent<tk2dSprite>();
		// Both sprites start transparent and inactive, so the first LoadScene fades in from alpha
		// 0.
		Background.color = Background.color.SetAlpha(0.0f);
		Background.gameObject.SetActive(false);

		Particles = loaderCamera.transform.Find("Anchor (MiddleCenter)/Loader/Particles").GetComponent<ParticleSystem>();
		Particles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

		Loader = loaderCamera.transform.Find("Anchor (MiddleCenter)/Loader").GetComponent<tk2dSprite>();
		Loader.color = Loader.color.SetAlpha(0.0f);
		Loader.gameObject.SetActive(false);

		InputBlocker = loaderCamera.transform.Find("Anchor (MiddleCenter)/InputBlocker").gameObject;
		InputBlocker.SetActive(false);

		// The scene open at Setup becomes the first one timed by SceneAnalytics.
		currentScene = Application.loadedLevelName;
		previousTime = DateTime.Now;
	}

	void SceneAnalytics(string sceneName)
	{
		// The clock is reset on every call, so each value is how long the scene being left was on
		// screen, measured from the last load call or from Setup.
		double timePassed = (DateTime.Now - previousTime).TotalSeconds;
		previousTime = DateTime.Now;
		
		float[] thresholds = {10f,30f,60f,180f,600f,1800f,3600f};
		string[] bucketNames = {"0 to 10 seconds", "11 to 30 seconds", "31 to 60 seconds", "1 to 3 minutes", "3 to 10 minutes", "10 to 30 minutes", "30 to 60 minutes", "1 hour or more"};
		string bucketString = AnalyticsManager.GetBucketString((float)timePassed, thresholds, bucketNames);
		AnalyticsManager.TagScreen( sceneName );
		AnalyticsManager.TagEvent("Screen Viewed", new System.Collections.Generic.Dictionary<string, string>{
			{"Screen",sceneName},
			{"Time",bucketString}
		});
	}
	
	/// <summary>
	/// Looks up audio sets by enum member name, so a scene with no matching member loads nothing.
	/// For a scene named X it checks the voice member "Tutorials__X" and the effect member named X
	/// itself; the name match is case-sensitive.
	/// </summary>
	void LoadAudio(string sceneName, bool load)
	{
		CuriousSoundVO vo;
		if( Enum.IsDefined( typeof( CuriousSoundVO ), "Tutorials__" + sceneName ) )
		{
			vo = (CuriousSoundVO)Enum.Parse( typeof( CuriousSoundVO ), "Tutorials__" + sceneName );
			if( load )	CuriousSound.instance.LoadVOSet( vo );
			else		CuriousSound.instance.UnloadVOSet( vo );
		}

		CuriousSoundSFX sfx;
		if( Enum.IsDefined( typeof( CuriousSoundSFX ), sceneName ) )
		{
			sfx = (CuriousSoundSFX)Enum.Parse( typeof( CuriousSoundSFX ), sceneName );
			if( load )	CuriousSound.instance.LoadSFXSet( sfx );
			else		CuriousSound.instance.UnloadSFXSet( sfx );
		}

	}

	void SelectMusic(string sceneName)
	{
		switch(sceneName)
		{
		case "Title":
			CuriousSound.instance.PlayMusicCrossFade( "menu-bg-loop", 1.0f, 1, 1f );
			break;
		default:
			// Every scene except "Title" passes an empty track name to the same cross-fade call.
			CuriousSound.instance.PlayMusicCrossFade( string.Empty, 1.0f, 1, 1f );
			break;
		}
	}

	public void LoadSceneInstant(string sceneName)
	{
		SceneAnalytics(currentScene);
		
		// Order matters: SceneAnalytics must read the old currentScene, and previousLoadedScene
		// must take it before it is overwritten, because LoadAudio unloads by that name.
		previousLoadedScene = currentScene;
		currentScene = sceneName;
			
		BLEToyAPI.instance.ClearMusicFadeOutComplete();
		TutorialManager.instance.HideTutorial();
		CuriousSound.instance.StopVO();
		CuriousSound.instance.StopAllSoundLooping();

		LoadAudio(previousLoadedScene, false);
		LoadAudio(sceneName, true);
		
		SelectMusic(sceneName);
		
		Application.LoadLevel(sceneName);
	}
	
	public void LoadScene(string sceneName)
	{
		SceneAnalytics(currentScene);
		
		previousLoadedScene = currentScene;
		currentScene = sceneName;

		BLEToyAPI.instance.ClearMusicFadeOutComplete();
		TutorialManager.instance.HideTutorial();
		CuriousSound.instance.StopVO();
		CuriousSound.instance.StopAllSoundLooping();

		SelectMusic(sceneName);

		// The id is the sprite's instance ID plus "alpha", so killing it first stops a fade still
		// running on the same sprite, such as LoadSceneComplete's fade-out, before the new fade
		// starts.
		DOTween.Kill(Background.gameObject.GetInstanceID() + "alpha");
		DOTween.ToAlpha( ()=>{ return Background.color; }, x=>Background.color = x, 1.0f, 0.25f )
			.SetEase(Ease.OutCubic)
				.SetId(Background.gameObject.GetInstanceID() + "alpha");

		DOTween.Kill(Loader.gameObject.GetInstanceID() + "alpha");
		// Only the loader tween has OnComplete, so the actual load starts after 0.25 s, once both
		// sprites are opaque.
		DOTween.ToAlpha( ()=>{ return Loader.color; }, x=>Loader.color = x, 1.0f, 0.25f )
			.SetEase(Ease.OutCubic)
				.SetId(Loader.gameObject.GetInstanceID() + "alpha").OnComplete(()=>{ LoadSceneReady(sceneName); });
		
		Background.gameObject.SetActive(true);
		Loader.gameObject.SetActive(true);

		// Input stays blocked until DisableFade runs at the end of the fade-out.
		InputBlocker.SetActive(true);

		// Stopping and clearing before Play restarts the particles from empty instead of
		// continuing the old ones.
		Particles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		Particles.Play();
	}

	void LoadSceneReady(string sceneName)
	{
		LoadAudio(previousLoadedScene, false);
		LoadAudio(sceneName, true);

		// Stops any earlier LoadSceneAsync on this component, so it cannot finish later and fade
		// the overlay out over the new load.
		StopAllCoroutines();
		StartCoroutine(LoadSceneAsync(sceneName));
	}

	IEnumerator LoadSceneAsync(string sceneName)
	{
		AsyncOperation asyncLoad;

		// Loading the small "Loader" scene first unloads the old scene's objects, so
		// UnloadUnusedAssets can free their assets before the target scene loads.
		asyncLoad = Application.LoadLevelAsync("Loader");
		
		yield return asyncLoad;
		
		yield return Resources.UnloadUnusedAssets();	

		asyncLoad = Application.LoadLevelAsync(sceneName);

		yield return asyncLoad;

		LoadSceneComplete();
	}

	void LoadSceneComplete()
	{
		Particles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		
		DOTween.Kill(Background.gameObject.GetInstanceID() + "alpha");
		// The background waits 0.25 s while the loader fades at once, so the loader vanishes
		// first. The background finishes last, at 0.5 s, and that is why it triggers DisableFade.
		DOTween.ToAlpha( ()=>{ return Background.color; }, x=>Background.color = x, 0.0f, 0.25f )
			.SetDelay( 0.25f )
				.SetEase(Ease.OutCubic)
					.SetId(Background.gameObject.GetInstanceID() + "alpha").OnComplete(DisableFade);
		
		DOTween.Kill(Loader.gameObject.GetInstanceID() + "alpha");
		DOTween.ToAlpha( ()=>{ return Loader.color; }, x=>Loader.color = x, 0.0f, 0.25f )
			.SetEase(Ease.OutCubic)
				.SetId(Loader.gameObject.GetInstanceID() + "alpha");
	}

	void DisableFade()
	{
		Background.gameObject.SetActive(false);
		Loader.gameObject.SetActive(false);
		InputBlocker.SetActive(false);
	}

	public string getPreviousSceneName()
	{
		return previousLoadedScene;
	}
}

/*
 * Runs the level-select menu: a split screen of three sliders, each of which opens a section menu
 * (pots, lumiere or clocksworth) with its own tutorial. Clicking a slider pushes the side sliders
 * off screen, fades the icons out and animates the section in. The back button reverses this, or
 * loads the title scene when no section is open. The shared animating flag blocks new clicks until
 * a section menu calls doneAnimating, and the state field records which section the back button
 * must close.
 */
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class MainMenuManager : MonoBehaviour {
	enum State {splitScreen, connectDots, blockCoding, freeDraw}
	/// <summary>
	/// Tracks the open section; splitScreen means no section is open, so the back button leaves the
	/// menu.
	/// </summary>
	State state = State.splitScreen;

	Camera mainCam;
	public tk2dUIItem leftSlider;
	public tk2dUIItem rightSlider;
	public tk2dUIItem middleSlider;
	public tk2dUIItem backButton;

	float leftSliderTargetPosition;
	float rightSliderTargetPosition;

	public Lumiere_Menu lumiereMenu;
	public Pots_Menu potsMenu;
	public Clockswoth_Menu clocksworthMenu;

	public tk2dSprite[] icons;
	/// <summary>
	/// Set in Awake, so the most recently awakened menu is the one other scripts reach.
	/// </summary>
	public static MainMenuManager instance;
	/// <summary>
	/// Set when a slide or back transition starts and cleared only through doneAnimating, so
	/// overlapping tweens are ignored.
	/// </summary>
	bool animating = false;
	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {
		if(SaveManager.CheckToyConnected())
		{
			ToyManager.instance.AddCallbacks();
		}

		if(SaveManager.ShowConnectionPopup && !SaveManager.CheckToyConnected())
		{
			SaveManager.ShowConnectionPopup = false;
			ToyManager.instance.ShowConnectionPopup();
		}
		else
		{
			// Start the level select tutorial
			TriggerLevelTutorial();
		}
		// The toy display is shown whichever branch above ran.
		ToyManager.instance.ShowDisplay ();

		mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();
		leftSlider.OnClickUIItem += OnSliderClick;
		rightSlider.OnClickUIItem += OnSliderClick;
		middleSlider.OnClickUIItem += OnSliderClick;

		// Doubling the top-right corner in world space gives the screen size when the camera is
		// centred on the origin; e.g. a top-right x of 3 gives a width of 6.
		Vector2 screenSize = mainCam.ViewportToWorldPoint(new Vector2(1,1))*2f;

		// With a width of 6, the left target is -3 + 2 = -1 and the right target is 3 - 2 = 1,
		// splitting the screen into thirds.
		leftSliderTargetPosition = -screenSize.x/2f + screenSize.x/3f;
		rightSliderTargetPosition = screenSize.x/2f - screenSize.x/3f;

		leftSlider.transform.position = new Vector3(leftSliderTargetPosition, leftSlider.transform.position.y, leftSlider.transform.position.z);
		rightSlider.transform.position = new Vector3(rightSliderTargetPosition, rightSlider.transform.position.y, rightSlider.transform.position.z);

		backButton.OnDown += backButtonDown;
		backButton.OnUp += backButtonOut;
		backButton.OnClick += backButtonClick;

		// Section menus start unclickable so that in split screen only the sliders receive input.
		enableCollidersOfSection(clocksworthMenu.gameObject, false);
		enableCollidersOfSection(potsMenu.gameObject, false);
		enableCollidersOfSection(lumiereMenu.gameObject, false);

		// Returning from a level reopens its section at once, skipping the slide animation.
		string sceneName = LoaderManager.instance.getPreviousSceneName();
		if(sceneName == "Connect"){
			startInSection("pots");
		}else if(sceneName == "Coding"){
			startInSection("lumiere");
		}
	}

	public void TriggerLevelTutorial()
	{
		// Highlight all the level select icons 
		GameObject sliderLeft = GameObject.Find("SliderLeft");
		GameObject sliderRight = GameObject.Find("SliderRight");
		
		TutorialData data = new TutorialData("tut-levelselect-1");
		data.showFade = false;
		data.useGeneralClicker = true;
		data.showCharacter = false;
		data.showHighlight = true;
		data.autoDismiss = true;
		data.autoDismissTime = 0.5f;
		data.delay = 1f;
		// Gives the midpoint between the two sliders when the right one lies to the right; with
		// sliders at -1 and 1 the x is 1 - 2 * 0.5 = 0, and the width below is 2.
		data.highlightPos = new Vector2(sliderRight.transform.position.x -  Mathf.Abs(sliderLeft.transform.position.x - sliderRight.transform.position.x) *0.5f,0);
		data.highlightSize = new Vector2(Mathf.Abs(sliderLeft.transform.position.x - sliderRight.transform.position.x) , 1536);
		TutorialManager.instance.ShowTutorial(data);
	}

	void OnSliderClick(tk2dUIItem item){
		if (animating) {
			return;
		}

		animating = true;
		CuriousSound.instance.PlaySound("level-select",CuriousSoundSFX.LevelSelect);

		// With a width of 6, the off-screen targets are 3 + 100 = 103 or -103, far past either
		// edge.
		Vector2 screenSize = mainCam.ViewportToWorldPoint(new Vector2(1,1))*2f;

		switch(item.name){
		case "SliderLeft":
			state = State.connectDots;
			leftSliderTargetPosition = screenSize.x/2f + 100f;
			rightSliderTargetPosition = screenSize.x/2f + 100f;
			potsMenu.AnimateIn(doneAnimating); 
			enableCollidersOfSection(potsMenu.gameObject, true);
			TriggerPottsTutorial();
			break;
		// Unlike the other two sections, opening this one triggers no tutorial.
		case "SliderRight":
			state = State.freeDraw;
			leftSliderTargetPosition = -screenSize.x/2f - 100f;
			rightSliderTargetPosition = -screenSize.x/2f - 100f;
			clocksworthMenu.AnimateIn(doneAnimating);
			enableCollidersOfSection(clocksworthMenu.gameObject, true);
			break;
		case "SliderMiddle":
			state = State.blockCoding;
			leftSliderTargetPosition = -screenSize.x/2f - 100f;
			rightSliderTargetPosition = screenSize.x/2f + 100f;
			lumiereMenu.AnimateIn(doneAnimating); 
			enableCollidersOfSection(lumiereMenu.gameObject, true);
			TriggerLumiereTutorial();
			break;
		}

		// Both side sliders move over one second, while the chosen section's menu runs its own
		// animation and clears animating through the callback.
		leftSlider.transform.DOMove(new Vector3(leftSliderTargetPosition, leftSlider.transform.position.y, leftSlider.transform.position.z), 1f).SetEase(Ease.InOutCubic);
		rightSlider.transform.DOMove(new Vector3(rightSliderTargetPosition, rightSlider.transform.position.y, rightSlider.transform.position.z), 1f).SetEase(Ease.InOutCubic);
		// All three slider colliders stay off until the back button restores split screen.
		leftSlider.GetComponent<BoxCollider2D>().enabled = false;
		rightSlider.GetComponent<BoxCollider2D>().enabled = false;
		middleSlider.GetComponent<BoxCollider2D>().enabled = false;
		
		fadeIconsTo(0);
	}

	/// <summary>
	/// Places the sliders and the section menu in their final positions without tweens, so
	/// animating is never set here.
	/// </summary>
	void startInSection(string section)
	{
		// Reset the icons so they do not show before the animation has completed
		for(int i =0; i<icons.Length; i++)
		{
			icons[i].color = new Color(icons[i].color.r,icons[i].color.g,icons[i].color.b,0);
		}

		Vector2 screenSize = mainCam.ViewportToWorldPoint(new Vector2(1,1))*2f;
		switch(section){
		case "pots":
			state = State.connectDots;
			leftSliderTargetPosition = screenSize.x/2f + 100f;
			rightSliderTargetPosition = screenSize.x/2f + 100f;
			potsMenu.AnimateInInstant ();
			enableCollidersOfSection(potsMenu.gameObject, true);
			TriggerPottsTutorial();
			break;
		case "lumiere":
			state = State.blockCoding;
			leftSliderTargetPosition = -screenSize.x/2f - 100f;
			rightSliderTargetPosition = screenSize.x/2f + 100f;
			lumiereMenu.AnimateInInstant();
			enableCollidersOfSection(lumiereMenu.gameObject, true);
			TriggerLumiereTutorial();
			break;
		}
		
		leftSlider.transform.position = new Vector3(leftSliderTargetPosition, leftSlider.transform.position.y, leftSlider.transform.position.z);
		rightSlider.transform.position = new Vector3(rightSliderTargetPosition, rightSlider.transform.position.y, rightSlider.transform.position.z);
		leftSlider.GetComponent<BoxCollider2D>().enabled = false;
		rightSlider.GetComponent<BoxCollider2D>().enabled = false;
		middleSlider.GetComponent<BoxCollider2D>().enabled = false;

	}
	void doneAnimating(){
		animating = false;
	}
	void TriggerLumiereTutorial()
	{
		// The second Lumiere tutorial needs both earlier sections complete and a "book_0" object
		// in the scene; otherwise the first tutorial plays again.
		if(SaveManager.CheckSectionComplete("lumiere-menu")&& SaveManager.CheckSectionComplete("coding") && GameObject.Find("book_0") != null)
		{
			// Trigger the second tutorial for lumiere
			if(!SaveManager.CheckSectionComplete("lumiere2nd-menu"))
			{
				TutorialData data = new TutorialData("tut-lumiere2nd-1");
				data.showFade = false;
				data.useGeneralClicker = true;
				data.autoDismiss = true;
				data.showCharacter = false;
				TutorialManager.instance.ShowTutorial(data);
			}
			else
			{
				// The voice line plays only once, because the saved flag is set before playing.
				if(SaveManager.LumiereIntroPlayed==false)
				{
					SaveManager.LumiereIntroPlayed = true;
					CuriousSound.instance.PlayVO("1.7", CuriousSoundVO.Tutorials__LevelSelect);
				}
			}
		}
		else
		{
			// Start the level select tutorial
			TutorialData data = new TutorialData("tut-lumiere-1");
			data.showFade = false;
			data.useGeneralClicker = true;
			data.autoDismiss = true;
			data.showCharacter = false;
			TutorialManager.instance.ShowTutorial(data);
		}
	}
	
	void TriggerPottsTutorial()
	{
		// The second Potts tutorial requires all four connect sections complete; any one missing
		// shows the first tutorial.
		if(SaveManager.CheckSectionComplete("connect")&& SaveManager.CheckSectionComplete("connect-end") && SaveManager.CheckSectionComplete("connect-play") && SaveManager.CheckSectionComplete("connect-reveal"))
		{
			// Trigger the second tutorial for Potts
			if(!SaveManager.CheckSectionComplete("potts2nd-menu"))
			{
				TutorialData data = new TutorialData("tut-potts2nd-1");
				data.showFade = false;
				data.useGeneralClicker = true;
				data.autoDismiss = true;
				data.showCharacter = false;
				TutorialManager.instance.ShowTutorial(data);
			}else
			{
				if(SaveManager.PottsIntroPlayed==false)
				{
					SaveManager.PottsIntroPlayed = true;
					CuriousSound.instance.PlayVO("2.34", CuriousSoundVO.Tutorials__LevelSelect);
				}
			}
		}
		else
		{
			// Start the level select tutorial
			TutorialData data = new TutorialData("tut-potts-1");
			data.showFade = false;
			data.useGeneralClicker = true;
			data.autoDismiss = true;
			data.showCharacter = false;
			TutorialManager.instance.ShowTutorial(data);
		}
	}

	void enableCollidersOfSection(GameObject section, bool enabled=true)
	{
		// GetComponentsInChildren also returns colliders on the section object itself, but skips
		// inactive children.
		Collider2D[] colliders = section.GetComponentsInChildren<Collider2D>();
		for(int i=0; i < colliders.Length; i++)
		{
			colliders[i].enabled = enabled;
		}
	}

	void backButtonDown(){
		// Pressing shrinks the button at once, and release tweens it back with an OutBack
		// overshoot.
		backButton.transform.localScale = new Vector3(0.9f,0.9f,0.9f);
	}
	void backButtonOut(){
		backButton.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
	}
	void backButtonClick(){
		if (animating) {
			return;
		}

		CuriousSound.instance.PlaySound("level-select-down",CuriousSoundSFX.LevelSelect);
		animating = true;


		// In split screen there is no menu to animate out, so the flag is cleared at once; this
		// must happen before goHome, which returns early while animating is true.
		switch(state){
		case State.blockCoding:
			lumiereMenu.AnimateOut(doneAnimating); 
			break;
		case State.connectDots:
			potsMenu.AnimateOut(doneAnimating); 
			break;
		case State.freeDraw:
			CuriousSound.instance.StopVO();
			clocksworthMenu.AnimateOut(doneAnimating);
			break;
		case State.splitScreen:
			doneAnimating();
			break;
		}

		// All section colliders are switched off whichever section was open, so the hidden menus
		// cannot be clicked.
		enableCollidersOfSection(clocksworthMenu.gameObject, false);
		enableCollidersOfSection(potsMenu.gameObject, false);
		enableCollidersOfSection(lumiereMenu.gameObject, false);

		if(state!=State.splitScreen){
			
			// Restores the same one-third positions that Start computes.
			Vector2 screenSize = mainCam.ViewportToWorldPoint(new Vector2(1,1))*2f;
			
			leftSliderTargetPosition = -screenSize.x/2f + screenSize.x/3f;
			rightSliderTargetPosition = screenSize.x/2f - screenSize.x/3f;
			
			state = State.splitScreen;
			leftSlider.GetComponent<BoxCollider2D>().enabled = true;
			rightSlider.GetComponent<BoxCollider2D>().enabled = true;
			middleSlider.GetComponent<BoxCollider2D>().enabled = true;
			// The half-second delay brings the icons back while the sliders are still sliding in.
			fadeIconsTo(1f, 0.5f);
		}else{
			goHome();
		}
		
		// When goHome has loaded the title scene, these tweens still start, back toward the
		// targets already stored.
		leftSlider.transform.DOMove(new Vector3(leftSliderTargetPosition, leftSlider.transform.position.y, leftSlider.transform.position.z), 1f).SetEase(Ease.InOutCubic);
		rightSlider.transform.DOMove(new Vector3(rightSliderTargetPosition, rightSlider.transform.position.y, rightSlider.transform.position.z), 1f).SetEase(Ease.InOutCubic);
		
	}
	
	void goHome(){
		if(animating)
			return;

		CuriousSound.instance.PlaySound("BackButton");
		LoaderManager.instance.LoadScene("Title");
	}
	/// <summary>
	/// The sprite local is declared inside the loop, so each closure animates its own icon; each
	/// fade lasts 0.25 seconds after the given delay.
	/// </summary>
	void fadeIconsTo(float value, float delay=0){
		for(int i=0; i<icons.Length; i++){
			tk2dSprite sprite = icons[i];

			DOTween.To(()=> sprite.color.a, a => sprite.color = new Color (sprite.color.r, sprite.color.g, sprite.color.b, a), value, 0.25f).SetDelay(delay);
		}

	}
}

/*
 * Slides a menu group (background, cogsworth, column and banners) horizontally with one-second
 * OutExpo tweens and then opens the free-draw scene. AnimateIn either plays an intro voice line
 * once and loads the Draw scene when that line reports completion, or waits one second and loads
 * it directly. Both paths end in loadFreeDraw, which restores the connection status display, stops
 * voice playback, hides the tutorial and switches scenes. Start must run before AnimateOut,
 * because AnimateOut returns each part to the x positions Start recorded.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Clockswoth_Menu : MonoBehaviour {
	public delegate void DoneAnimating();

	public Transform cogsworth;
	public Transform column;
	public Transform banners;
	private float initBgPos;
	private float initCogsworthPos;
	private float initColumnPos;
	private float initBannersPos;

	/// <summary>
	/// Only x coordinates are captured; every tween keeps each object's current y and z.
	/// </summary>
	void Start(){
		initBgPos = transform.position.x;
		initCogsworthPos = cogsworth.position.x;
		initColumnPos = column.position.x;
		initBannersPos = banners.position.x;
	}

	void Update(){
		
	}

	
	/// <summary>
	/// Only the background tween carries the completion callback; the other three tweens run for
	/// the same second but are not awaited.
	/// </summary>
	public void AnimateOut(DoneAnimating doneAnimating = null){
		transform.DOMove(new Vector3(initBgPos, transform.position.y, transform.position.z), 1.0f)
			.OnComplete(() => {if(doneAnimating != null)doneAnimating();})
				.SetEase(Ease.OutExpo);

		cogsworth.DOMove(new Vector3(initCogsworthPos, cogsworth.position.y, cogsworth.position.z), 1.0f)
			.SetEase(Ease.OutExpo);
		column.DOMove(new Vector3(initColumnPos, column.position.y, column.position.z), 1.0f)
			.SetEase(Ease.OutExpo);
		banners.DOMove(new Vector3(initBannersPos, banners.position.y, banners.position.z), 1.0f)
			.SetEase(Ease.OutExpo);

        ToyManager.instance.getConnectionStatusDisplayUIItem().enabled = true;
    }

	public void AnimateIn(DoneAnimating doneAnimating = null){
		ToyManager.instance.enableOpenPopup = false;
		// The flag is saved before the voice line starts, so every later entry takes the
		// one-second delayed path instead.
		if(!SaveManager.CogsworthIntroPlayed)
		{
			SaveManager.CogsworthIntroPlayed = true;
			// Removing before adding keeps a single subscription when AnimateIn runs more than
			// once.
			CuriousSound.instance.OnVOComplete-= startFreeDraw;
			CuriousSound.instance.OnVOComplete+= startFreeDraw;
		    CuriousSound.instance.PlayVO("3.1", CuriousSoundVO.Tutorials__LevelSelect).SetID("clocksworth_continue");
            ToyManager.instance.getConnectionStatusDisplayUIItem().enabled = false;
        }
        else
        {
            StartCoroutine(startFreeDrawIn(1));
        }
        transform.DOMove(new Vector3(0, transform.position.y, transform.position.z), 1.0f)
            .OnComplete(() => {
            if (doneAnimating != null) doneAnimating();
            ToyManager.instance.enableOpenPopup = true;
        })
        .SetEase(Ease.OutExpo);

        cogsworth.DOMove(new Vector3(initCogsworthPos - 500, cogsworth.position.y, cogsworth.position.z), 1.0f)
			.SetEase(Ease.OutExpo);
		column.DOLocalMove(new Vector3(-491, column.localPosition.y, column.localPosition.z), 1.0f)
			.SetEase(Ease.OutExpo);
		banners.DOLocalMove(new Vector3(80, 284, -1), 1.0f)
			.SetEase(Ease.OutExpo);
	}

    private void startFreeDraw(string id)
    {
        CuriousSound.instance.OnVOComplete -= startFreeDraw;
        if(id == "clocksworth_continue")
           loadFreeDraw();
    }

    private IEnumerator startFreeDrawIn(float delay)
    {
        yield return new WaitForSeconds(delay);
        loadFreeDraw();
    }

    private void loadFreeDraw()
    {
        ToyManager.instance.getConnectionStatusDisplayUIItem().enabled = true;
        AnalyticsManager.TagEvent ("Selection Menu - Free Draw Selected");
        CuriousSound.instance.StopVO();
		TutorialManager.instance.HideTutorial();
        LoaderManager.instance.LoadScene("Draw");
    }
}

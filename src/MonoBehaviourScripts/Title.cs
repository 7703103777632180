/*
 * Drives the title screen: clicks on the assigned tk2d buttons are routed by GameObject name
 * either to scene loads or to a slide between the title and the legal panel. Start hides the toy
 * display and picks the legal and back buttons out of the same array, so both must be in buttons
 * under exactly those names. The title transform and legalManager move together, while the two
 * buttons swap through scale tweens.
 */
using UnityEngine;
using DG.Tweening;

public class Title : MonoBehaviour {

	public tk2dUIItem[] buttons;
    public legalManager legalMenu;

    tk2dUIItem legalButton;
    tk2dUIItem legalBackButton;
    
	/// <summary>
	/// Handlers are added on enable and removed on disable, so a disabled title never reacts and
	/// re-enabling does not subscribe twice.
	/// </summary>
	void OnEnable()
	{
		// Adding button click delegates
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnClickUIItem += ButtonClick;
		}
	}
	
	void OnDisable()
	{
		// Removing button click delegates
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnClickUIItem -= ButtonClick;
		}
	}
	
	void Awake()
	{
        Application.targetFrameRate = 60;
    }

	void Start()
	{
        ToyManager.instance.HideDisplay();

        for(int i = 0; i < buttons.Length; i++)
		{
            string name = buttons[i].name;
            if(name == "LegalButton")
            {
                legalButton = buttons[i];
            }
            if(name == "LegalBackButton")
            {
                legalBackButton = buttons[i];
            }
        }

	}
	
	public void ButtonClick(tk2dUIItem item) {

		switch(item.name)
		{
			case "PlayButton":
				CuriousSound.instance.PlaySound("CodingButton", 1, 1);
			    
                LoaderManager.instance.LoadScene("LevelSelect");                
			break;
			
			case "HiddenAPIButton":
                ToyManager.instance.RemoveCallbacks();
				CuriousSound.instance.PlaySound("ConnectButton",1, 1);
				LoaderManager.instance.LoadScene("BLEToyAPI");
            break;

            case "LegalButton":
                CuriousSound.instance.PlaySound("info-button", 1, 1);
                switchToLegal();
            break;

            case "LegalBackButton":
                CuriousSound.instance.PlaySound("info-button", 1, 1);
                switchToTitle();
            break;
		}
	}

    void switchToLegal()
    {
        // The back button only appears after the legal button has shrunk to zero over 0.25s; it
        // starts at zero scale so it grows in rather than popping.
        legalButton.transform.DOScale(Vector3.zero, 0.25f).OnComplete(()=>
            {
                legalButton.gameObject.SetActive(false);
                legalBackButton.transform.localScale = Vector3.zero;
                legalBackButton.gameObject.SetActive(true);
                legalBackButton.transform.DOScale(Vector3.one, 0.25f);
            });
        transform.DOMove(new Vector3 (0, -1000, 0), 1f);
        legalMenu.animateIn();
    }

    void switchToTitle()
    {
        legalBackButton.transform.DOScale(Vector3.zero, 0.25f).OnComplete(()=>
            {
                legalBackButton.gameObject.SetActive(false);
                legalButton.gameObject.SetActive(true);
                legalButton.transform.DOScale(Vector3.one, 0.25f);
            });
        transform.DOMove(new Vector3 (0, 0, 0), 1f);
        legalMenu.animateOut();
    }
}

/*
 * Runs the legal panel: three sections slide horizontally under a shared parent when their tab
 * buttons are clicked, and dragging a slider to its end wipes saved progress and restarts the app.
 * Tab clicks are ignored while a slide is running. Title calls animateIn and animateOut to move
 * the panel on and off screen. Start must run before the slider is touched, because it caches the
 * camera, the slider's rest position and its icon sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.IO;

public class legalManager : MonoBehaviour {

    private enum LegalSection { userAgreement, trashProgress, privacyPolicy };
    /// <summary>
    /// The section currently centred; each transition reads it to decide which side the new section
    /// enters from.
    /// </summary>
    private LegalSection section;

    public tk2dUIItem[] buttons;
    public Transform sectionsParent;
    public Transform userAgreementSection;
    public Transform trashProgressSection;
    public Transform privacyPolicySection;

    public tk2dUIItem slider;
    public float sliderLength;
    Tween sliderTween;
    Vector3 sliderInitialPosition;
    bool sliderGrabbed;
    Vector3 sliderGrabbedPoint;
    tk2dSprite sliderIcon;

    Camera mainCam;
    float sliderTravel;

    /// <summary>
    /// Blocks tab clicks until the current sectionsParent slide finishes, so a second click cannot
    /// start a slide mid-tween.
    /// </summary>
    bool animating;

    public tk2dSprite fadeToBlack;


    void OnEnable()
    {
        for(int x = 0; x < buttons.Length; x++)
        {
            buttons[x].OnClickUIItem += onClick;
        }
        slider.OnDown += sliderDown;
        slider.OnRelease += sliderRelease;
    }

    void OnDisable()
    {
        for(int x = 0; x < buttons.Length; x++)
        {
            buttons[x].OnClickUIItem -= onClick;
        }
        slider.OnDown -= sliderDown;
        slider.OnRelease -= sliderRelease;
    }

    void Start()
    {
        section = LegalSection.userAgreement;

        mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();
        sliderInitialPosition = slider.transform.localPosition;
        sliderIcon = slider.transform.GetChild(0).GetComponent<tk2dSprite>();
    }

    void Update()
    {
        if(sliderGrabbed)
        {
            // Travel is the pointer's world X minus the X where the drag began, clamped to [0,
            // sliderLength]; e.g. grab at 10, pointer at 60 and length 40 give 40.
            sliderTravel = mainCam.ScreenToWorldPoint(Input.mousePosition).x - sliderGrabbedPoint.x;
            sliderTravel = Mathf.Max(sliderTravel, 0);
            sliderTravel = Mathf.Min(sliderTravel, sliderLength);
            slider.transform.localPosition = sliderInitialPosition + new Vector3(sliderTravel, 0, 0);

            // Within 2 units of the end the icon switches to the check sprite, showing that a
            // release here will reset.
            if(sliderLength - sliderTravel < 2)
            {
                sliderIcon.SetSprite("gem_check");
            }
            else
            {
                sliderIcon.SetSprite("gem_trash");
            }
        }
    }
    
    void sliderRelease()
    {
        sliderGrabbed = false;
        sliderTween = slider.transform.DOLocalMove(sliderInitialPosition, 0.25f).SetEase(Ease.OutCubic);

        if(sliderLength - sliderTravel < 2)
        {
            // Setting sliderGrabbed again keeps Update tracking the pointer during the 0.25s fade;
            // ResetApp runs once the fade's alpha reaches 1.
            sliderGrabbed = true;
            DOTween.To(()=> fadeToBlack.color.a, x=> fadeToBlack.color = new Color(fadeToBlack.color.r, fadeToBlack.color.g, fadeToBlack.color.b, x), 1f, 0.25f)
                .OnComplete(()=> 
                    {
                        ResetApp();
                    });
        }
    }

    void sliderDown()
    {
        sliderTween.Kill();
        sliderGrabbed = true;
        // The grab point is stored in world space so Update measures travel from where the press
        // landed, not from the slider's origin.
        sliderGrabbedPoint = mainCam.ScreenToWorldPoint(Input.mousePosition);
    }

    void onClick(tk2dUIItem item)
    {
        if(animating)
            return;

        switch(item.gameObject.name)
        {
            case "UserAgreementButton":
                if(section != LegalSection.userAgreement)
                {
                    animating = true;

                    // Sections sit 2500 units apart; the old section is placed at 2500 so that,
                    // with sectionsParent at -2500, it stays on screen until the parent slides to
                    // 0 and brings user agreement in from the left.
                    if(section == LegalSection.trashProgress)
                    {
                        trashProgressSection.SetLocalPosX(2500);
                        privacyPolicySection.SetLocalPosX(5000);
                    }
                    else// case if(section == LegalSection.privacyPolicy)
                    {
                        privacyPolicySection.SetLocalPosX(2500);
                        trashProgressSection.SetLocalPosX(5000);
                    }

                    userAgreementSection.SetLocalPosX(0);

                    sectionsParent.SetLocalPosX(-2500);
                    sectionsParent.DOLocalMoveX(0, 0.5f).OnComplete(()=> {animating = false;});

                    section = LegalSection.userAgreement;
                    // The newly shown section is scrolled back to the top;
                    // verticalNormalizedPosition 1 is the top of a ScrollRect.
                    userAgreementSection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
                }
            break;

            case "TrashProgressButton":
                if(section != LegalSection.trashProgress)
                {
                    animating = true;

                    // From user agreement, that section sits at -2500 and the parent at 2500, so
                    // it starts centred and trash progress slides in from the right; from privacy
                    // policy the mirrored offsets apply.
                    if(section == LegalSection.userAgreement)
                    {
                        privacyPolicySection.SetLocalPosX(-5000);
                        userAgreementSection.SetLocalPosX(-2500);

                        sectionsParent.SetLocalPosX(2500);
                    }
                    else// case if(section == LegalSection.privacyPolicy)
                    {
                        userAgreementSection.SetLocalPosX(5000);
                        privacyPolicySection.SetLocalPosX(2500);

                        sectionsParent.SetLocalPosX(-2500);
                    }

                    trashProgressSection.SetLocalPosX(0);

                    sectionsParent.DOLocalMoveX(0, 0.5f).OnComplete(()=> {animating = false;});

                    section = LegalSection.trashProgress;
                }
            break;

            case "PrivacyPolicyButton":
                if(section != LegalSection.privacyPolicy)
                {
                    animating = true;

                    // Privacy policy always enters from the right: whichever section was showing
                    // is placed at -2500 and the parent at 2500.
                    if(section == LegalSection.trashProgress)
                    {
                        trashProgressSection.SetLocalPosX(-2500);
                        userAgreementSection.SetLocalPosX(-5000);
                    }
                    else// case if(section == LegalSection.userAgreement)
                    {
                        userAgreementSection.SetLocalPosX(-2500);
                        trashProgressSection.SetLocalPosX(-5000);
                    }


                    privacyPolicySection.SetLocalPosX(0);
                    sectionsParent.SetLocalPosX(2500);

                    sectionsParent.DOLocalMoveX(0, 0.5f).OnComplete(()=> {animating = false;});
                    section = LegalSection.privacyPolicy;
                    privacyPolicySection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
                }
            break;
        }
    }

    public void animateIn()
    {
        // Moves the panel on screen over one second while keeping its z, and resets both
        // scrollable sections to the top.
        transform.DOMove(new Vector3(0, -128, transform.position.z), 1f);

        userAgreementSection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        privacyPolicySection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    public void animateOut()
    {
        // Moves the panel off screen and scrolls both sections back to the top.
        transform.DOMove(new Vector3(0, -1496, transform.position.z), 1f);

        userAgreementSection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        privacyPolicySection.Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    private void switchToSection(LegalSection toSection)
    {
        if(toSection == section)
            return;
    }
    

    void OnDrawGizmos()
    {
        if(slider != null)
        {
            // Editor aid: draws the slider's travel line and a sphere at its end, where a release
            // triggers a reset.
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(slider.transform.position, slider.transform.position + Vector3.right * sliderLength);
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(slider.transform.position + Vector3.right * sliderLength, 100);
        }
    }


    /// <summary>
    /// Recursively deletes the localuser folder under persistentDataPath if present, resets
    /// SaveManager, deletes all PlayerPrefs, then loads the Init scene immediately.
    /// </summary>
    void ResetApp()
    {
        CuriousSound.instance.PlaySound("BackButton",1, 1);

    //clear app save file
        string localUserDir = Application.persistentDataPath + "/localuser";
        if (Directory.Exists(localUserDir))
        { 
            DirectoryInfo localUserInfo = new DirectoryInfo(localUserDir);
            localUserInfo.Delete(true);
        }

    //clear all PlayerPrefs
        SaveManager.Reset();
        SaveManager.LoadGeneral();
        
        PlayerPrefs.DeleteAll();

    //load init
        LoaderManager.instance.LoadSceneInstant("Init");
    }
}

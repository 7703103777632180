/*
 * Drives the popup that asks whether to play with the toy online or offline. Each item in items
 * gets press feedback: it shrinks on press and springs back on release. A click either starts
 * connecting through ToyManager or switches to offline mode, and tags the choice for analytics in
 * both cases. Handlers are attached in OnEnable and detached in OnDisable, so they only act while
 * the popup is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using LunchBox;

public class ConnectionPopup : MonoBehaviour
{
    public tk2dUIItem[] items;
    /// <summary>
    /// Pairs with OnDisable so that re-enabling the popup does not stack handlers.
    /// </summary>
    private void OnEnable()
    {
        foreach (var item in items)
        {
            item.OnDownUIItem += HandleDown;
            item.OnReleaseUIItem += HandleRelease;
            item.OnClickUIItem += HandleClick;
        }
    }

    private void OnDisable()
    {
        foreach (var item in items)
        {
            item.OnDownUIItem -= HandleDown;
            item.OnReleaseUIItem -= HandleRelease;
            item.OnClickUIItem -= HandleClick;
        }
    }

    void Start()
    {
        // Plays a voice-over prompt only when no toy connection is on record.
        if (!SaveManager.CheckToyConnected())
        {
            CuriousSound.instance.PlayVO("0.1", 1.0f, 0.0f);
        }
    }

    private void HandleDown(tk2dUIItem item)
    {
        // The online button animates its child named "button" instead of itself, so a missing
        // child would fail here.
        if (item.name == "OnlineButton")
        {
            // Killing any running tween first keeps a release tween from overwriting the pressed
            // scale.
            DOTween.Kill(item.transform.Find("button"));
            item.transform.Find("button").localScale = Vector3.one * 0.95f;
        }
        else
        {
            DOTween.Kill(item.transform);
            item.transform.localScale = Vector3.one * 0.95f;
        }
    }

    private void HandleRelease(tk2dUIItem item)
    {
        if (item.name == "OnlineButton")
        {
            DOTween.Kill(item.transform.Find("button"));
            // Returns the button to full size over 0.5 s with an overshooting ease.
            item.transform.Find("button").DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        }
        else
        {
            DOTween.Kill(item.transform);
            item.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        }
    }

    private void HandleClick(tk2dUIItem item)
    {
        switch (item.name)
        {
            case "OnlineButton":
                // Online mode is set before the connection check, so both branches leave the toy
                // in online mode.
                SaveManager.DollOfflineMode = false;
                if (BLEToyAPI.instance.ToyIsConnected())
                {
                    // We're connected, so just show the options popup
                    ToyManager.instance.AddCallbacks();
                    ToyManager.instance.HideConnectionPopup(false, false);
                }
                else
                {
                    // We're not connect, so start scanning
                    TutorialData d = new TutorialData("tut-intro-1");
                    d.useSharedVO = true;
                    d.showFade = false;
                    d.useGeneralClicker = false;
                    d.disableItems = false;
                    d.showCharacter = false;
                    d.autoDismiss = true;
                    TutorialManager.instance.ShowTutorial(d);


                    ToyManager.instance.ResetAndStartScan();
                    ToyManager.instance.AddCallbacks();
                    ToyManager.instance.HideConnectionOnly();
                    ToyManager.instance.StartSearching();

                    // Tagging Analytics
                    string tag = "Doll Connection - Button Chosen";
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Button", "online");
                    // Analytics are tagged only when a scan is started, not when the toy is
                    // already connected.
                    AnalyticsManager.TagEvent(tag, properties);
                }
                break;
            case "OfflineButton":
                //stop menu toy motors from spinning.
                BLEToyAPI.instance.StopMotors(BLEToyMotorState.Brake);

                // Offline mode is set before the popup is hidden and ToyManager's toy callbacks
                // are removed.
                SaveManager.DollOfflineMode = true;
                ToyManager.instance.HideConnectionPopup(false, true);
                ToyManager.instance.RemoveCallbacks();

                // Tagging Analytics
                string tag2 = "Doll Connection - Button Chosen";
                Dictionary<string, string> properties2 = new Dictionary<string, string>();
                properties2.Add("Button", "offline");
                AnalyticsManager.TagEvent(tag2, properties2);
                SaveManager.AddNoToDoll();
                break;
            default:
                break;
        }
    }
}

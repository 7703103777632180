/*
 * Opens linkURL in a web view when this item is tapped. Press and release positions are compared
 * in world units, and a release more than TapDistance away from the press counts as a drag and is
 * ignored.
 */
using UnityEngine;
using Prime31;

public class LinkItem : MonoBehaviour {

    public string linkURL;

    private Vector2 StartPos;
    private float TapDistance = 30f;

    void OnEnable()
    {
        GetComponent<tk2dUIItem>().OnDownUIItem += HandleOnDownUIItem;
        GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleOnUpUIItem;
    }

    void OnDisable()
    {
        GetComponent<tk2dUIItem>().OnDownUIItem -= HandleOnDownUIItem;
        GetComponent<tk2dUIItem>().OnReleaseUIItem -= HandleOnUpUIItem;
    }

    void HandleOnDownUIItem(tk2dUIItem obj)
    {
        // The press position is converted to world space with the main camera, so TapDistance is
        // measured in world units.
        StartPos = Camera.main.ScreenToWorldPoint(obj.Touch.position);
    }
    void HandleOnUpUIItem(tk2dUIItem obj)
    {
        Vector2 pos = Camera.main.ScreenToWorldPoint(obj.Touch.position);
        float distance = Vector2.Distance(StartPos, pos);

        if (distance > TapDistance)
        {
            return;
        }
        EtceteraAndroid.showCustomWebView(linkURL, true, false);
    }
}

/*
 * Fills the sibling UI Text with the string at IDPath, and at Index if non-negative, each time the
 * object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CuriousLocalizationItem : MonoBehaviour
{
    public string IDPath;
    public int Index = -1;

    private void OnEnable()
    {
        Text textObject = GetComponent<Text>();

        if(textObject != null)
        {
            textObject.text = CuriousLocalization.GetLocalizedString(IDPath, Index);
        }
    }

}

/*
 * One entry in the settings language list. Pressing it passes its own label text to
 * SettingsPopup.SetLanguage, and ColorOn switches the background and label between their selected
 * and unselected colors.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class LanguageButtonItem : MonoBehaviour
{
    public int Index;

    public Image BackgroundImage;
    public Text LanguageText;

    [Space]
    public SettingsPopup SettingsPopup;

    [Space]
    public Color BackgroundColorOn;
    public Color BackgroundColoroff;

    [Space]
    public Color TextColorOn;
    public Color TextColoroff;

    public void LanguageButtonOn()
    {
        // The visible label text is what identifies the language.
        SettingsPopup.SetLanguage(LanguageText.text);
    }

    public void ColorOn(bool selected)
    {
        if (selected)
        {
            BackgroundImage.color = BackgroundColorOn;
            LanguageText.color = TextColorOn;
        }
        else
        {
            BackgroundImage.color = BackgroundColoroff;
            LanguageText.color = TextColoroff;
        }
    }
}

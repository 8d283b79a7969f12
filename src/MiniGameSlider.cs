/*
 * Builds and refreshes the mini-game gnome slider popup. Opening it hides the notification badge,
 * opens the popup through GameController, runs Init, and shows the close button until the popup
 * hides. Init shows either the infinity icon or the lives count from user data, creates one item
 * per gnome animation the first time, then marks each item unlocked and active by comparing its
 * index with unlockLevel and MiniGameLevel. Closing restarts the game music before the popup
 * closes.
 */
using System.Collections.Generic;
using Manager;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameSlider : Popup
{
    public GnomeMiniSliderItem GnomeMiniSliderItemPrefabe;
    public RectTransform ContenRectTransform;
    public RectTransform CloseButtonRectTransform;
    [Space]
    public List<GnomeMiniSliderItem> GnomeMiniSliderItemList;

    [Space]
    public Image NotificationImage;
    public Text LivesCountText;
    public Image InfinityImage;

    /// <summary>
    /// Shows the badge again; OpenButtonOn is what hides it.
    /// </summary>
    public void ActivateNotification()
    {
        NotificationImage.gameObject.SetActive(true);
    }

    public void CloseButtonOn()
    {
        SoundManager.Instance.PlayGameMusic();
        GameController.instance.ClosePopup(this);
    }
    
    public void OpenButtonOn()
    {
        NotificationImage.gameObject.SetActive(false);
        GameController.instance.OpenPopup(this, false);
        Init();
        // The close button is shown only while the popup is open; the hide handler added below
        // turns it off again.
        CloseButtonRectTransform.gameObject.SetActive(true);
        onHide += () =>
        {
            CloseButtonRectTransform.gameObject.SetActive(false);
        };
    }

    public void Init()
    {
        // With unlimited energy the infinity icon replaces the lives number, and the count text is
        // left unchanged.
        if (DataManager.instance.userData.HasUnlimitedEnergy)
        {
            InfinityImage.gameObject.SetActive(true);
            LivesCountText.gameObject.SetActive(false);
        }
        else
        {
            InfinityImage.gameObject.SetActive(false);
            LivesCountText.gameObject.SetActive(true);
            LivesCountText.text = DataManager.instance.userData.MiniGameLivesCount.ToString();
        }
        
        var gnomesCount = GameController.instance.factory.GnomeAnimation.Count;
         int level = DataManager.instance.userData.unlockLevel;
        // Items are created only when the list is empty, so their number is fixed by the gnome
        // count at the first Init.
        if (GnomeMiniSliderItemList.Count == 0)
        {
            for (int i = 0; i < gnomesCount; i++)
            {
                var gnomeMiniSliderItem = Instantiate(GnomeMiniSliderItemPrefabe ,ContenRectTransform);
                GnomeMiniSliderItemList.Add(gnomeMiniSliderItem);
            }
        }
        var currentMiniGameLevel = DataManager.instance.userData.MiniGameLevel;
        for (int i = 0; i < GnomeMiniSliderItemList.Count; i++)
        {
            // Each item gets its one-based position.
            GnomeMiniSliderItemList[i].SetItemInfo(i + 1);
            
            // Index i is unlocked when it is below unlockLevel, and active when it is also below
            // MiniGameLevel; items past unlockLevel end up inactive and locked. Example:
            // unlockLevel 3 and MiniGameLevel 1 give item 0 unlocked and active, items 1 and 2
            // unlocked but inactive, and item 3 onward locked.
            if(i < level) // gnom is unlock
            {
                GnomeMiniSliderItemList[i].SetGnomIsUnlock(true);
                if(i < currentMiniGameLevel) // gnom is active;
                {
                    GnomeMiniSliderItemList[i].SetIsGnomActiv(true);
                }
                else
                {
                    GnomeMiniSliderItemList[i].SetIsGnomActiv(false);
                }
            }
            else
            {
                GnomeMiniSliderItemList[i].SetIsGnomActiv(false);
                if(i < level)
                {
                    GnomeMiniSliderItemList[i].SetGnomIsUnlock(true);
                }
                else
                {
                    GnomeMiniSliderItemList[i].SetGnomIsUnlock(false);
                }
            }
        }
    }
    
}

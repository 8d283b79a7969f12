/*
 * Drives one card of the mini-game level slider. SetItemInfo binds a level number to a Spine gnome
 * preview, the saved star count and a level caption. SetIsGnomActiv and SetGnomIsUnlock switch the
 * lock visuals, star sprites and caption position. SetItemInfo must run before SetIsGnomActiv,
 * because the star loop reads StarCount. PlayButtonCall hands the stored level and skin to
 * MiniGameController and loads the mini-game when the player has unlimited energy or at least one
 * mini-game life; otherwise it closes the slider and shows the out-of-energy prompt.
 */
using Manager;
using MiniGame;
using Spine.Modules.SkeletonGraphic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GnomeMiniSliderItem : MonoBehaviour
{
    public SkeletonGraphic GnomSkeletonGraphic;
    public Text LevelnameText;
    public Image LockerImage;
    public Image[] StarImages;

    [Space]
    public Sprite[] StarSprites;
    public Button PlayButton;

    [Space]
    public int StarCount;

    [Space]
    public Vector2 LockVector2;
    public Vector2 UnLockVector2;

    private int _level;

    public void PlayButtonCall()
    {
        if (DataManager.instance.userData.HasUnlimitedEnergy ||
                    DataManager.instance.userData.MiniGameLivesCount > 0)
        {

            AnalyticsTracker.Instance.TrackPopupButtonClick("Play_button", GetType().Name, _level);
            MiniGameController.GameLevel = _level;
            // Passes the skin name set in SetItemInfo, not the upgrade skin that
            // SetSkinByUpgradeLevel may later apply to the skeleton.
            MiniGameController.SkinName = GnomSkeletonGraphic.initialSkinName;
            GameController.saveTime = DateTime.Now;
            GameController.instance.LoadMiniGame();
        }
        else
        {
            GameController.instance.MiniGameSlider.CloseButtonOn();
            GameController.instance.showOutOfEnergy();
        }
    }

    public void SetItemInfo(int lvl)
    {
        _level = lvl;
        var gnome = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);

        if (gnome == null)
            print("FUCKIN gnome not found (Evlerix :D)" + lvl);

        // Exceptions thrown anywhere in this block are logged through Debug.LogError and not
        // rethrown.
        try
        {
            GnomSkeletonGraphic.gameObject.SetActive(true);

            GnomSkeletonGraphic.skeletonDataAsset = gnome.Data;
            GnomSkeletonGraphic.initialSkinName = gnome.AnimationName;
            GnomSkeletonGraphic.transform.localScale = Vector3.one * 0.3f;

            GnomSkeletonGraphic.Initialize(true);

            // Stars are keyed by the level as a string; a level with no entry shows zero stars.
            StarCount = DataManager.instance.userData.MiniGameStarsByLevel.ContainsKey(lvl.ToString()) ? DataManager.instance.userData.MiniGameStarsByLevel[lvl.ToString()] : 0;

            LevelnameText.text = "Level " + lvl.ToString();

            SetSkinByUpgradeLevel();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    private void SetSkinByUpgradeLevel()
    {
        // Reads the upgrade level using the level as a string key.
        int upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[_level.ToString()];
        if (upgradeLevel > 1)
        {
            // Upgrade level 1 keeps the base skin; upgrade 3 on base skin "X" tries "XH2", and if
            // that skin is absent the base skin stays.
            var skinName = GnomSkeletonGraphic.initialSkinName + "H" + (upgradeLevel - 1);
            if (GnomSkeletonGraphic.Skeleton.data.FindSkin(skinName) != null)
            {
                GnomSkeletonGraphic.Skeleton.SetSkin(skinName);
            }
        }
        // Resets bones and slots to the setup pose so the chosen skin's attachments are shown.
        GnomSkeletonGraphic.Skeleton.SetToSetupPose();
    }

    public void SetIsGnomActiv(bool isActive)
    {
        LockerImage.gameObject.SetActive(!isActive);
        PlayButton.interactable = isActive;

        for (int i = 0; i < StarImages.Length; i++)
        {
            // Every star starts as StarSprites[0]; on an active card the first StarCount images
            // switch to StarSprites[1]. For example, StarCount 2 with three images lights the
            // first two. Locked cards show no lit stars.
            StarImages[i].sprite = StarSprites[0];

            if (isActive && i < StarCount)
            {
                StarImages[i].sprite = StarSprites[1];
            }
            StarImages[i].SetNativeSize();
        }
    }

    public void SetGnomIsUnlock(bool isUnlock)
    {
        if (isUnlock)
        {
            GnomSkeletonGraphic.gameObject.SetActive(true);
            LevelnameText.GetComponent<RectTransform>().anchoredPosition = UnLockVector2;
        }
        else
        {
            GnomSkeletonGraphic.gameObject.SetActive(false);
            LevelnameText.GetComponent<RectTransform>().anchoredPosition = LockVector2;
        }
    }
}

/*
 * Runs a reward popup in which a wheel spins briefly and then reveals a gnome of the gift's level.
 * The player may upgrade that gnome once, and closing the popup spawns it and grants XP. Init must
 * run before Show, since it sets giftLevel, frameIndex and the title. Show starts a timer whose
 * callback calls GenerateGnome, which fills in the texts and calls SetActiveGnomeAnimation.
 * UpgradeGnome raises giftLevel and reveals the gnome again, and Hide spends the final giftLevel
 * on XP, analytics and gnome creation. GiftSuccessPopup only opens and closes itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Manager;
using DevToDev;
using DG.Tweening;
namespace UI
{
    public class GiftPopup : Popup
    {
        public AudioClip wheelSound;
        public AudioClip prizeSound;
        public Text title;
        public Text upgradeContent;
        public Text nameText;
        public Text upgradeText;
        public Button upgradeButton;
        public GameObject closeButton;
        public RectTransform CloseButtonRectTransform;
        /// <summary>
        /// Slot index stored by Init and later passed to CreateGnome and the upgrade effect in
        /// Hide.
        /// </summary>
        private int frameIndex;
        /// <summary>
        /// True once the single upgrade is used or the gnome is already at the shop unlock level; a
        /// true value turns the upgrade button into an "Ok" close button.
        /// </summary>
        private bool isUpgraded;
        private Timer.UnityTimer.Timer animTimer;
                /// <summary>
                /// Show overwrites this with 1 before starting the timer, so the spin lasts one
                /// second.
                /// </summary>
                float time = 3f;

        public Spine.Modules.SkeletonGraphic.SkeletonGraphic GnomeAnima;
        public GameObject SpinnerFG;
        public GameObject SpiningObject;
        public GameObject Light;
        [Space]
        public RewardedButton RewardedButton; 
        void OnEnable()
        {
            GnomeAnima.gameObject.SetActive(false);
            Light.SetActive(false);
            SpiningObject.SetActive(true);
            upgradeText.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Upgrade");
            nameText.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Spinner_description");

            upgradeButton.gameObject.SetActive(false);
            closeButton.SetActive(false);
        }
        public void ShowSpin()
        {
            SpiningObject.SetActive(true);
        }
        public void ShowGnome()
        {
            SpiningObject.SetActive(false);
            Light.SetActive(true);
        }
        public override void Show()
        {
            gameObject.SetActive(true);
            SoundManager.Instance.PlaySingle(wheelSound, 0.4f, true);
            base.Show();
            upgradeContent.gameObject.SetActive(false);
                        time = 1f;

            // The callback swaps the wheel sound for the prize sound and reveals the gnome at the
            // giftLevel set by Init.
            animTimer = Timer.UnityTimer.Instance.Init(time, 1, delegate ()
            {
                SoundManager.Instance.StopSound(wheelSound);
                SoundManager.Instance.PlaySingle(prizeSound, 0.4f, true);
                GenerateGnome(giftLevel);
            });
            animTimer.StartTimer();
            CloseButtonRectTransform.gameObject.SetActive(false);
            // The close button starts at zero scale and grows to full size after the controller's
            // delay, so it cannot be tapped right away.
            CloseButtonRectTransform.localScale = Vector3.zero;
            CloseButtonRectTransform.gameObject.SetActive(true);
            DG.Tweening.Sequence seq = DG.Tweening.DOTween.Sequence();
            seq.Insert(GameController.instance.GetCloseButtonShowAnimationDelay(), CloseButtonRectTransform.DOScale(Vector3.one, GameController.CloseButtonShowAnimationDurationDelay).SetEase(DG.Tweening.Ease.InSine));
            seq.Play();
        }

        public void SetActiveGnomeAnimation(int lvl)
        {
            var info = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);
            if (info == null)
            {
                print("FUCKIN gnome not found " + lvl);
            }
            try
            {
                GnomeAnima.gameObject.SetActive(true);
                GnomeAnima.skeletonDataAsset = info.Data;
                GnomeAnima.initialSkinName = info.AnimationName;
                GnomeAnima.transform.localScale = 0.7f * Vector3.one;
                GnomeAnima.Initialize(true);
                SetSkinByUpgradeLevel();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // A gnome at or above the shop unlock level is treated as already upgraded, so the
            // button only closes the popup.
            if (lvl >= DataManager.instance.unlockLevelInShop)
            {
                isUpgraded = true;
                upgradeContent.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Spinner_desciption_3");
                upgradeText.text = "Ok";
            }
            this.RewardedButton.CheckIsRewardedVideoLoaded(isUpgraded);
        }
        private void SetSkinByUpgradeLevel()
        {
            int upgradeLvl = DataManager.instance.userData.gnomeUpgradeByLevel[giftLevel.ToString()];
            if (upgradeLvl > 1)
            {
                string skinName = GnomeAnima.initialSkinName + "H" + (upgradeLvl - 1);
                if (GnomeAnima.Skeleton.data.FindSkin(skinName) != null)
                {
                    GnomeAnima.Skeleton.SetSkin(skinName);
                }
            }
            GnomeAnima.Skeleton.SetToSetupPose();
        }
        private int giftLevel;
        private bool isFromShop = false;
        public void Init(int frameIndex, int level, bool fromShop)
        {
            if (fromShop)
            {
                DevToDev.Analytics.CustomEvent("$Purple_chest_open");
            }
            else
            {
                DevToDev.Analytics.CustomEvent("$Golden_chest_open");
            }
            isFromShop = fromShop;
            this.frameIndex = frameIndex;
            ////calculate lvl
            giftLevel = Math.Max(PackageGenerator.initialLevel + 1, level);
            if (fromShop)
            {
                title.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Spinner_tittle_1");
            }
            else
            {
                title.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Spinner_tittle");
            }
        }

        public void VideoToUpgrade()
        {
            if (!isUpgraded)
            {
                AdsManager.instance.ShowVideoAd("gift_upgrade");
            }
            else
                UpgradeGnome();
        }
        public void UpgradeGnome()
        {
            SettingsPopup.TapTicios();

            if (!isUpgraded)
            {
                AnalyticsTracker.Instance.TrackPopupButtonClick("Upgrade_button", this.GetType().Name);

                // The amount is saved for the current level before the increment, and the gnome is
                // then regenerated one level higher.
                GameController.instance.giftGenerator.SaveAmount(giftLevel);
                giftLevel++;
                // Set before GenerateGnome, because SetActiveGnomeAnimation passes isUpgraded to
                // the rewarded button and would otherwise still see the old value.
                isUpgraded = true;
                GenerateGnome(giftLevel);
                upgradeContent.gameObject.SetActive(false);
                upgradeText.text = "Ok";
            }
            else
            {
                GameController.instance.ClosePopup(this);
            }
        }
        private void GenerateGnome(int lvl = 2)
        {
            // Level 1 maps to index 0 of the names list.
            nameText.text = GameController.instance.factory.namesByLevel[lvl - 1];
            upgradeContent.gameObject.SetActive(true);
            upgradeContent.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Spinner_desciption_2");
            closeButton.SetActive(true);
            upgradeButton.gameObject.SetActive(true);
            upgradeText.text = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Upgrade");
            SetActiveGnomeAnimation(lvl);
            ShowGnome();
        }
        public override void Hide()
        {

            upgradeContent.gameObject.SetActive(false);
            isUpgraded = false;
            if (giftLevel > PackageGenerator.initialLevel)
            {
                // Equals (n-1)n/2 for n = giftLevel; for example, giftLevel 4 gives 0.5*9 + 0.5*3
                // = 6 XP. An upgraded gift is worth more because giftLevel was already raised.
                float xp = (0.5f * Mathf.Pow(giftLevel - 1, 2) + 0.5f * (giftLevel - 1)); // level up XP formula. Dont erase that
                GameController.instance.UpdateXP((int)xp);
            }
            CustomEventParams eventParams = new CustomEventParams();
            eventParams.AddParam("Level", giftLevel);
            string key = isFromShop ? "$Purple_gift_gnome" : "$Golden_gift_gnome";
            DevToDev.Analytics.CustomEvent(key, eventParams);
            // Uses the final, possibly upgraded giftLevel, so the spawned gnome matches the one
            // shown. base.Hide runs only after the gnome is created.
            GameController.instance.factory.CreateGnome(giftLevel, frameIndex);
            GameController.instance.FxController.ShowGnomeUpgradeAnimation(frameIndex);
            base.Hide();
        }
        public void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }
        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this, false);
        }
    }
    public class GiftSuccessPopup : Popup
    {
        public void CloseButtonOn()
        {
            // Closing this popup also plays the tap feedback, which OpenButtonOn does not.
            SettingsPopup.TapTicios();
            GameController.instance.ClosePopup(this);

        }
        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this, false);
        }
    }
}

/*
 * Shows the mini game's out-of-energy popup. It displays the time until lives return, offers a
 * button that buys unlimited energy through GameController's purchaser, and offers one that
 * requests a video ad for the charge_energy placement.
 */
namespace UI
{
    using Manager;
    using UnityEngine;
    using UnityEngine.UI;

    public class OutOfEnergyPopup : Popup
    {
        public Text TimerText;

        [Space]
        public Image IosAdImage;
        public Image AndroidAdImage;

        /// <summary>
        /// Awake shows the Android ad image and hides the iOS one, regardless of platform.
        /// </summary>
        void Awake()
        {
            IosAdImage.gameObject.SetActive(false);
            AndroidAdImage.gameObject.SetActive(true);
        }

        public override void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }

        public override void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }

        // Use this for initialization
        void Start()
        {
            // The time text is set once here; it changes afterwards only when CalculateAndShowTime
            // is called again.
            CalculateAndShowTime();
        }

        /// <summary>
        /// Splits MiniGameLivesTimeCounter seconds into h:m:s (for example, 5400 becomes 01:30:00)
        /// and returns the string even when TimerText is unassigned.
        /// </summary>
        public string CalculateAndShowTime()
        {
            int secondsLeft = DataManager.instance.userData.MiniGameLivesTimeCounter;
            int h = secondsLeft / 3600;
            int m = (secondsLeft - h * 3600) / 60;
            int s = secondsLeft - h * 3600 - m * 60;
            if (TimerText != null)
            {
                TimerText.text = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
            }
            return string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
        }

        public void BuyButtonOn()
        {
            SettingsPopup.TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick("Buy_unlimited_energy_button", this.GetType().Name, -1);

            // The purchase starts only after the purchaser is initialized; otherwise the error
            // popup shows and no loading indicator is opened.
            if (GameController.instance.purchaser.IsInitialized())
            {
                GameController.instance.ShowLoading();
                GameController.instance.purchaser.BuyUnlimitedEnergy();
            }
            else
            {
                GameController.instance.ShowErrorPopup();
            }
        }

        /// <summary>
        /// Grants unlimited energy and saves it at once through SynchLocalProgress.
        /// </summary>
        public void UnlimitedEnergySuccess()
        {
            DataManager.instance.userData.HasUnlimitedEnergy = true;
            DataManager.instance.SynchLocalProgress();
        }

        public void ShowVideoAd()
        {
            SettingsPopup.TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick("Show_video_ad_button", this.GetType().Name, -1);
            AdsManager.instance.ShowVideoAd("charge_energy");

        }
    }
}

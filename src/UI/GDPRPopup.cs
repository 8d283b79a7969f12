/*
 * Consent prompt for ads. While enabled, it freezes the game and shows the blocking overlays.
 * Accept or Deny stores the choice under the "gdpr" PlayerPrefs key, passes it to the ads and
 * Soomla managers, hides the prompt and releases the game.
 */
using UnityEngine;

namespace UI {
    public class GDPRPopup : MonoBehaviour {
        public bool ShowMe { get; set; }
        public Manager.AdsManager AdsManager;
        public Manager.SoomlaManager SoomlaManager;

        private void OnEnable()
        {
            // Controller access is skipped when GameController.instance is null.
            if (Manager.GameController.instance != null)
            {

                Manager.GameController.instance.freezeGame = true;
                Manager.GameController.instance.backgroundLockerImage.gameObject.SetActive(true);
                Manager.GameController.instance.PopupBlocker.SetActive(true);
            }
        }

        public void Accept () {
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Accept_button", GetType().Name);
            PlayerPrefs.SetInt("gdpr", 1);
            Hide (true);

        }

        public void Deny () {
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Deny_button", GetType().Name);
            PlayerPrefs.SetInt ("gdpr", 0);
            Hide (false);
        }

        /// <summary>
        /// Opens the privacy policy page in the system browser.
        /// </summary>
        public void LearnMore () {
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Learn_more_button", GetType().Name);
            Application.OpenURL ("https://www.appodeal.com/privacy-policy");
        }

        private void Hide (bool hasAccepted) {
            ShowMe = false;
            AdsManager.Init (hasAccepted);
            SoomlaManager.UpdateGDPRConsent();
            gameObject.SetActive (false);
            if (Manager.GameController.instance != null)
            {
            
                Manager.GameController.instance.backgroundLockerImage.gameObject.SetActive(false);
                Manager.GameController.instance.PopupBlocker.SetActive(false);
                // Game initialization runs here if it has not run yet, so it happens only after
                // consent is recorded and ads are set up.
                if (!Manager.GameController.instance.IsInited) Manager.GameController.instance.Init();
                Manager.GameController.instance.freezeGame = false;
            }
        }
    }
}

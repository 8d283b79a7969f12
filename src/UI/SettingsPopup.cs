/*
 * A settings popup that keeps four on/off preferences (sound, music, vibration, notifications) in
 * static flags, saved to PlayerPrefs as 1/0 ints. It also lets the player pick a language from a
 * dropdown built from the localization library's language list. Init loads the flags and builds
 * the language buttons, and Start then draws the button images and localized labels from those
 * flags, so Init must run before Start for saved values to show. Each toggle handler flips its
 * flag, redraws its control, saves it and, except for notifications, reports the tap to analytics.
 * Choosing a language saves it and restarts the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Manager;
using I2.Loc;
using UnityEngine.SceneManagement;

namespace UI
{
    public class SettingsPopup : Popup
    {
        /// <summary>
        /// The flags are static, so they are held by the class rather than by any one popup
        /// instance. A key that was never saved reads as 0, so on a first launch every flag is
        /// false and every feature is on.
        /// </summary>
        public static bool IsSoundOff { get; set; }
        public static bool IsMusicOff { get; set; }
        public static bool IsVibrationOff { get; set; }
        public static bool IsNotificationsOff { get; set; }


        /// <summary>
        /// Each image is shown while its feature is on and hidden while it is off, and the matching
        /// text holds the localized on or off label.
        /// </summary>
        public Image soundBtn;
        public Text soundTxt;
        public Image musicBtn;
        public Text musicTxt;
        public Image vibrationBtn;
        public Text vibrationTxt;
        public Toggle notificationToggle;

        [Header("Language")]
        public RectTransform LanguagesRectTransform;
        public Text CurrentLanguageText;
        public RectTransform LanguagesButtonsContent;
        public LanguageButtonItem LanguageButtonItemPrefab;
        /// <summary>
        /// SetLanguagesButtons fills this list in the order of the filtered language list, and each
        /// item's Index is its position there.
        /// </summary>
        public List<LanguageButtonItem> LanguageButtonItemList;

        [Space]
        public Image ArrowBackgroundImage;
        public Image ArrowImage;
        [Space]
        public Color ArrowBackgroundColorOn;
        public Color ArrowBackgroundColoroff;
        [Space]
        public Color ArrowColorOn;
        public Color ArrowColorOff;


        [Header("Social Media Links")]
        public string FaceBookURL;
        public string TwitterURL;
        public string InstagramURL;

        [Space]
        public string GamePlayMarketURL;

        public void Init()
        {
            // Only a stored 1 turns a feature off, because GetInt returns the default 0 for a
            // missing key.
            IsSoundOff = PlayerPrefs.GetInt("SoundOff", 0) == 1;
            IsMusicOff = PlayerPrefs.GetInt("MusicOff", 0) == 1;
            IsVibrationOff = PlayerPrefs.GetInt("VibrationOff", 0) == 1;
            IsNotificationsOff = PlayerPrefs.GetInt("NotificationsOff", 0) == 1;


            SetLanguagesButtons();
            
            // Subscribing to onHide collapses the language list whenever the popup hides,
            // whichever way it was closed.
            onHide += LanguagesDropdownClose;

            // This highlights the active language even when the buttons already existed and were
            // not rebuilt.
            LanguageButtonsViewUpdate();
        }

        private void Start()
        {
            // Start does the same redraw as the toggle handlers but without flipping or saving, so
            // the controls match the loaded flags.
            soundBtn.gameObject.SetActive(!IsSoundOff);
            soundTxt.text = IsSoundOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_1_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_1_on");

            musicBtn.gameObject.SetActive(!IsMusicOff);
            musicTxt.text = IsMusicOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_2_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_2_on");

            vibrationBtn.gameObject.SetActive(!IsVibrationOff);
            vibrationTxt.text = IsVibrationOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_3_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_3_on");

            notificationToggle.isOn = !IsNotificationsOff;
        }

        public void SetLanguagesButtons()
        {
            // The template is disabled so it never appears as a language entry itself; each clone
            // is enabled below.
            LanguageButtonItemPrefab.gameObject.SetActive(false);

            // Buttons are built only while the content has at most one child, so a second call
            // after the buttons exist adds no duplicates and keeps the existing list.
            if(LanguagesButtonsContent.childCount <= 1)
            {
                LanguageButtonItemList = new List<LanguageButtonItem>();

                var languages = LocalizationManager.GetAllLanguages();

                // These two entries are dropped from the choices, and List.Remove simply returns
                // false when an entry is absent. Indices are given after removal: with five
                // languages and one removed, the items get 0 to 3.
                languages.Remove("English (United States)");
                languages.Remove("Notes ");

                for (int i = 0; i < languages.Count; i++)
                {
                    var item = Instantiate(LanguageButtonItemPrefab, LanguagesButtonsContent);
                    item.Index = i;
                    item.LanguageText.text = languages[i];
                    item.SettingsPopup = this;
                    LanguageButtonItemList.Add(item);
                    item.gameObject.SetActive(true);
                }

                LanguageButtonsViewUpdate();
            }
        }

        public void LanguagesDropdownOpen()
        {
            // This acts as a toggle: a second tap while the list is visible closes it.
            if(LanguagesRectTransform.gameObject.activeInHierarchy)
            {
                LanguagesDropdownClose();
                return;
            }

            LanguagesRectTransform.gameObject.SetActive(true);

            ArrowBackgroundImage.color = ArrowBackgroundColoroff;
            ArrowImage.color = ArrowColorOff;
        }

        public void LanguagesDropdownClose()
        {
            LanguagesRectTransform.gameObject.SetActive(false);

            ArrowBackgroundImage.color = ArrowBackgroundColorOn;
            ArrowImage.color = ArrowColorOn;
        }

        public void SetLanguage(string language)
        {
            // Only the PlayerPrefs value changes here, and LocalizationManager.CurrentLanguage is
            // not set. So the highlight refresh that follows still marks the language in use until
            // the restart.
            PlayerPrefs.SetString("CurrentLanguageString", language);
            LanguagesDropdownClose();
            LanguageButtonsViewUpdate();
            GameController.instance.RestartGame();
        }

        public void LanguageButtonsViewUpdate()
        {
            for (int i = 0; i < LanguageButtonItemList.Count; i++)
            {
                // A button counts as current when its displayed text equals the library's current
                // language name. If no button matches, CurrentLanguageText keeps its previous
                // text.
                if(LocalizationManager.CurrentLanguage == LanguageButtonItemList[i].LanguageText.text)
                {
                    LanguageButtonItemList[i].ColorOn(true);
                    CurrentLanguageText.text = LanguageButtonItemList[i].LanguageText.text;
                }
                else
                {
                    LanguageButtonItemList[i].ColorOn(false);
                }
            }
        }

        public void SoundToggle()
        {
            TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Sound_button.ToString(), GetType().Name);
            // The flag is flipped first, then the control is drawn and saved from the new value.
            // For example, sound on (false) becomes true, the image hides, the off label shows,
            // and "SoundOff" is saved as 1.
            IsSoundOff = !IsSoundOff;
            soundBtn.gameObject.SetActive(!IsSoundOff);
            soundTxt.text = IsSoundOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_1_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_1_on");
            PlayerPrefs.SetInt("SoundOff", IsSoundOff ? 1 : 0);
        }

        public void MusicToggle()
        {
            TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Music_button.ToString(), GetType().Name);
            IsMusicOff = !IsMusicOff;
            musicBtn.gameObject.SetActive(!IsMusicOff);
            musicTxt.text = IsMusicOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_2_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_2_on");
            PlayerPrefs.SetInt("MusicOff", IsMusicOff ? 1 : 0);
            EventManager.FireEvent("music_toggle", false);
        }

        public void VibrationToggle()
        {
            TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Vibration_button.ToString(), GetType().Name);
            IsVibrationOff = !IsVibrationOff;
            vibrationBtn.gameObject.SetActive(!IsVibrationOff);
            vibrationTxt.text = IsVibrationOff ? LocalizationManager.GetTranslation("Sheet1/Settings_button_3_off") : LocalizationManager.GetTranslation("Sheet1/Settings_button_3_on");
            PlayerPrefs.SetInt("VibrationOff", IsVibrationOff ? 1 : 0);
        }

        public static void TapTicios()
        {
        }


        public void NotificationsToggle()
        {
            IsNotificationsOff = !IsNotificationsOff;
            TapTicios();
            PlayerPrefs.SetInt("NotificationsOff", IsNotificationsOff ? 1 : 0);
            // Turning notifications off clears pending ones, while turning them back on schedules
            // nothing here. The toggle's own isOn state is left to the UI component.
            if (IsNotificationsOff)
                NotificationSender.Instance.ClearNotifications();
        }

        public void RestorePurchases()
        {
            TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Restore_purchase_button.ToString(), GetType().Name);
            GameController.instance.purchaser.RestorePurchases();
        }

        public void ResetAllData()
        {
            // This removes every PlayerPrefs key, including the settings flags and the chosen
            // language, not only game progress.
            PlayerPrefs.DeleteAll();
            FirebaseManager.instance.RemoveLocalUserData();
            // The restart stops the save timer and starts over from loading, as on a first launch.
            GameController.instance.RestartGame();
        }

        public void CloseButtonOn()
        {
            // The language list is collapsed before the game controller is asked to close the
            // popup.
            LanguagesDropdownClose();
            GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }

        public void MailToSupport()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Mail_to_support.ToString(), GetType().Name);
            string email = "support@studio.example";
            string subject = MyEscapeURL("MergeFromDrag Gnomes Support!");
            // The mail body is prefilled with the local user's id and name plus the application
            // and bundle versions, and both subject and body are escaped before going into the
            // mailto URL.
            string body = MyEscapeURL(string.Format("UserID:{0}\nUserName:{1}\nVersion:{2}({3})\n-----------------------\nType your message here.", Social.localUser.id, Social.localUser.userName, Application.version, TrackedBundleVersion.Current.version));
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        public void RateUs()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Rate_us.ToString(), GetType().Name);
            Application.OpenURL(GamePlayMarketURL);
        }

        public void OpenFacebook()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Facebook.ToString(), GetType().Name);
            Application.OpenURL(FaceBookURL);
        }

        public void OpenInstagram()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Instagram.ToString(), GetType().Name);
            Application.OpenURL(InstagramURL);
        }

        public void OpenTwitter()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick(EventName.Twitter.ToString(), GetType().Name);
            Application.OpenURL(TwitterURL);
        }



       
    }
}

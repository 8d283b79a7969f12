/*
 * Runs the gnome shop popup. Init runs on every enable: it creates a shop item for each newly
 * unlocked level, pads the list with disabled placeholders up to GnomeFactory.MAX_LEVEL, and
 * refreshes skins and buy buttons. From level 5 a gift panel counts down from GIFT_TIME seconds;
 * the remaining time and the moment of the last tick are kept in user data, so the countdown
 * continues across sessions. Two lists indexed by gnome level track free-button uses and are
 * stored as JSON in PlayerPrefs when the shop hides. Hiding also counts closes and may show an
 * interstitial ad.
 */
using System;
using System.Collections.Generic;

namespace UI
{
    using Manager;
    using Timer;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;

    public class Market : Popup
    {
        /// <summary>
        /// Length of the gift countdown in seconds, shown as 02:00:00.
        /// </summary>
        public const int GIFT_TIME = 7200;

        public GnomeShopItem gnomeItemPrefab;
        public GnomeShopItem gnomeItemPrefabDisabled;
        public ScrollRect scrollRect;
        public RectTransform scrollContent;

        /// <summary>
        /// Элементы магазина с картинками
        /// </summary>
        public List<GnomeShopItem> gnomeItems;

        /// <summary>
        /// Элементы магазина без картинок
        /// </summary>
        List<GnomeShopItem> gnomeDisabledItems;

        public Image timerBg;
        public Text timerText;
        public Button claimButton;

        /// <summary>
        /// Created once by CheckForGift; Init checks it for null so that the gift check runs only
        /// on the first qualifying open.
        /// </summary>
        Timer.UnityTimer.Timer giftTimer;
        /// <summary>
        /// Seconds left on the gift countdown; each tick copies it into userData.giftLeftTime.
        /// </summary>
        public int giftLeftTime;

        public GameObject giftPanel;
        public GameObject unlcokedGiftPanel;

        public GnomeShopItem RewardItem;
        public int rewardLevel;
        /// <summary>
        /// Per-level count of free-button uses left. Awake starts each at 2, CalcRewardVideoLevel
        /// spends one, and UnlockedNewGnomeLogicForFreeButton restores one, up to 2.
        /// </summary>
        public List<int> FreeButoonShowCountList;
        /// <summary>
        /// Per-level flag. It is set true for every entry on each enable and by
        /// UnlockedNewGnomeLogicForFreeButton, and set false by CalcRewardVideoLevel.
        /// </summary>
        public List<bool> CantShowFreeButtonList;
        /// <summary>
        /// Number of hides since the last interstitial check.
        /// </summary>
        private int _closeCount = 0;



        /// <summary>
        /// Cleared on each enable and at each interstitial check; an interstitial is only
        /// considered while it is true.
        /// </summary>
        public bool BoughtSomething;

        void OnEnable()
        {
            // Every flag returns to true on each enable, undoing the false values that
            // CalcRewardVideoLevel sets.
            for(int i = 0; i < CantShowFreeButtonList.Count; i++)
            {
                CantShowFreeButtonList[i] = true;
            }


            Init();
          
            GameController.instance.HideShopNotification();
            BoughtSomething = false;
        }

        void Awake()
        {
            // The lists are built only when nothing was set for them: one entry per gnome
            // animation, each count starting at 2 and each flag at true.
            if(FreeButoonShowCountList.Count == 0)
            {
                FreeButoonShowCountList = new List<int> ();
                CantShowFreeButtonList = new List<bool> ();
                for(int i = 0; i < GameController.instance.factory.GnomeAnimation.Count; i++)
                {
                    FreeButoonShowCountList.Add(2);
                    CantShowFreeButtonList.Add(true);
                }
            }
        }

        public void SaveFreeButtomState()
        {
            FreeButtonsSaveForm saveForm = new FreeButtonsSaveForm();
            saveForm.FreeButoonShowCountList = FreeButoonShowCountList;
            saveForm.CantShowFreeButtonList = CantShowFreeButtonList;
            // Both lists are written as JSON under one PlayerPrefs key.
            PlayerPrefs.SetString("FreeButtonsSaveForm",JsonUtility.ToJson(saveForm));
        }

        public void LoadFreeButtomState()
        {
            // When nothing is stored, the current lists stay in place.
            if(string.IsNullOrEmpty(PlayerPrefs.GetString("FreeButtonsSaveForm")))
            {
                return;
            }
            FreeButoonShowCountList = new List<int>();
            CantShowFreeButtonList = new List<bool>();
            FreeButtonsSaveForm saveForm = JsonUtility.FromJson<FreeButtonsSaveForm>(PlayerPrefs.GetString("FreeButtonsSaveForm"));
            FreeButoonShowCountList = saveForm.FreeButoonShowCountList;
            CantShowFreeButtonList = saveForm.CantShowFreeButtonList;
            PlayerPrefs.SetString("FreeButtonsSaveForm",null);
        }
        /// <summary>
        /// Инициализация и создание начальных элеметов магазина
        /// </summary>
        public void Init()
        {
            DevToDev.Analytics.CustomEvent("$Gnome_shop_open");
            if (DataManager.instance.userData.level >= 5)
            {
                giftPanel.SetActive(true);
                unlcokedGiftPanel.SetActive(false);
                // giftTimer stays null until the first CheckForGift, so reopening the shop does
                // not start a second timer.
                if (giftTimer == null)
                {
                    CheckForGift();
                }
            }
            else
            {
                giftPanel.SetActive(false);
                unlcokedGiftPanel.SetActive(true);
            }

            EventManager.FireEvent("shop_shown", true);
            if (gnomeDisabledItems == null)
            {
                gnomeItems = new List<GnomeShopItem>();
                gnomeDisabledItems = new List<GnomeShopItem>();
            }
            // A list that has placeholders but no real items is rebuilt from scratch.
            if (gnomeItems.Count == 0 && gnomeDisabledItems.Count > 0)
            {
                Clear();
            }
            // Real items are created for positions from the current count plus
            // PackageGenerator.initialLevel up to toLevel - 1, each labelled i + 1; toLevel is at
            // least 2. Example: with 3 items and unlockLevelInShop 6, the loop runs from 3 +
            // initialLevel up to 5.
            int toLevel = Math.Max(DataManager.instance.unlockLevelInShop, 2);
            int fromLevel = gnomeItems.Count + PackageGenerator.initialLevel;
            for (int i = fromLevel; i < toLevel; i++)
            {
                GnomeShopItem item = Instantiate(gnomeItemPrefab, scrollContent);
                item.Init((i + 1).ToString());
                // After the first item, each new item is moved to sibling index i - 1 instead of
                // staying after the placeholders.
                if (gnomeItems.Count > 0)
                {
                    item.rectTransform.SetSiblingIndex(i - 1);
                }
                gnomeItems.Add(item);
            }
            // Placeholders are added only while the total is short of MAX_LEVEL.
            while (gnomeDisabledItems.Count + gnomeItems.Count < GnomeFactory.MAX_LEVEL)
            {
                GnomeShopItem item = Instantiate(gnomeItemPrefabDisabled, scrollContent);
                gnomeDisabledItems.Add(item);
            }


            // When new real items push the total past the maximum, as many placeholders are
            // removed from the end, the last one first.
            while (gnomeItems.Count + gnomeDisabledItems.Count > GnomeFactory.MAX_LEVEL)
            {
                Transform item = gnomeDisabledItems[gnomeDisabledItems.Count - 1].transform;
                Destroy(item.gameObject);
                gnomeDisabledItems.RemoveAt(gnomeDisabledItems.Count - 1);
            }

            // Синхронизация визуальной части магазина в случае, если игрок сделал UnpackAll
            foreach (var item in gnomeItems)
            {
                item.SetSkinByUpgradeLevel();
            }

            CheckForEnableButtons();
        }
        /// <summary>
        /// Проверка для активации кнопок в магазине 
        /// </summary>
        public void CheckForEnableButtons()
        {
            foreach (var item in gnomeItems)
            {
                item.CheckToEnableBuyButton();
            }
        }


        /// <summary>
        /// Timer callback. It stores the remaining seconds before decrementing, so userData lags
        /// the display by one second, then formats h:m:s; for example, 3725 becomes 01:02:05.
        /// </summary>
        void CalculateAndShowGiftTime()
        {
            DataManager.instance.userData.giftLeftTime = giftLeftTime;
            giftLeftTime--;
            if (timerText != null)
            {
                int h = giftLeftTime / 3600;
                int m = (giftLeftTime - h * 3600) / 60;
                int s = giftLeftTime - h * 3600 - m * 60;
                timerText.text = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
                // The gift unlocks on reaching zero only while timerText is assigned.
                if (giftLeftTime == 0)
                {
                    UnlockGift();

                }
            }
            // The tick time is saved as DateTime binary text so that CheckForGift can subtract the
            // time spent away.
            DataManager.instance.userData.giftTime = DateTime.Now.ToBinary().ToString();
        }



        public void CheckForGift()
        {
            // The timer is created before any branch that may call UnlockGift, which stops it.
            giftTimer = UnityTimer.Instance.Init(1, int.MaxValue, CalculateAndShowGiftTime);
            long giftTimeBinary;
            // A missing or unparsable timestamp makes the gift available at once.
            if (long.TryParse(DataManager.instance.userData.giftTime, out giftTimeBinary))
            {
                DateTime lastTime = DateTime.FromBinary(giftTimeBinary);
                TimeSpan timeDiference = DateTime.Now.Subtract(lastTime);
                int passedSeconds = (int)timeDiference.TotalSeconds;
                giftLeftTime = DataManager.instance.userData.giftLeftTime;
                // Example: 3000 seconds stored and 1000 seconds away leave 2000. That value is
                // saved, then passed on as GIFT_TIME - 2000 = 5200, so StartGiftTimer restores
                // 2000.
                if (passedSeconds > 0)
                {
                    giftLeftTime -= passedSeconds;
                    DataManager.instance.userData.giftLeftTime = giftLeftTime;
                    DataManager.instance.SynchLocalProgress();
                }

                if (giftLeftTime <= 0)
                {
                    UnlockGift();
                }
                else
                {
                    // The timer goes on from the stored remainder less the time away.
                    StartGiftTimer(GIFT_TIME - giftLeftTime);
                    // An immediate tick refreshes the display without waiting for the timer.
                    CalculateAndShowGiftTime();
                }
            }
            else
            {
                UnlockGift();
            }
        }

        /// <summary>
        /// Stops the countdown and swaps the timer background for the claim button.
        /// </summary>
        void UnlockGift()
        {
            giftTimer.StopTimer();
            claimButton.gameObject.SetActive(true);
            timerBg.gameObject.SetActive(false);
        }



        /// <summary>
        /// With no argument the countdown restarts at the full GIFT_TIME; the value is synced to
        /// local progress before the timer starts.
        /// </summary>
        public void StartGiftTimer(int passedSeconds = 0)
        {
            giftLeftTime = GIFT_TIME - passedSeconds;
            DataManager.instance.userData.giftLeftTime = giftLeftTime;
            DataManager.instance.SynchLocalProgress();
            claimButton.gameObject.SetActive(false);
            timerBg.gameObject.SetActive(true);
            giftTimer.StartTimer();
        }

        public override void Show()
        {
            // The coins bar is moved into the shop once the popup has shown, and Hide moves it
            // back to the top panel.
            onShow += () =>
            {
                GameController.instance.coinsBarRectrsansform.transform.SetParent(this.transform);
            };

            base.Show();
            // Scrolling to the last item happens only when there are more than three real items.
            if (gnomeItems.Count > 3)
            {
                ScrollToLastItem();
            }
        }

        public override void Hide()
        {
            DevToDev.Analytics.CustomEvent("$Gnome_shop_hide");
            GameController.instance.coinsBarRectrsansform.transform.SetParent(GameController.instance.topPanel);
            base.Hide();

            // Clears the new marker on every real item after the shop has been seen.
            foreach (var item in gnomeItems)
            {
                item.newImage.gameObject.SetActive(false);
            }

            SaveFreeButtomState();
            CalcShowInterstitialAds();
        }

        public void CalcShowInterstitialAds()
        {
            _closeCount++;
            // Only every Nth hide checks for an ad, with N taken from the A/B test data; the
            // counter and BoughtSomething reset at that check even when no ad is shown. Example:
            // with N = 3, a purchase during the third open and enough time on the popup shows the
            // ad.
            if(_closeCount >= GameController.instance.AbTestingManager.CurrentTestingData.InterstitialAdsPopupCloseCount)
            {
                _closeCount = 0;
                if(BoughtSomething && PopupOpenTime >=  GameController.instance.AbTestingManager.CurrentTestingData.InterstitialAdsStayOnPopupTime)
                {
                    AdsManager.instance.ShowInterstititial();
                    Debug.Log("ShowInterstititial: Market");
                }
                BoughtSomething = false;
            }
        }

        /// <summary>
        /// Прокрутить магазин вверх.
        /// </summary>
        public void ScrollToTop()
        {
            scrollRect.normalizedPosition = new Vector2(0f, 1f);
        }

        /// <summary>
        /// Прокрутить магазин вниз.
        /// </summary>
        public void ScrollToBottom()
        {
            scrollRect.normalizedPosition = new Vector2(0f, 0f);
        }

        private void ScrollToLastItem()
        {
            // The offset is 257 times (unlockLevelInShop minus initialLevel minus 2); a difference
            // of 7 moves the content up by 1285.
            float size = 257 * (DataManager.instance.unlockLevelInShop - 4 - PackageGenerator.initialLevel + 2);
            scrollContent.anchoredPosition = new Vector2(0f, size);
        }

        public void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }

        /// <summary>
        /// Функция удаляет все объекты из списков и очищает эти списки.
        /// </summary>
        public void Clear()
        {
            // Does nothing if either list was never created.
            if (gnomeItems == null || gnomeDisabledItems == null)
            {
                return;
            }
            foreach (var item in gnomeItems)
            {
                Destroy(item.gameObject);
            }
            foreach (var item in gnomeDisabledItems)
            {
                Destroy(item.gameObject);
            }
            gnomeItems.Clear();
            gnomeDisabledItems.Clear();
        }

        /// <summary>
        /// Вычисляем какому гному нужно включить кнопку
        /// </summary>
        public void CalcRewardVideoLevel()
        {
            // The loop looks for the real item whose level equals rewardLevel; the level > 0 test
            // below decides whether a match was used.
            GnomeShopItem item = new GnomeShopItem();
            foreach (var i in gnomeItems)
            {
                if (i.level == rewardLevel)
                {
                    item = i;
                    break;
                }
            }

            // Both lists are indexed by rewardLevel itself, so it must be a valid index into each
            // of them.
            if(item.level > 0 &&  FreeButoonShowCountList[rewardLevel] > 0)
            {
                FreeButoonShowCountList[rewardLevel]--;
                CantShowFreeButtonList[rewardLevel] = false;
                item.CheckToEnableBuyButton();
            }
        }

        /// <summary>
        /// Разблачиваем новые Free кнопки для новых гномов
        /// </summary>
        public void UnlockedNewGnomeLogicForFreeButton()
        {
            int startIndex = DataManager.instance.userData.unlockLevel - 3 - 2/* 2 потому что мы хотим начало списка сдвигнуть +1 +1*/;
            if(startIndex < 0)
            {
                startIndex = 0;
            }

            if(FreeButoonShowCountList.Count == 0)
            {
                return;
            }
            // Example: unlockLevel 9 gives start index 4, so entries 4, 5 and 6 each regain one
            // use, up to 2; startIndex + 2 must stay inside both lists.
            for(int i = 0; i < 3; i ++)
            {
                if(FreeButoonShowCountList[startIndex + i] < 2)
                {
                    FreeButoonShowCountList[startIndex + i]++;
                    CantShowFreeButtonList[startIndex + i] = true;
                }
            }
        }
    }

}


/// <summary>
/// Serializable, so JsonUtility writes both public lists in SaveFreeButtomState and reads them back
/// in LoadFreeButtomState.
/// </summary>
[Serializable]
public class FreeButtonsSaveForm
{
    public List<int> FreeButoonShowCountList;
    public List<bool> CantShowFreeButtonList;
}

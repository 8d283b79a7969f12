/*
 * Runs the main board scene: it starts the session, rebuilds the board from saved user data, and
 * tracks coin income, XP levels and the timed offer packs. Start sets the static instance and
 * calls Init, unless a GDPR popup must be answered first. Init calls InitializeGame to restore
 * frames, coins and the XP bar, then sets up tutorial state, layout, timers, localized
 * notification texts, packages and platforms. The shared state is DataManager.instance.userData
 * for persisted progress and the static saveTime, which is written on focus loss and used on
 * resume to pay offline coins and refill chests. Popups open and close through OpenPopup and
 * ClosePopup, which share popupList, popupQueue and a fading background locker guarded by
 * isLocker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevToDev;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Manager
{
    using UI;
    using Items;

    public class GameController : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Static handle to the scene's controller, assigned in Start and cleared by Reset, so it
        /// is null before the first Start and after a restart.
        /// </summary>
        public static GameController instance;

        [Header("Cheat Variables")]
        public int GiveCoinCount;

        [Header("Managers")]
        public GnomeFactory factory;
        public PackageGenerator packageGenerator;
        public FrameManager frameManager;
        public FXController FxController;
        public TutorialManager tutorialManager;
        public PlatformManager platformManager;
        public GiftGenerator giftGenerator;
        public Purchaser purchaser;
        public MergeController MergeController;
        public MiniGameLivesManager MiniGameLivesManager;
        public ABTesting AbTestingManager;


        /// <summary>
        /// Only declared and initialised here; this class never adds to or reads the list.
        /// </summary>
        public List<Gnome> GnomesOnBoard = new List<Gnome>();
        [Header("UI")]
        public Text coinText;
        public Text coinsPerSecondText;
        public Camera mainCamera;
        public float cameraStartSize;
        public Canvas uiCanvas;
        public Button shopButton;
        public Button GnomeBookButton;
        public Button MiniSliderButton;
        public Slider xpSlider;
        public GameObject fillArea;
        public Text progressText;
        public Text levelText;
        public Text SubscriptionPackTimerText;
        public Image XPLevelSprite;
        public GameObject shopPlus;
        public GameObject upgradePlus;
        public GameObject achievementPlus;
        public GameObject achievementButton;
        public GameObject upgradeButton;
        public GameObject exclamationOnBook;
        public GameObject gnomeBook;
        public BoxCollider2D touchBlocker;
        public GameObject ClawVendingMachineIcon;
        public GameObject SyncIndicator;

        [Header("Popup background locker")]
        public Image backgroundLockerImage;
        public Color bgColorBlackColor;
        public Color bgColorWhiteColor;
        /// <summary>
        /// Popups currently shown, in opening order, so the last entry is the topmost. OpenPopup
        /// adds to it and ClosePopup removes from it once the hide finishes.
        /// </summary>
        public List<Popup> popupList;
        /// <summary>
        /// Popups waiting for the screen to clear. ClosePopup opens the last one added once
        /// popupList is empty, so the queue is served last-in, first-out.
        /// </summary>
        public List<Popup> popupQueue;
        [SerializeField]
        public GameObject PopupBlocker;

        [Header("Sounds")]
        public AudioClip levelUpSound;

        [Header("Canvas")]
        public CanvasScaler mainCanvas;

        public List<RectTransform> backgroundsList;

        public RectTransform topPanel;

        public RectTransform bottomPanel;

        [Header("Top Panel items")]
        public RectTransform adsButtonRectrsansform;
        public RectTransform coinsBarRectrsansform;
        public RectTransform coinPerSecondRectrsansform;
        public RectTransform supperButtonRectrsansform;
        public RectTransform miniGameButtonRectrsansform;
        public RectTransform VipBigImageRectrsansform;
        public RectTransform GetVipButtonRectrsansform;
        public RectTransform NewVipNotificationRectrsansform;

        [Header("Bottom Panel items")]
        public RectTransform settingsButtonRectTransform;

        public RectTransform achievmentsButtonRectTransform;
        public RectTransform shopRectTransform;
        public RectTransform BarrelRectTransform;

        [Header("Pop ups")]
        public Market Market;
        public UnlockGnomePopup unlockGnomePopup;
        public GiftPopup giftPopup;
        public GiftSuccessPopup giftSuccessPopup;
        public WelcomeBackPopup welcomePopup;
        public NoAdsPopup noAdsPopup;
        public Shop Shop;
        public SettingsPopup settingsPoppup;
        public GiftFromShop giftFromShop;
        public RecreatePopup recreatePopup;
        public NotEnoughLandPopup notEnoughLand;
        public DoubledPopup doubledPopup;
        public Achievements achievements;
        public GnomeBookPopup gnomeBookPopup;
        public GnomBookItemInfoPopup gnomBookItemInfoPopup;
        public PaymentSuccessPopup paymentSuccessPopup;
        public ErrorPopup errorPopup;
        public PurchaseFaildPopup purchaseFaildPopup;
        public GiftFromShop freeGnomeFromAds;
        public GameObject loadingPopup;
        public OutOfEnergyPopup OutOfEnergyPopup;
        public MiniGameSlider MiniGameSlider;
        public CommingSoonMiniGamePopup CommingSoonMiniGamePopup;
        public ClawVendingMachinePopup ClawVendingMachinePopup;
        public CameraPopup CameraPopup;
        public RestorePopup RestorePopup;
        public PlatformUnlocPopup PlatformUnlocPopup;
        public QuikMergeFeaturePopup QuikMergeFeaturePopup;
        public HoldTheFastFeaturePopup HoldTheFastFeaturePopup;
        public LuckyCoinPopup LuckyCoinPopup;
        public SubscriptionPopup SubscriptionPopup;
        public ReactivatedMembershipPopup ReactivatedMembershipPopup;

        [Space]
        public DoubleCoinProduction doubleCoinProduction;

        public FutureBanners FutureBanners;

        [Space]
        public TopPanel TopPanel;

        [Header("Prefabs")]
        public DataManager dataManagerPrefab;

        public FirebaseManager firebasePrefab;

        [Header("Mushrroms")]
        public SpriteRenderer mushrooms;

        /// <summary>
        /// World-space size of the visible area, recomputed by InitBgSize from the camera's
        /// orthographic size and the screen's pixel ratio.
        /// </summary>
        public static float worldScreenWidth;
        public static float worldScreenHeight;

        private Timer.UnityTimer.Timer synchTimer;
        private Timer.UnityTimer.Timer starterTimer;
        private Timer.UnityTimer.Timer limitedOfferTimer;

        /// <summary>
        /// Uniform scale that makes the reference background cover the screen. InitBgSize sets both
        /// components to the larger of the width and height ratios and hands the result to
        /// platformManager.
        /// </summary>
        public static Vector2 scaleRatio = Vector2.one;

        /// <summary>
        /// Starts true and is set to false only by InitBgSize on screens whose height/width ratio
        /// is below 1.71; nothing here sets it back to true.
        /// </summary>
        public static bool isIphone = true;
        /// <summary>
        /// True while a locker fade is running. LockerAnimation ignores calls while it is set, and
        /// the fade that plays on return from the mini game also sets it.
        /// </summary>
        bool isLocker;

        Popup currentPopup;
        private bool highMode;

        /// <summary>
        /// Level thresholds for the mini game and the gnome book. The checks use "unlockLevel + 1
        /// &gt; threshold", which is the same as unlockLevel &gt;= threshold.
        /// </summary>
        public static int MiniGameUnlockLevel = 8;
        public static int GnomeBookUnlockLevel = 10;

        /// <summary>
        /// Session-only production multiplier. UpdateCoins sets it to 2 while double-coin time
        /// remains, and every income figure multiplies it with the saved userData.coinXer.
        /// </summary>
        public int coinXer = 1;

        /// <summary>
        /// Moment the app last lost focus, written only when initCompleted is set. On resume,
        /// UpdateCoins and FillGeneratedChests measure the time away from it; before its first
        /// write it holds DateTime.MinValue, so the elapsed span is very large.
        /// </summary>
        public static DateTime saveTime;

        [Header("EventSystem")]
        public UnityEngine.EventSystems.EventSystem eventSystem;
        public GraphicRaycaster graphicRaycaster;

        private bool _showMiniGameTutorial = false;
        private bool _showGnomeUpgradeTutorial = false;

        [Space]
        public static float CloseButtonShowAnimationDelay = 2f;

        public static float CloseButtonShowAnimationDurationDelay = 0.3f;

        static bool forEditor;

        private bool IsStarterPackExpired = false;

        private bool initCompleted = false;

        string pauseGameNotification;
        string dayPassedNotification;
        string landFullNotification;
        string freeGiftNotification;
        string oneEnergyNotification;
        string allEnergyNotification;

        /// <summary>
        /// Set after the first qualifying focus loss has scheduled local notifications; nothing in
        /// this class clears it, so later focus losses in the same run schedule none.
        /// </summary>
        private bool notificationSent;

        private bool mushroomsPosiitonSet;

        public Text PlusNumberPrefab;

        public decimal offlineEarnedAmount;

        /// <summary>
        /// Ensures CheckToShowShop registers at most one retry listener. It is never cleared here,
        /// so once any wait has been registered no other wait is added.
        /// </summary>
        private bool isShowShopAdded;

        private UnityEngine.EventSystems.PointerEventData _pointerEventData;
        /// <summary>
        /// Reused between BlockTouchForTutorial calls, together with _pointerEventData, so that the
        /// per-touch raycast does not allocate a new list each time.
        /// </summary>
        private List<UnityEngine.EventSystems.RaycastResult> _results;

        /// <summary>
        /// Spare "+N" text objects. GetPlusNumber takes from the front of the list and instantiates
        /// a new one when it is empty; putting texts back is left to callers.
        /// </summary>
        public List<Text> plusNumbersPool = new List<Text>();

        /// <summary>
        /// While set, ShowShop refuses to open the market, and resume and shop-tutorial work is
        /// deferred until the level_up_animation_finish event.
        /// </summary>
        public bool freezeGame
        {
            get; set;
        }

        /// <summary>
        /// The background locker is active whenever a popup is shown or a fade is running, so its
        /// active state is used as the "popup open" signal.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return backgroundLockerImage.gameObject.activeSelf; }
        }

        public DateTime MainGameStartTime
        {
            get; set;
        }

        public string LastSceneName
        {
            get; set;
        }

        #endregion

        #region Mono Behaviour

        void OnEnable()
        {
            SceneManager.activeSceneChanged += OnSceneLoaded;
        }

        /// <summary>
        /// Reports the seconds elapsed since MainGameStartTime as the main-game session length
        /// before dropping the scene-change subscription.
        /// </summary>
        void OnDisable()
        {
            CustomEventParams cep = new CustomEventParams();
            cep.AddParam("Main_game_time", (int)DateTime.Now.Subtract(MainGameStartTime).TotalSeconds);
            Analytics.CustomEvent("$Main_game_ended", cep);
            SceneManager.activeSceneChanged -= OnSceneLoaded;
        }

        /// <summary>
        /// Runs on every active-scene change. The previous scene name is kept in PlayerPrefs rather
        /// than in a field, so it survives this object being destroyed and recreated when scenes
        /// switch.
        /// </summary>
        public void OnSceneLoaded(Scene oldScene, Scene newScene)
        {
            LastSceneName = PlayerPrefs.GetString("lastSceneName");

            // Returning from the mini game: the locker is faded in from transparent black to
            // bgColorWhiteColor over 0.1s. isLocker is held true so that LockerAnimation calls
            // made meanwhile are ignored, and the slider and interstitial check run only after the
            // fade ends.
            if(newScene.name == "main" && LastSceneName == "mini")
            {
                isLocker = true;
                backgroundLockerImage.gameObject.SetActive(true);
                backgroundLockerImage.transform.SetAsLastSibling();

                Sequence seq = DOTween.Sequence();
                backgroundLockerImage.color = new Color(0, 0, 0, 0);
                seq.Insert(0, backgroundLockerImage.DOColor(this.bgColorWhiteColor, 0.1f));

                seq.Play();
                seq.onComplete += () =>
                {
                    backgroundLockerImage.gameObject.SetActive(false);
                    isLocker = false;
                    this.ShowMiniGameSlider();
                    this.CaclOpenCount();
                };

                Market.LoadFreeButtomState();
            }

            // Written after the comparison above, so the next scene change sees this scene as the
            // previous one.
            PlayerPrefs.SetString("lastSceneName", newScene.name);
        }

        /// <summary>
        /// Shows an interstitial once the stored mini-game results count would pass the A/B test
        /// threshold, and resets the count to 0. For example, with a threshold of 3 a stored count
        /// of 3 triggers the ad (3 + 1 &gt; 3), while 2 does not. This method only resets the
        /// counter and never increases it.
        /// </summary>
        public void CaclOpenCount()
        {
            int curCount = PlayerPrefs.GetInt("MiniGameResultsPopupOpenCount");

            if (curCount + 1 > instance.AbTestingManager.CurrentTestingData.InterstitialAdsPopupCloseCount)
            {
                PlayerPrefs.SetInt("MiniGameResultsPopupOpenCount", 0);
                AdsManager.instance.ShowInterstititial();
            }
        }

        /// <summary>
        /// Clearing the last scene name means the next launch is never treated as a return from the
        /// mini game.
        /// </summary>
        void OnApplicationQuit()
        {
            PlayerPrefs.SetString("lastSceneName", string.Empty);
            PlayerPrefs.SetString("FreeButtonsSaveForm", null);
        }

        #endregion

        #region Game Conroller

        public bool IsInited
        {
            get; set;
        }

        /// <summary>
        /// Order matters here. IsInited is set first, the A/B test data is loaded before
        /// achievements, and both tutorial flags are read from saved data before InitializeGame
        /// runs, because UpdateCoins (called inside it) holds back the welcome popup while either
        /// flag is set.
        /// </summary>
        public void Init()
        {
            this.IsInited = true;

            AbTestingManager.Init();
            achievements.Init();

            tutorialManager.index = DataManager.instance.userData.tutorialIndex;
            // The mini-game tutorial is due once unlockLevel reaches 8 while the saved tutorial
            // index is still 7 or lower. For example, unlockLevel 9 with tutorialIndex 7 gives
            // true, and tutorialIndex 8 gives false.
            _showMiniGameTutorial = DataManager.instance.userData.unlockLevel >= MiniGameUnlockLevel && !(DataManager.instance.userData.tutorialIndex > 7);
            _showGnomeUpgradeTutorial = DataManager.instance.userData.unlockLevel >= GnomeBookUnlockLevel && !DataManager.instance.userData.gnomeUpgradeTutorialShown;

            InitializeGame();

            // The sync timer is only created here. StartSynchTimer starts it two seconds later,
            // and OnApplicationFocus stops and restarts it as focus changes.
            synchTimer = Timer.UnityTimer.Instance.Init(1, int.MaxValue, DataManager.instance.SynchLocalProgress);
            Invoke("StartSynchTimer", 2f);

            // Three tutorial states are possible. A fresh tutorial runs ShowTutorial 0.1s later.
            // If the shop tutorial has been shown, index 7 is forced and all buttons appear.
            // Otherwise index 5 is forced, which then turns on the hints tutorial below.
            if (FirebaseManager.instance.ShowTutorial)
            {
                FirebaseManager.instance.ShowTutorial = false;
                tutorialManager.isTutorialMode = true;
                Invoke("ShowTutorial", 0.1f);
            }
            else if (DataManager.instance.userData.shopTutorialShown)
            {
                ShowTopPanel();
                ShowAchievementAndUpgrade();
                tutorialManager.index = 7;
            }
            else
            {
                ShowTopPanel();
                tutorialManager.index = 5;
            }

            // Reached with index 5 either from the else branch or from a saved tutorial index of 5
            // on the fresh-tutorial path.
            if (tutorialManager.index == 5)
            {
                tutorialManager.HintsTutorial.gameObject.SetActive(true);
            }

            settingsPoppup.Init();

            if (DataManager.instance.userData.shopTutorialShown)
            {
                Shop.CheckToHideShopButton();
            }

            CalcResolutionSettings();
            CoinPerSecondGold(coinXer > 1 || DataManager.instance.userData.coinXer > 1);

            pauseGameNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Game_Paused");
            dayPassedNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/24hours");
            landFullNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Land_is_Full");
            freeGiftNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Free_Gift");
            oneEnergyNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/one_energy_refill");
            allEnergyNotification = I2.Loc.LocalizationManager.GetTranslation("Sheet1/all_energy_refill");

            // Initialises this scene's lives manager only when no static instance exists yet, so a
            // manager that survived from an earlier scene is kept.
            if (Manager.MiniGameLivesManager.Instance == null)
            {
                this.MiniGameLivesManager.Init();
            }

            // One-shot flag stored in PlayerPrefs: it is read, reset to 0, and the out-of-energy
            // popup is opened once.
            if(PlayerPrefs.GetInt("ShowOutOfEnergy") > 0)
            {
                PlayerPrefs.SetInt("ShowOutOfEnergy", 0);
                this.showOutOfEnergy();
            }

            SoundManager.Instance.PlayGameMusic();
            SoundManager.Instance.StopTimer();

            if (_showMiniGameTutorial)
            {
                this.ShowMiniGameUnlockedTutorial();
            }

            if(_showGnomeUpgradeTutorial)
            {
                this.ShowGnomeBookUnlockedTutorial();
            }

            packageGenerator.Init();
            platformManager.Init();
        }

        /// <summary>
        /// On the first session only, and only when the network is reachable, opens the
        /// subscription popup in its first-time layout. ShowSubscriptionPopup itself shows an error
        /// popup if the purchaser is not initialised, and nothing if no pack timer is running.
        /// </summary>
        public void OnPurchaserInitialized()
        {
            if (DataManager.instance.userData.sessionCount == 1 && IsInternetEnabled())
            {
                ShowSubscriptionPopup();
                SubscriptionPopup.SetContenetPositionsAndScale(SubscriptionView.FirstTime);
            }
        }

        /// <summary>
        /// The instance must be set before anything else, because Init and the popup helpers go
        /// through GameController.instance. If the GDPR popup is visible or pending, the locker and
        /// blocker cover the scene and Init is skipped here, so IsInited stays false until Init is
        /// called.
        /// </summary>
        private void Start()
        {
            instance = this;
            FirebaseManager.instance.ConnectToPlatformGameService();

            if (AdsManager.instance.GdprPopup.gameObject.activeSelf || AdsManager.instance.GdprPopup.ShowMe)
            {
                backgroundLockerImage.gameObject.SetActive(true);
                PopupBlocker.SetActive(true);
                AdsManager.instance.GdprPopup.gameObject.SetActive(true);
            }
            else
            {
                Init();
            }
        }

        /// <summary>
        /// Runs two seconds after Init. It marks the main scene as the previous scene for
        /// FirebaseManager, which UpdateCoins later reads to choose its offline payout rule.
        /// </summary>
        void StartSynchTimer()
        {
            synchTimer.StartTimer();
            FirebaseManager.PreviouseSceneName = SceneManager.GetActiveScene().name;
            EventManager.FireEvent("game_started", false);
            packageGenerator.CheckToGenerate();
        }

        /// <summary>
        /// Screens narrower than 1.4 (height/width) shift the shop, settings and achievement
        /// buttons sideways. Screens at 2.0 or taller set highMode, match the canvas by width, push
        /// the top panel and slider positions down 85 units, lift the bottom panel 30 units and set
        /// its height to 340, and raise each bottom child by 60 units.
        /// </summary>
        void CalcResolutionSettings()
        {
            float aspect = (float)Screen.height / Screen.width;

            if (aspect < 1.4f)
            {
                shopRectTransform.anchoredPosition += Vector2.left * 123;
                settingsButtonRectTransform.anchoredPosition += new Vector2(38.5f, -1f);
                achievmentsButtonRectTransform.anchoredPosition += new Vector2(38.5f, -1f);
            }

            if (aspect >= 2f)
            {
                highMode = true;
                mainCanvas.matchWidthOrHeight = 0f;

                topPanel.anchoredPosition += Vector2.down * 85;

                MiniGameSlider.OpenPositions += Vector2.down * 85;
                MiniGameSlider.ClosePositions += Vector2.down * 85;

                bottomPanel.anchoredPosition += Vector2.up * 30f;
                bottomPanel.sizeDelta = new Vector2(0, 340);

                for (int i = 0; i < bottomPanel.childCount; i++)
                {
                    bottomPanel.GetChild(i).GetComponent<RectTransform>().anchoredPosition += Vector2.up * 60;
                }

                // Tutorial masks 4 and 5 are raised by the same 60 units as the bottom-panel
                // children so they stay aligned with the buttons they highlight.
                tutorialManager.uiMasks[4].anchoredPosition += Vector2.up * 60;
                tutorialManager.uiMasks[5].anchoredPosition += Vector2.up * 60;
            }
            else
            {
                mainCanvas.matchWidthOrHeight = 1f;
            }

            // A limited offer in its 1..86400-second window takes precedence over the starter
            // pack. In either case the pack's coin reward is 90 minutes of current production: for
            // example, 15 coins per second with coinXer 1 gives 15 × 5400 = 81,000.
            if (DataManager.instance.userData.limitedOfferPackTime > 0 && DataManager.instance.userData.limitedOfferPackTime <= 86400)
            {
                DataManager.instance.userData.starterPackCoinsCount = GetCoinsPerSecond() * 90 * 60 * DataManager.instance.userData.coinXer;
                TopAndBottomItemsPossitionCalc();
                InitLimitedOfferTimer();
            }
            else if (DataManager.instance.userData.starterPackTime > 0 && DataManager.instance.userData.starterPackTime <= 86400)
            {
                DataManager.instance.userData.starterPackCoinsCount = GetCoinsPerSecond() * 90 * 60 * DataManager.instance.userData.coinXer;
                TopAndBottomItemsPossitionCalc();
                InitStarterTimer();
            }
            else
            {
                TopAndBottomItemsPossitionCalc();
            }
        }

        /// <summary>
        /// Init passes true when either the session coinXer or the saved coinXer is above one, so
        /// the rate text is tinted while production is boosted.
        /// </summary>
        public void CoinPerSecondGold(bool gold = false)
        {
            if (gold)
            {
                coinsPerSecondText.color = new Color(255, 246, 0, 255);
            }
            else
            {
                coinsPerSecondText.color = Color.white;
            }
        }

        #region TOP Panel Items

        /// <summary>
        /// Lays out the top bar from scratch on every call. The VIP items are hidden and only the
        /// pack button is turned back on when a starter or limited-offer timer is positive, so
        /// calling it after a timer expires hides that button again.
        /// </summary>
        public void TopAndBottomItemsPossitionCalc()
        {
            bool highAspect = false;
            float aspect = (float)Screen.height / Screen.width;

            if (aspect < 1.4f)
            {
                highAspect = true;
            }

            // The coins bar is reparented to the top panel first, and may be moved under the
            // Market below, so every call starts from the same parent.
            coinsBarRectrsansform.transform.SetParent(this.TopPanel.transform);

            bool haveSubscription = (DataManager.instance.userData.starterPackTime > 0 || DataManager.instance.userData.limitedOfferPackTime > 0);

            supperButtonRectrsansform.gameObject.SetActive(false);
            VipBigImageRectrsansform.gameObject.SetActive(false);
            GetVipButtonRectrsansform.gameObject.SetActive(false);
            NewVipNotificationRectrsansform.gameObject.SetActive(false);

            if (haveSubscription)
            {
                supperButtonRectrsansform.gameObject.SetActive(true);
            }

            // "highAspect" here means a wide screen (height/width below 1.4), which gets wider
            // coin bars and spreads the buttons further out.
            if (highAspect)
            {
                adsButtonRectrsansform.anchoredPosition = new Vector2(372.5f, -120f);
                supperButtonRectrsansform.anchoredPosition = new Vector2(-437.5f, -172.5f);
                coinPerSecondRectrsansform.sizeDelta = new Vector2(330f, 68f);
                coinsBarRectrsansform.sizeDelta = new Vector2(330f, 68f);
                GetVipButtonRectrsansform.anchoredPosition = new Vector2(-455f, -120f);
            }
            else
            {
                adsButtonRectrsansform.anchoredPosition = new Vector2(238f, -121.5f);
                supperButtonRectrsansform.anchoredPosition = new Vector2(-375f, -172.5f);
                coinPerSecondRectrsansform.sizeDelta = new Vector2(270f, 68f);
                coinsBarRectrsansform.sizeDelta = new Vector2(270f, 68f);
                GetVipButtonRectrsansform.anchoredPosition = new Vector2(-360f, -120f);
            }

            supperButtonRectrsansform.anchoredPosition += Vector2.up * 50;

            // When the Market is fully shown (active and neither opening nor closing), the coins
            // bar moves under it with unit scale so it stays visible above the market popup.
            if (Market.gameObject.activeInHierarchy && !Market.isHiding && !Market.isShowing)
            {
                coinsBarRectrsansform.transform.SetParent(Market.transform);
                coinsBarRectrsansform.transform.localScale = Vector3.one;
            }

            CheckAdsButtonView();
        }

        #endregion

        /// <summary>
        /// Resumes the saved tutorial step. Steps 1 and 2 first generate a chest if their frame is
        /// empty, so the pointing hand always has something to point at. Any step above 4 leaves
        /// tutorial mode and shows the top panel.
        /// </summary>
        void ShowTutorial()
        {
            EventManager.RegisterListener("tutorial_over", ShowTopPanel);
            int tutorialStep = DataManager.instance.userData.tutorialIndex;
            switch (tutorialStep)
            {
                case 0:
                    tutorialManager.ShowStep(tutorialStep, null);
                    break;
                case 1:
                    // Steps 1 and 2 index frames 0 and 1 directly, so at least two frames must
                    // exist by this point; CheckForSpace creates them during InitializeGame.
                    if (frameManager.frames[0].IsEmpty)
                    {
                        packageGenerator.GenerateChest();
                    }
                    tutorialManager.ShowStep(tutorialStep, frameManager.frames[0].gameObject);
                    tutorialManager.ShowHandTweenStatic(false);
                    break;
                case 2:
                    if (frameManager.frames[1].IsEmpty)
                    {
                        packageGenerator.GenerateChest();
                    }
                    tutorialManager.ShowStep(tutorialStep, frameManager.frames[1].gameObject);
                    tutorialManager.ShowHandTweenStatic(false);
                    break;
                case 3:
                    tutorialManager.ShowStep(tutorialStep, frameManager.frames[0].gameObject);
                    tutorialManager.ShowHandTween();
                    break;
                case 4:
                    tutorialManager.ShowStep(tutorialStep, packageGenerator.gnomeProgress.gameObject);
                    tutorialManager.ShowHandTweenStatic(false);
                    break;
                default:
                    tutorialManager.isTutorialMode = false;
                    ShowTopPanel();
                    break;
            }
        }

        /// <summary>
        /// A one-shot listener: it runs InitFrames once after the level-up animation and then
        /// unregisters itself, so later animations do not rebuild the board again.
        /// </summary>
        void InitFramesAndRemoveThisListener()
        {
            InitFrames();
            EventManager.RemoveEvent("level_up_animation_finish", InitFramesAndRemoveThisListener);
        }

        /// <summary>
        /// Focus handling applies only once the intro tutorial is over (index above 4 and the
        /// banner hidden). On regaining focus, the board, coins and free unlocks are recomputed
        /// from the time away. On losing focus, the time is saved, the sync timer is stopped and
        /// local notifications are scheduled.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && GameController.instance != null && !this.tutorialManager.tutorialBanner.gameObject.activeInHierarchy && this.tutorialManager.index > 4)
            {
                // Cleared so that saveTime is written on the next focus loss only if
                // UpdateCoinsText, which sets initCompleted again, has run after this resume.
                initCompleted = false;
                if (!freezeGame)
                {
                    InitFrames();
                }
                else
                {
                    EventManager.RegisterListener("level_up_animation_finish", InitFramesAndRemoveThisListener);
                }
                UpdateCoins();
                UpdateCoinsText();
                if (DataManager.instance.userData.shopTutorialShown)
                {
                    ShowAchievementAndUpgrade();
                }

                CheckToUnlockTapToMerge();
                CheckToUnlockFastForward();
            }

            // The starter pack flag is stored in PlayerPrefs on every focus loss after expiry,
            // which is what later lets ShowLimitedTimeOffer fire.
            if (!hasFocus)
            {
                if (IsStarterPackExpired)
                {
                    PlayerPrefs.SetInt("StarterExpireNextSession", 1);
                }

                if (initCompleted)
                {
                    saveTime = DateTime.Now;
                }

                if (synchTimer != null)
                {
                    synchTimer.StopTimer();
                }

                if (tutorialManager.index > 4 && !this.tutorialManager.tutorialBanner.gameObject.activeInHierarchy)
                {
                    if (!notificationSent)
                    {
                        // Energy notifications: one at a single refill interval when no lives are
                        // left, and one when all lives are full again. For example, with a maximum
                        // of 5, 2 lives left and a refill time of 600 seconds, the "all energy"
                        // notice is due in 1800 seconds.
                        if (DataManager.instance.userData.MiniGameLivesCount < MiniGameLivesManager.MaxEnergyCount)
                        {
                            if (DataManager.instance.userData.MiniGameLivesCount == 0)
                            {
                                NotificationSender.Instance.ScheduleNotification(string.Empty, oneEnergyNotification, MiniGameLivesManager.RefillTime);
                            }

                            NotificationSender.Instance.ScheduleNotification(string.Empty, allEnergyNotification, MiniGameLivesManager.RefillTime * (MiniGameLivesManager.MaxEnergyCount - DataManager.instance.userData.MiniGameLivesCount));
                        }

                        NotificationSender.Instance.ScheduleNotification(string.Empty, pauseGameNotification, 3 * 60 * 60);
                        NotificationSender.Instance.ScheduleNotification(string.Empty, dayPassedNotification, 24 * 60 * 60);

                        // Estimates the seconds until the board fills, as progressCount seconds
                        // per empty frame. For example, 3 empty frames with progressCount 20 give
                        // 60 seconds. Totals under 10 seconds schedule nothing.
                        int emptyProgress = 0;
                        foreach (var frame in this.frameManager.frames)
                        {
                            if (frame.IsEmpty)
                            {
                                emptyProgress += PackageGenerator.progressCount;
                            }
                        }

                        if (emptyProgress >= 10)
                        {
                            NotificationSender.Instance.ScheduleNotification(string.Empty, landFullNotification, emptyProgress);
                        }

                        long time;
                        // giftTime is stored as the text form of DateTime.ToBinary. If the text
                        // cannot be parsed, no gift notification is scheduled.
                        if(long.TryParse(DataManager.instance.userData.giftTime, out time))
                        {
                            DateTime giftTimeDate = DateTime.FromBinary(time);
                            var timeSpanBgGift = DateTime.Now.Subtract(giftTimeDate);
                            // The remaining gift time is giftLeftTime minus the seconds since
                            // giftTime, and it can come out negative.
                            int secondsSinceGift = (int)timeSpanBgGift.TotalSeconds;

                            if(secondsSinceGift > 0)
                            {
                                NotificationSender.Instance.ScheduleNotification(string.Empty, freeGiftNotification, DataManager.instance.userData.giftLeftTime - secondsSinceGift);
                            }
                        }

                    }
                    
                    // Set only inside the tutorial-finished check, so focus losses during the
                    // tutorial do not use up the one-time scheduling.
                    notificationSent = true;
                }
            }
            else
            {
                if (synchTimer != null)
                {
                    synchTimer.StartTimer();
                }
            }
        }

        /// <summary>
        /// The order matters. Static package settings are loaded before chests are refilled, frames
        /// are added before saved items are placed into them, and coins are paid before the shop
        /// check reads the balance. Gift generation and gnome sorting wait 0.1s via
        /// InitInNextFrame.
        /// </summary>
        public void InitializeGame()
        {
            InitStaticFields();
            CheckForSpace();
            InitFrames();
            UpdateCoins();
            UpdateCoinsText();
            UpdateCoinsPerSecondText();
            SetXPBarMaxValue();
            CheckToShowShop();
            CheckToUnlockTapToMerge();
            CheckToUnlockFastForward();
            Invoke("InitInNextFrame", 0.1f);
            EventManager.RegisterListener("gnome_created", UpdateCoinsPerSecondText);
        }

        /// <summary>
        /// Gifts start generating only from unlockLevel 5. Sorting orders are set after the delay,
        /// once gnomes created this frame have their positions.
        /// </summary>
        private void InitInNextFrame()
        {
            if (DataManager.instance != null && DataManager.instance.userData.unlockLevel >= 5)
            {
                giftGenerator.Init();
            }
            InitGnomesSoritingOrders();
        }

        public void HideAchievementAndUpgrade()
        {
            achievementButton.SetActive(false);
            upgradeButton.SetActive(false);
        }

        public void ShowAchievementAndUpgrade()
        {
            achievementButton.SetActive(true);
            upgradeButton.SetActive(true);
            Shop.CheckToHideShopButton();
        }

        public void HideTopPanel()
        {
            topPanel.gameObject.SetActive(false);
        }

        public void ShowTopPanel()
        {
            topPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// The "+" badge on the shop appears only when the shop button is usable and unlockLevel is
        /// at least 6.
        /// </summary>
        public void ShowShopNotification()
        {
            if (shopButton.interactable)
            {
                if (DataManager.instance.userData.unlockLevel >= 6)
                {
                    shopPlus.SetActive(true);
                }
            }
        }

        public void ShowAchievementNotification()
        {
            achievementPlus.SetActive(true);
        }

        public void HideShopNotification()
        {
            shopPlus.SetActive(false);
        }

        public void HideAchievementNotification()
        {
            achievementPlus.SetActive(false);
        }

        public void ShowUpgradeNotification()
        {
            if (upgradeButton.activeInHierarchy)
            {
                upgradePlus.SetActive(true);
            }
        }

        public void HideUpgradeNotification()
        {
            upgradePlus.SetActive(false);
        }

        /// <summary>
        /// Re-applies each gnome's Y-based sorting order so that lower gnomes draw over higher ones
        /// after the board is rebuilt.
        /// </summary>
        void InitGnomesSoritingOrders()
        {
            foreach (var item in frameManager.frames)
            {
                if (item.Gnome != null)
                {
                    item.Gnome.SetSortingOrderByY();
                }
            }
        }

        /// <summary>
        /// Copies the saved chest interval and starting level into PackageGenerator's statics.
        /// FillGeneratedChests and the land-full notification divide or multiply by progressCount.
        /// </summary>
        public void InitStaticFields()
        {
            PackageGenerator.progressCount = DataManager.instance.userData.progressCount;
            PackageGenerator.initialLevel = DataManager.instance.userData.initialLevel;
        }

        /// <summary>
        /// Each step only fills frames that are still free, so running this again on resume adds
        /// saved items without duplicating ones already on the board. FillGeneratedChests then tops
        /// up chests for the time away.
        /// </summary>
        public void InitFrames()
        {
            UpdateGnomesInFrames();
            UpdateGiftsInFrames();
            UpdateChestsInFrames();
            FillGeneratedChests();
        }

        /// <summary>
        /// Each level past the first has one extra frame, added with isInitial so no effects play.
        /// For example, level 4 adds 3 frames on top of the starting ones, and the camera is then
        /// sized for the new count.
        /// </summary>
        public void CheckForSpace()
        {
            for (int i = 0; i < DataManager.instance.userData.level - 1; i++)
            {
                ExpandSpace(true);
            }
            AdjustCamera();
        }

        /// <summary>
        /// AddFrame can return null, in which case no effect plays. space_freed fires whenever free
        /// frames remain, including during the initial build, so listeners such as the shop check
        /// can retry.
        /// </summary>
        public void ExpandSpace(bool isInitial = false)
        {
            var newFrame = frameManager.AddFrame();

            if (newFrame != null && !isInitial)
            {
                FxController.PingSpriteObject(newFrame.GetComponent<SpriteRenderer>(), 0.5f);
                FxController.FxPlayAnimtaion("NewFrameAppear", newFrame.transform.position, -1);
            }

            if (!frameManager.IsFramesFull)
            {
                EventManager.FireEvent("space_freed", true);
            }
        }

        /// <summary>
        /// The background reference is 10.8 × 19.2 world units, or 14.4 × 20.48 on screens with a
        /// height/width ratio below 1.71. For example, an orthographic size of 9.6 on a 1080 × 1920
        /// screen gives a 10.8 × 19.2 view, so bgScale and scaleRatio are both 1.
        /// </summary>
        public void InitBgSize()
        {
            float width = 10.8f;
            float height = 19.2f;

            worldScreenHeight = mainCamera.orthographicSize * 2f;
            worldScreenWidth = worldScreenHeight / UnityEngine.Screen.height * UnityEngine.Screen.width;

            Vector3 bgScale = new Vector3(worldScreenWidth / width, worldScreenHeight / height, 0);

            // Taking the larger of the two ratios makes the background cover the whole view,
            // cropping on one axis instead of leaving bars.
            bgScale.y = bgScale.x = Mathf.Max(bgScale.x, bgScale.y);

            bool highAspact = false;
            float aspectRatio = (float)Screen.height / Screen.width;
            if (aspectRatio < 1.71f)
            {
                highAspact = true;
            }

            if (aspectRatio >= 2f)
            {
                highMode = true;
            }

            if (highAspact)
            {
                isIphone = false;
                //in case of bigger aspect we need to use the width for calculation
                width = 14.4f;
                height = 20.48f;
            }

            scaleRatio.x = worldScreenWidth / width;
            scaleRatio.y = worldScreenHeight / height;
            scaleRatio.y = scaleRatio.x = Mathf.Max(scaleRatio.x, scaleRatio.y);

            Vector3 mushroomPos = mainCamera.transform.position;
            mushroomPos.z = 0;

            platformManager.SetRatio(scaleRatio);

            // From level 3 the mushrooms are detached, centred on the camera and drawn over
            // everything. Below that they stay parented to the platform background, and their
            // sorting order and position are set only once per controller.
            if (DataManager.instance.userData.level > 2)
            {
                if (mushrooms.transform.parent != null)
                {
                    mushrooms.transform.SetParent(null);
                }

                mushrooms.transform.position = mushroomPos;
                // The largest sorting order keeps the mushrooms drawn on top once they are detached
                // at level 3 and above.
                mushrooms.sortingOrder = short.MaxValue;
            }
            else
            {
                mushrooms.transform.SetParent(null);
                mushrooms.transform.SetParent(platformManager.bg.transform);

                if (!mushroomsPosiitonSet)
                {
                    mushroomsPosiitonSet = true;
                    mushrooms.sortingOrder = DataManager.instance.userData.level;

                    if (!isIphone)
                    {
                        mushrooms.transform.position = new Vector3(0, mushrooms.transform.position.y * mushrooms.transform.localScale.y * 1.05f);
                    }
                }
            }

            // The scale is reset to one because the visible size is set through the
            // SpriteRenderer's size property below, not through scaling.
            mushrooms.transform.localScale = Vector3.one;

            // The width shrinks as the screen gets taller and grows with the camera size relative
            // to 9.7. The height follows the background scale and is reduced on wide screens.
            mushrooms.GetComponent<SpriteRenderer>().size = new Vector2(
                (highMode ? 2.0555556f / aspectRatio * 9.44f : 1.7777778f / aspectRatio * 10.9125f) * (mainCamera.orthographicSize / 9.7f),
                19.2f * bgScale.x * (highAspact ? 0.78306264f : 1f));
        }

        /// <summary>
        /// The camera zoom steps with the frame count: below 10 frames it uses cameraStartSize,
        /// below 16 it uses 11, below 21 it uses 13.1 shifted 1.6 units right, and otherwise 16.7
        /// centred. The first two steps leave the camera position as it is.
        /// </summary>
        public void AdjustCamera()
        {
            if (frameManager.frames.Count < 10)
            {
                mainCamera.orthographicSize = cameraStartSize;
            }
            else if (frameManager.frames.Count < 16)
            {
                mainCamera.orthographicSize = 11;
            }
            else if (frameManager.frames.Count < 21)
            {
                mainCamera.orthographicSize = 13.1f;
                mainCamera.transform.position = new Vector3(1.6f, 0f, mainCamera.transform.position.z);
            }
            else
            {
                mainCamera.orthographicSize = 16.7f;
                mainCamera.transform.position = new Vector3(0f, 0f, mainCamera.transform.position.z);
            }

            // InitBgSize runs before the tall-screen multiplier, so the background and mushroom
            // sizes are based on the unmultiplied zoom.
            InitBgSize();
            mainCamera.orthographicSize *= GetHighModeCameraSizeDifference();
        }

        /// <summary>
        /// For height/width ratios of 2.0 and above the zoom grows in proportion to the ratio,
        /// reaching exactly 1.215 at a ratio of 2.165. At a ratio of 2.0 the factor is 2.43 / 2.165
        /// ≈ 1.122; below 2.0 it is 1.
        /// </summary>
        public float GetHighModeCameraSizeDifference()
        {
            if ((float)Screen.height / Screen.width >= 2f)
            {
                return (float)((float)Screen.height / Screen.width * 1.215 / 2.165f);
            }
            return 1f;
        }

        /// <summary>
        /// Saved keys are frame indexes as strings, parsed with int.Parse, so a non-numeric key
        /// throws. The map is copied and cleared first; only frames that already hold a gnome keep
        /// their entry here, while frames that get a new gnome from the factory are not re-added by
        /// this method.
        /// </summary>
        public void UpdateGnomesInFrames()
        {
            var gnomesInFrames = DataManager.instance.userData.gnomesInFrames;
            var tempDictionary = new Dictionary<string, int>();
            foreach (var gnome in gnomesInFrames)
            {
                tempDictionary.Add(gnome.Key, gnome.Value);
            }
            gnomesInFrames.Clear();
            foreach (var item in tempDictionary)
            {
                if (frameManager.frames[int.Parse(item.Key)].Gnome == null)
                {
                    factory.CreateGnome(item.Value, int.Parse(item.Key));
                }
                else
                {
                    gnomesInFrames.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Saved gifts are copied and the list cleared before rebuilding. A gift on a frame that
        /// holds a gnome is dropped, a gift on a frame that already has a package is kept, and
        /// otherwise the package is recreated.
        /// </summary>
        public void UpdateGiftsInFrames()
        {
            var giftsInFrames = DataManager.instance.userData.giftsInFrames;
            var tempList = new List<GiftData>();
            foreach (var item in giftsInFrames)
            {
                tempList.Add(item);
            }
            giftsInFrames.Clear();
            foreach (var item in tempList)
            {
                if (frameManager.frames[item.frameIndex].Gnome == null)
                {
                    if (frameManager.frames[item.frameIndex].Package == null)
                    {
                        // A camera flag wins over a joystick flag, and a gift is the fallback when
                        // neither is set.
                        PackageType pt = item.isCamera ? PackageType.CAMERA : item.isJoystick ? PackageType.JOYSTICK : PackageType.GIFT;
                        packageGenerator.CreatePackage(pt, item.level, item.frameIndex, item.isWooden, false);
                    }
                    else
                    {
                        giftsInFrames.Add(item);
                    }
                }
            }
        }

        public void UpdateChestsInFrames()
        {
            var chestsInFrames = DataManager.instance.userData.chestsInFrames;
            var tempDictionary = new Dictionary<string, int>();
            foreach (var chest in chestsInFrames)
            {
                tempDictionary.Add(chest.Key, chest.Value);
            }
            chestsInFrames.Clear();

            if (DataManager.instance.userData.isGiftsInFrames == null)
            {
                DataManager.instance.userData.isGiftsInFrames = new Dictionary<string, bool>(); 
            }

            // The reward flags are cleared before the rebuild, as the chests are. SavePackageInFrame
            // adds them back as packages are saved, and a chest whose package is still on its frame
            // keeps its flag.
            Dictionary<string, bool> giftsKeys = new Dictionary<string, bool>(DataManager.instance.userData.isGiftsInFrames);
            DataManager.instance.userData.isGiftsInFrames.Clear();

            // A saved chest with no reward flag is treated as false. Chests whose frame holds a
            // gnome are dropped along with their flag.
            foreach (var item in tempDictionary)
            {
                var key = int.Parse(item.Key);
                if (frameManager.frames[key].Gnome == null)
                {
                    if (frameManager.frames[key].Package == null)
                    {
                        if (!giftsKeys.ContainsKey(item.Key))
                        {
                            giftsKeys.Add(item.Key, false);
                        }

                        packageGenerator.CreatePackage(PackageType.CHEST, item.Value, int.Parse(item.Key), false, giftsKeys[item.Key]);
                    }
                    else
                    {
                        chestsInFrames.Add(item.Key, item.Value);
                        if (giftsKeys.ContainsKey(item.Key))
                        {
                            DataManager.instance.userData.isGiftsInFrames.Add(item.Key, giftsKeys[item.Key]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one chest per progressCount seconds away, capped at the frame count. For example,
        /// 600 seconds away with progressCount 30 would give 20 chests, but with 12 frames only 12
        /// are generated. Nothing is added while the intro tutorial is running.
        /// </summary>
        public void FillGeneratedChests()
        {
            if (!this.tutorialManager.tutorialBanner.gameObject.activeInHierarchy && this.tutorialManager.index > 4)
            {
                var timeSpan = DateTime.Now.Subtract(saveTime);

                for (int i = 0; i < Math.Min(frameManager.frames.Count, (long)timeSpan.TotalSeconds / PackageGenerator.progressCount); i++)
                {
                    packageGenerator.GenerateChest();
                }
            }
        }

        /// <summary>
        /// The key is the frame's position in the frames list. Placing a gnome of the highest
        /// unlocked level also pushes progress to Firebase right away.
        /// </summary>
        public void SaveGnomeInFrame(Gnome gnome, Frame frame)
        {
            var gnomesInFrames = DataManager.instance.userData.gnomesInFrames;
            var frameIndex = frameManager.frames.IndexOf(frame).ToString();
            if (gnomesInFrames.ContainsKey(frameIndex))
            {
                gnomesInFrames[frameIndex] = gnome.level;
            }
            else
            {
                gnomesInFrames.Add(frameIndex, gnome.level);
            }

            if (gnome.level == DataManager.instance.userData.unlockLevel)
            {
                DataManager.instance.SaveProgressToFirebase();
            }
        }

        /// <summary>
        /// Chests are kept in a level map plus a parallel reward-flag map under the same frame key.
        /// The other package types go through AddGiftData, whose last two flags are false,false for
        /// a gift, true,false for a joystick and false,true for a camera, matching how
        /// UpdateGiftsInFrames reads them back.
        /// </summary>
        public void SavePackageInFrame(Package package, Frame frame, bool isRewardGift)
        {
            if (package.type == PackageType.CHEST)
            {
                var chestsInFrames = DataManager.instance.userData.chestsInFrames;
                var frameIndex = frameManager.frames.IndexOf(frame).ToString();
                if (chestsInFrames.ContainsKey(frameIndex))
                {
                    chestsInFrames[frameIndex] = package.level;
                }
                else
                {
                    chestsInFrames.Add(frameIndex, package.level);
                }

                var giftKeys = DataManager.instance.userData.isGiftsInFrames;
                if (giftKeys.ContainsKey(frameIndex))
                {
                    giftKeys[frameIndex] = isRewardGift;
                }
                else
                {
                    giftKeys.Add(frameIndex, isRewardGift);
                }
            }
            else if (package.type == PackageType.GIFT)
            {
                var index = frameManager.frames.IndexOf(frame);
                DataManager.instance.AddGiftData(index, package.level, package.isFromShop, false, false);
            }
            else if (package.type == PackageType.JOYSTICK)
            {
                var index = frameManager.frames.IndexOf(frame);
                DataManager.instance.AddGiftData(index, package.level, package.isFromShop, true, false);
            }
            else if (package.type == PackageType.CAMERA)
            {
                var index = frameManager.frames.IndexOf(frame);
                DataManager.instance.AddGiftData(index, package.level, package.isFromShop, false, true);
            }
        }

        /// <summary>
        /// Crossing 14 XP at level 1 starts the progress-bar tutorial, the same threshold
        /// CheckAdsButtonView uses to reveal the ads button. At most one level is gained per call:
        /// for example, with a maximum of 40, XP 35 plus 10 gives level 2 and XP 5.
        /// </summary>
        public void UpdateXP(int xp)
        {
            if(DataManager.instance.userData.XP < 14 && DataManager.instance.userData.XP + xp >= 14 && DataManager.instance.userData.level == 1)
            {
                this.ShowProgressBarTutorial();
            }

            DataManager.instance.userData.XP += xp;
            if (DataManager.instance.userData.XP >= xpSlider.maxValue)
            {
                SoundManager.Instance.PlaySingle(levelUpSound, 1f, true);
                DataManager.instance.userData.XP -= (int)xpSlider.maxValue;
                DataManager.instance.userData.level++;

                levelText.text = string.Format("{0}", DataManager.instance.userData.level);

                SetXPBarMaxValue();

                AdjustCamera();

                // The platform level-up is attached to the unlock popup's hide event, so the new
                // platform appears only after the player closes the popup.
                instance.PlatformUnlocPopup.onHide += () =>
                {
                    this.platformManager.LevelUp();
                };
                instance.PlatformUnlocPopup.OpenButtonOn();

                DataManager.instance.SaveProgressToFirebase();
            }

            // The starter pack is offered once, at level 5 with at least 135 XP or at any level
            // above 5. The 24-hour timer and relayout run even when offline, while the popup
            // itself needs a connection.
            if (!DataManager.instance.userData.starterPackShown)
            {
                if ((DataManager.instance.userData.level >= 5 && DataManager.instance.userData.XP >= 135) || DataManager.instance.userData.level > 5)
                {
                    if (SubscriptionPopup.GetShowOffer() && !DataManager.instance.userData.HasGetAllItem)
                    {
                        Analytics.CustomEvent("$Starter_pack_shown");

                        DataManager.instance.userData.starterPackCoinsCount = GetCoinsPerSecond() * 90 * 60 * DataManager.instance.userData.coinXer;
                        DataManager.instance.userData.starterPackShown = true;
                        DataManager.instance.userData.starterPackTime = 86400;

                        PlayerPrefs.SetInt("StarterExpireNextSession", 1);

                        if (GameController.IsInternetEnabled())
                        {
                            ShowStarterPackPopup();
                        }

                        TopAndBottomItemsPossitionCalc();
                        InitStarterTimer();
                    }
                }
            }

            xpSlider.value = DataManager.instance.userData.XP;
            progressText.text = string.Format("{0}/{1}", xpSlider.value, (int)xpSlider.maxValue);
        }

        /// <summary>
        /// Formats the remaining seconds as hh:mm:ss; for example, 5000 seconds is 1 hour, 23
        /// minutes and 20 seconds, shown as 01:23:20. The timer then calls starterPackTimerCallback
        /// on every tick.
        /// </summary>
        void InitStarterTimer()
        {
            int time = DataManager.instance.userData.starterPackTime;
            int hours = time / 3600;
            int minutes = (time - hours * 3600) / 60;
            int secondes = (time - hours * 3600 - minutes * 60);
            SubscriptionPackTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secondes);
            starterTimer = Timer.UnityTimer.Instance.Init(1, Int32.MaxValue, starterPackTimerCallback);
            starterTimer.StartTimer();
        }

        /// <summary>
        /// Each tick removes one second from the saved starter time and mirrors the text into the
        /// subscription popup. At zero or below it flags expiry for the next focus loss, lays out
        /// the top bar again (which hides the pack button unless a limited offer is running) and
        /// stops the timer.
        /// </summary>
        void starterPackTimerCallback()
        {
            DataManager.instance.userData.starterPackTime--;

            if (SubscriptionPackTimerText != null)
            {
                int time = DataManager.instance.userData.starterPackTime;
                int hours = time / 3600;
                int minutes = (time - hours * 3600) / 60;
                int secondes = (time - hours * 3600 - minutes * 60);
                SubscriptionPackTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secondes);
                this.SubscriptionPopup.TimerText.text = SubscriptionPackTimerText.text;
            }

            if (DataManager.instance.userData.starterPackTime <= 0)
            {
                IsStarterPackExpired = true;
                Analytics.CustomEvent("$Starter_pack_hidden");
                TopAndBottomItemsPossitionCalc();
                starterTimer.StopTimer();
            }
        }

        void InitLimitedOfferTimer()
        {
            int time = DataManager.instance.userData.limitedOfferPackTime;
            int hours = time / 3600;
            int minutes = (time - hours * 3600) / 60;
            int secondes = (time - hours * 3600 - minutes * 60);
            SubscriptionPackTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secondes);
            limitedOfferTimer = Timer.UnityTimer.Instance.Init(1, Int32.MaxValue, LimitedOfferPackTimerCallback);
            limitedOfferTimer.StartTimer();
        }

        /// <summary>
        /// Hooked to the welcome popup's hide. The offer appears only once, from unlockLevel 15,
        /// after the starter pack has run out and its expiry was recorded in PlayerPrefs, and only
        /// while offers are allowed and not every item is owned.
        /// </summary>
        void ShowLimitedTimeOffer()
        {
            Debug.Log("ShowLimitedOffer");

            Debug.Log("Prefs " + (PlayerPrefs.GetInt("StarterExpireNextSession", 0) == 1));
            Debug.Log("Can Show Offer " + SubscriptionPopup.GetShowOffer());

            if (!DataManager.instance.userData.limitedOfferPackShown &&
                DataManager.instance.userData.unlockLevel >= 15 &&
                DataManager.instance.userData.starterPackTime <= 0 && PlayerPrefs.GetInt("StarterExpireNextSession", 0) == 1 &&
                SubscriptionPopup.GetShowOffer() && !DataManager.instance.userData.HasGetAllItem)
            {
                Analytics.CustomEvent("$Limited_offer_pack_shown");
                DataManager.instance.userData.starterPackCoinsCount = GetCoinsPerSecond() * 90 * 60 * DataManager.instance.userData.coinXer;
                DataManager.instance.userData.limitedOfferPackShown = true;
                DataManager.instance.userData.limitedOfferPackTime = 86400;

                TopAndBottomItemsPossitionCalc();
                InitLimitedOfferTimer();
                if (GameController.IsInternetEnabled())
                {
                    ShowStarterPackPopup();
                }
            }
        }

        /// <summary>
        /// Mirrors starterPackTimerCallback for the limited offer: it counts down one second per
        /// tick and relays the layout out when time runs out, without setting the starter expiry
        /// flag.
        /// </summary>
        void LimitedOfferPackTimerCallback()
        {
            DataManager.instance.userData.limitedOfferPackTime--;

            if (SubscriptionPackTimerText != null)
            {
                int time = DataManager.instance.userData.limitedOfferPackTime;
                int hours = time / 3600;
                int minutes = (time - hours * 3600) / 60;
                int secondes = (time - hours * 3600 - minutes * 60);
                SubscriptionPackTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secondes);
                this.SubscriptionPopup.TimerText.text = SubscriptionPackTimerText.text;
            }

            if (DataManager.instance.userData.limitedOfferPackTime <= 0)
            {
                limitedOfferTimer.StopTimer();
                Analytics.CustomEvent("$Limited_offer_pack_hidden");
                TopAndBottomItemsPossitionCalc();
            }
        }

        /// <summary>
        /// XP needed for the next level. Level 1 needs 40; from level 2, with n = level - 1, it is
        /// n³/6 + 3n² + 17.833334n + 25, truncated. For example, level 4 gives n = 3, so 4.5 + 27 +
        /// 53.5 + 25 = 110.
        /// </summary>
        public void SetXPBarMaxValue()
        {
            if (DataManager.instance.userData.level == 1)
            {
                xpSlider.maxValue = 40;
            }
            else
            {
                int level = DataManager.instance.userData.level - 1;
                xpSlider.maxValue = (int)(Mathf.Pow(level, 3) / 6.0f + 3 * level * level + 17.833334f * level + 25);
            }
            xpSlider.value = DataManager.instance.userData.XP;
            progressText.text = string.Format("{0}/{1}", DataManager.instance.userData.XP, (int)xpSlider.maxValue);
            levelText.text = string.Format("{0}", DataManager.instance.userData.level);
        }

        /// <summary>
        /// Pays coins for the time since saveTime. After the main scene, the time counts at one
        /// tenth and is capped at 10800 seconds (at most 1080 paid seconds); after the mini game it
        /// counts in full. For example, an hour away from the main scene pays 360 seconds of
        /// production.
        /// </summary>
        public void UpdateCoins()
        {
            var timeSpan = DateTime.Now.Subtract(saveTime);
            var timeSpanInSeconds = (int)timeSpan.TotalSeconds;
            var paidSeconds = timeSpanInSeconds;
            if (FirebaseManager.PreviouseSceneName != "mini")
            {
                paidSeconds = Math.Min(timeSpanInSeconds, 10800) / 10;
                // A break that pays more than 60 seconds (more than 600 real seconds away) counts
                // as a session after shop activation, which drives the free tap-to-merge and
                // fast-forward unlocks.
                if (paidSeconds > 60 && DataManager.instance.userData.shopTutorialShown)
                {
                    DataManager.instance.userData.sessionCountAfterShopActivation++;
                }
            }
            offlineEarnedAmount = paidSeconds * GetCoinsPerSecond() * coinXer * DataManager.instance.userData.coinXer;

            // After more than two minutes the earnings go through the welcome popup instead of
            // straight into coinsCount. If that popup cannot be shown (tutorial still running,
            // another popup open, or a tutorial pending) the amount goes straight into coinsCount.
            if (timeSpanInSeconds > 120 && this.tutorialManager.index > 4 && !this.welcomePopup.gameObject.activeSelf && !this.doubledPopup.gameObject.activeSelf && !this._showMiniGameTutorial && !this._showGnomeUpgradeTutorial)
            {
                if (noAdsPopup.gameObject.activeSelf)
                {
                    ClosePopup(noAdsPopup);
                }

                this.AbTestingManager.Load();
                this.ShowWelcomePopup(offlineEarnedAmount);
            }
            else
            {
                DataManager.instance.userData.coinsCount += offlineEarnedAmount;
            }

            // Remaining double-coin time is reduced by the full time away, not the paid time. If
            // any remains, the timer restarts and coinXer becomes 2 for the earnings that follow.
            doubleCoinProduction.doubledSeconds = DataManager.instance.userData.doubleCoinTime;
            doubleCoinProduction.doubledSeconds -= timeSpanInSeconds;

            if (doubleCoinProduction.doubledSeconds <= 0)
            {
                doubleCoinProduction.doubledSeconds = 0;
            }
            else
            {
                doubleCoinProduction.StartDoubledTimer();
                coinXer = 2;
            }

            DataManager.instance.userData.doubleCoinTime = doubleCoinProduction.doubledSeconds;

            // The starter pack clock also runs while the app is away, so an offer can expire
            // between sessions.
            DataManager.instance.userData.starterPackTime -= timeSpanInSeconds;
        }

        /// <summary>
        /// Sums each placed gnome's gain, adds 50% for premium members, and divides by 2.5. For
        /// example, gains of 10 and 15 with premium give 25 × 1.5 / 2.5 = 15 coins per second. The
        /// multipliers are not included here; callers apply them.
        /// </summary>
        public decimal GetCoinsPerSecond()
        {
            var coinsPerSecond = 0m;
            foreach (var frame in frameManager.frames)
            {
                if (frame.Gnome != null)
                {
                    coinsPerSecond += frame.Gnome.gainAmount;
                }
            }

            if (DataManager.instance.userData.IsPremiumMember)
            {
                coinsPerSecond *= 1.5m;
            }

            return coinsPerSecond / 2.5m;
        }

        /// <summary>
        /// Also refreshes the affordability of Market and gnome-book buttons when those are open.
        /// It marks initCompleted, which allows the next focus loss to record saveTime.
        /// </summary>
        public void UpdateCoinsText()
        {
            var coins = DataManager.instance.userData.coinsCount;
            coinText.text = string.Format("{0}", GetCoinsText(coins));

            if (Market.isActiveAndEnabled)
            {
                Market.CheckForEnableButtons();
            }

            if (gnomeBookPopup.gameObject.activeInHierarchy)
            {
                gnomeBookPopup.CheckForEnableButtons();
            }
            UpdateCoinsPerSecondText();
            initCompleted = true;
        }

        public void AddCoins()
        {
            DataManager.instance.userData.coinsCount += 10000000000000000000m;
            UpdateCoinsText();
        }

        public void AddEnergy()
        {
            DataManager.instance.userData.MiniGameLivesCount = MiniGameLivesManager.MaxEnergyCount;
        }

        public void UpdateCoinsPerSecondText()
        {
            var coinPerSecond = this.GetCoinsPerSecond() * coinXer * DataManager.instance.userData.coinXer;
            coinsPerSecondText.text = string.Format("{0}", GetCoinsText(coinPerSecond));
        }

        /// <summary>
        /// The shop tutorial needs at least 1000 coins, no running tutorial, an empty popup stack
        /// (or just the Market), free space and an unfrozen game. Each blocker registers a listener
        /// for the event that clears it, and the method is called again through that listener.
        /// </summary>
        public void CheckToShowShop()
        {
            if (DataManager.instance.userData.shopTutorialShown)
            {
                ShowShopButton();
                return;
            }

            if (DataManager.instance.userData.coinsCount >= 1000 && !DataManager.instance.userData.shopTutorialShown && !tutorialManager.gameObject.activeInHierarchy)
            {
                if (popupList.Count == 0 || popupList[0].gameObject.name == Market.gameObject.name)
                {
                    if (!frameManager.IsFramesFull)
                    {
                        if (!freezeGame)
                        {
                            // If the Market is open, its first buy button is disabled and the
                            // Market is closed, so the tutorial starts only after the hide and the
                            // purchase cannot be made meanwhile.
                            if (Market.gameObject.activeInHierarchy)
                            {
                                Market.gnomeItems[0].buyButton.interactable = false;
                                Market.onHide += () =>
                                {
                                    Market.gnomeItems[0].buyButton.interactable = true;
                                    ShowShopTutorial();
                                };
                                Market.CloseButtonOn();
                            }
                            else
                            {
                                ShowShopTutorial();
                            }
                        }
                        else
                        {
                            if (!isShowShopAdded)
                            {
                                isShowShopAdded = true;
                                EventManager.RegisterListener("level_up_animation_finish", CheckToShowShop);
                            }
                        }
                    }
                    else
                    {
                        if (!isShowShopAdded)
                        {
                            isShowShopAdded = true;
                            EventManager.RegisterListener("space_freed", CheckToShowShop);
                        }
                    }
                }
                else
                {
                    if (!isShowShopAdded)
                    {
                        isShowShopAdded = true;
                        EventManager.RegisterListener("popup_hide", CheckToShowShop);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the shop tutorial as shown before showing step 6, so CheckToShowShop takes its
        /// early-return path from now on. Only the popup_hide listener is removed here.
        /// </summary>
        void ShowShopTutorial()
        {
            tutorialManager.HideHandAnimation(true);
            EventManager.RemoveEvent("popup_hide", CheckToShowShop);
            packageGenerator.RegisterBarrelEvent();
            DataManager.instance.userData.shopTutorialShown = true;
            ShowShopButton();
            tutorialManager.ShowStep(6, shopButton.gameObject);
            PopupManager.Instance.BlockTouches();
            Market.scrollContent.anchoredPosition = Vector2.zero;
        }

        public void ShowProgressBarTutorial()
        {
            tutorialManager.ShowStep(5, null);
            tutorialManager.ShowYellowArrowAnimation(tutorialManager.uiMasks[5], 1.5f, new Vector2(0f, 275f), true);
            CheckAdsButtonView();
            this.adsButtonRectrsansform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits for the platform-unlock popup when it is queued (or, with an empty queue, open) by
        /// attaching the tutorial to its hide. If that popup is in neither place, the tutorial is
        /// shown immediately even when other popups are open.
        /// </summary>
        public void ShowMiniGameUnlockedTutorial()
        {
            bool isTutorialScheduled = false;
            if (popupList.Count == 0 && popupQueue.Count == 0)
            {
                this.MiniGameTutorial();
                isTutorialScheduled = true;
            }
            else if (popupQueue.Count > 0)
            {
                foreach (var item in popupQueue)
                {
                    if(item.gameObject.name == this.PlatformUnlocPopup.gameObject.name)
                    {
                        item.onHide += () =>
                        {
                            this.MiniGameTutorial();
                        };

                        isTutorialScheduled = true;
                    }
                }
            }
            else if (popupList.Count > 0)
            {
                foreach (var item in popupList)
                {
                    if (item.gameObject.name == this.PlatformUnlocPopup.gameObject.name)
                    {
                        item.onHide += () =>
                        {
                            this.MiniGameTutorial();
                        };

                        isTutorialScheduled = true;
                    }
                }
            }

            if(!isTutorialScheduled)
            {
                this.MiniGameTutorial();
            }
        }

        void MiniGameTutorial()
        {
            tutorialManager.ShowStep(8, null);
            tutorialManager.ShowYellowArrowAnimation(tutorialManager.uiMasks[8], 1f, new Vector2(-205f, 0f), false);

            SoundManager.Instance.PlayMiniGameIntroMusic();
            this.MiniGameSlider.NotificationImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Same scheduling as ShowMiniGameUnlockedTutorial, for the gnome-book tutorial; the shown
        /// flag is saved once the tutorial actually starts.
        /// </summary>
        public void ShowGnomeBookUnlockedTutorial()
        {
            bool isTutorialScheduled = false;
            if (popupList.Count == 0 && popupQueue.Count == 0)
            {
                this.GnomeBookTutorial();
                isTutorialScheduled = true;
            }
            else if (popupQueue.Count > 0)
            {
                foreach (var item in popupQueue)
                {
                    if (item.gameObject.name == this.PlatformUnlocPopup.gameObject.name)
                    {
                        item.onHide += () =>
                        {
                            this.GnomeBookTutorial();
                        };

                        isTutorialScheduled = true;
                    }
                }
            }
            else if (popupList.Count > 0)
            {
                foreach (var item in popupList)
                {
                    if (item.gameObject.name == this.PlatformUnlocPopup.gameObject.name)
                    {
                        item.onHide += () =>
                        {
                            this.GnomeBookTutorial();
                        };

                        isTutorialScheduled = true;
                    }
                }
            }

            if(!isTutorialScheduled)
            {
                this.GnomeBookTutorial();
            }
        }

        void GnomeBookTutorial()
        {
            tutorialManager.ShowStep(9, this.gnomeBook);
            tutorialManager.ShowYellowArrowAnimation(tutorialManager.uiMasks[9], 1.5f, new Vector2(10f, 300f), true);
            this.gnomeBookPopup.GnomebookTutorialSound();

            DataManager.instance.userData.gnomeUpgradeTutorialShown = true;
            DataManager.instance.SynchLocalProgress();
            PopupManager.Instance.BlockTouches();
            this.gnomeBookPopup.ItemContentRectTransform.anchoredPosition = Vector2.zero;
            this.gnomeBookPopup.PlusNotificationRectTransform.gameObject.SetActive(false);
        }

        public void ShowShopButton()
        {
            shopButton.interactable = true;
        }

        public void CheckMiniSliderButtonView()
        {
            int unlockLevel = DataManager.instance.userData.unlockLevel;

            if (unlockLevel + 1 > MiniGameUnlockLevel)
            {
                this.miniGameButtonRectrsansform.gameObject.SetActive(true);
            }
            else
            {
                this.miniGameButtonRectrsansform.gameObject.SetActive(false);
            }
        }

        public void CheckGnomeBookButtonView()
        {
            int unlockLevel = DataManager.instance.userData.unlockLevel;
            if (unlockLevel + 1 > GnomeBookUnlockLevel)
            {
                GnomeBookButton.gameObject.SetActive(true);

            }
            else
            {
                GnomeBookButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The ads button stays hidden until the player reaches 14 XP at level 1 or moves past
        /// level 1.
        /// </summary>
        public void CheckAdsButtonView()
        {
            if(DataManager.instance.userData.XP < 14 && DataManager.instance.userData.level == 1)
            {
                this.adsButtonRectrsansform.gameObject.SetActive(false);
            }
            else
            {
                this.adsButtonRectrsansform.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shortens the value with one decimal place and a suffix: k for thousands, m, b, t, and a
        /// for 10^15 and above. For example, 1500 gives "1.5k", 2,340,000 gives "2.3m", and 999
        /// gives "999.0".
        /// </summary>
        public static string GetCoinsText(decimal coins)
        {
            string text = string.Empty;

            if (coins >= 1000000000000000)
            {
                text = string.Format("{0:0.0}a", coins / 1000000000000000);
            }
            else if (coins >= 1000000000000)
            {
                text = string.Format("{0:0.0}t", coins / 1000000000000);
            }
            else if (coins >= 1000000000)
            {
                text = string.Format("{0:0.0}b", coins / 1000000000);
            }
            else if (coins >= 1000000)
            {
                text = string.Format("{0:0.0}m", coins / 1000000);
            }
            else if (coins >= 1000)
            {
                text = string.Format("{0:0.0}k", coins / 1000);
            }
            else
            {
                text = string.Format("{0:0.0}", coins);
            }
            return text;
        }

        /// <summary>
        /// Ignores the call while the gift popup is already showing, so a second tap cannot
        /// reinitialise it mid-spin.
        /// </summary>
        public void ShowSpinner(Frame frame, int level, bool fromShop)
        {
            if (this.giftPopup.gameObject.activeInHierarchy)
            {
                return;
            }

            giftPopup.Init(frameManager.frames.IndexOf(frame), level, fromShop);
            OpenPopup(giftPopup);
        }

        public void ShowShop()
        {
            AnalyticsTracker.Instance.TrackSceneButtonClick("Gnome_shop_button");
            if (this.freezeGame)
            {
                return;
            }

            OpenPopup(Market);
        }

        /// <summary>
        /// Blocked while the tutorial is at step 5 with blocking on. Init runs after OpenPopup, so
        /// the popup's contents are filled as it starts showing.
        /// </summary>
        public void ShowUnlockGnome(int level)
        {
            if (this.tutorialManager.blockForTutorial && this.tutorialManager.index == 5)
            {
                return;
            }
            OpenPopup(unlockGnomePopup);
            unlockGnomePopup.Init(level);
        }

        public void ShowGiftSuccessPopup()
        {
            OpenPopup(giftSuccessPopup);
        }

        public void ShowErrorPopup()
        {
            OpenPopup(errorPopup, true);
        }

        public void ShowPurchaseFaildPopup()
        {
            OpenPopup(purchaseFaildPopup);
        }

        /// <summary>
        /// Both packs share one popup; the mode depends on whether a limited offer is running.
        /// Without an initialised purchaser, the error popup is shown instead.
        /// </summary>
        public void ShowStarterPackPopup()
        {
            if (purchaser.IsInitialized())
            {
                if (DataManager.instance.userData.limitedOfferPackTime > 0)
                {
                    SubscriptionPopup.Initialization(SubscriptionMode.LimitedTimeOffer);
                }
                else
                {
                    SubscriptionPopup.Initialization(SubscriptionMode.StarterPack);
                }
                OpenPopup(SubscriptionPopup);
            }
            else
            {
                ShowErrorPopup();
            }
        }

        public void ShowSubscriptionPopup()
        {
            if (purchaser.IsInitialized())
            {
                bool showStarterPack = DataManager.instance.userData.starterPackTime > 0 || DataManager.instance.userData.limitedOfferPackTime > 0;

                if (showStarterPack)
                {
                    ShowStarterPackPopup();
                }
            }
            else
            {
                ShowErrorPopup();
            }
        }

        public void ShowGnomeBookPopup()
        {
            AnalyticsTracker.Instance.TrackSceneButtonClick("Gnome_book_button");
            this.exclamationOnBook.SetActive(false);
            OpenPopup(this.gnomeBookPopup);
        }

        public void ShowMiniGameSlider()
        {
            AnalyticsTracker.Instance.TrackSceneButtonClick("Mini_game_button");
            int unlockLevel = DataManager.instance.userData.unlockLevel;

            if (unlockLevel + 1 > MiniGameUnlockLevel)
            {
                this.MiniGameSlider.OpenButtonOn();
                EventManager.FireEvent(EventManager.MINI_GAME, true);
            }
            else
            {
                this.CommingSoonMiniGamePopup.OpenButtonOn();
            }
        }

        public void ShowWelcomePopup(decimal amount)
        {
            welcomePopup.onHide += ShowLimitedTimeOffer;
            OpenPopup(welcomePopup, true);
            welcomePopup.Init(amount);
        }

        public void ShowDoubledPopup(decimal amount)
        {
            OpenPopup(doubledPopup, true);
            doubledPopup.Init(amount);
        }

        public void ShowNoAdsPopup()
        {
            OpenPopup(noAdsPopup, true);
        }

        public void ShowMarket()
        {
            SettingsPopup.TapTicios();

            AnalyticsTracker.Instance.TrackSceneButtonClick("In_app_market_button");
            if (purchaser.IsInitialized())
            {
                OpenPopup(Shop);
            }
            else
            {
                ShowErrorPopup();
            }
        }

        public void ShowNotEnoughLand()
        {
            OpenPopup(notEnoughLand, true);
        }

        public void ShowSuccessfullPayment()
        {
            OpenPopup(paymentSuccessPopup, true);
        }

        public void ShowFreeGnomeFromAds(string name)
        {
            OpenPopup(freeGnomeFromAds, true);
            freeGnomeFromAds.Init(name);
        }

        public void ShowRecreatePopup()
        {
            OpenPopup(recreatePopup);
        }

        public void ShowSettingsPopup()
        {
            AnalyticsTracker.Instance.TrackSceneButtonClick("Settings_button");
            SettingsPopup.TapTicios();
            OpenPopup(settingsPoppup);
        }

        public void ShowAchievements()
        {
            SettingsPopup.TapTicios();
            AnalyticsTracker.Instance.TrackSceneButtonClick("Achievements_button");
            OpenPopup(achievements);
        }

        /// <summary>
        /// Gives one point more than the current bar maximum to force a level-up; for example, with
        /// a maximum of 40 the player reaches the next level with 1 XP.
        /// </summary>
        public void PrintNextY()
        {
            UpdateXP((int)xpSlider.maxValue + 1);
        }

        public void Add10000Coins()
        {
            DataManager.instance.Buy(-1000000000000000);
        }

        public void ShowLoading()
        {
            loadingPopup.gameObject.SetActive(true);
            loadingPopup.transform.SetAsLastSibling();
        }

        public void HideLoading()
        {
            loadingPopup.gameObject.SetActive(false);
        }

        #region Popups Lock

        /// <summary>
        /// A popup that is already showing is ignored, and one that is hiding is reopened after its
        /// hide finishes. If the call is not forced and another popup is open, the popup is queued,
        /// skipping names that are already queued. Otherwise it is pushed on the stack, shown, and
        /// placed above the locker.
        /// </summary>
        public void OpenPopup(Popup popup, bool forceOpen = false)
        {
            if (popup.isShowing)
                return;

            if (popup.isHiding)
            {
                popup.onHide += () =>
                {
                    // The reopen after hiding is not forced, so it may be queued if another popup
                    // has opened in the meantime.
                    OpenPopup(popup);
                };
                return;
            }

            tutorialManager.HideHandAnimation(true);

            if (!forceOpen && popupList.Count > 0)
            {
                if (CheckIfItInQueue(popup.name))
                    return;

                popupQueue.Add(popup);
                return;
            }

            popupList.Add(popup);
            currentPopup = popup;

            popup.Show();

            LockerAnimation(true);

            AdjustBgLocker(popup.gameObject);
        }

        /// <summary>
        /// A popup still showing is closed after its show finishes. On hide, it leaves the stack,
        /// and when the stack becomes empty the most recently queued popup opens.
        /// </summary>
        public void ClosePopup(Popup popup)
        {
            if (popup.isHiding)
            {
                return;
            }

            if (popup.isShowing)
            {
                popup.onShow += () =>
                {
                    ClosePopup(popup);
                };
                return;
            }

            popup.onHide += () =>
            {
                currentPopup = null;

                popupList.Remove(popup);

                if (popupQueue.Count > 0 && popupList.Count == 0)
                {
                    OpenPopup(popupQueue[popupQueue.Count - 1]);
                    popupQueue.RemoveAt(popupQueue.Count - 1);
                }
            };

            // The count includes the closing popup, so more than one means others remain. Its
            // handler runs after the removal handler above, because multicast delegates run in
            // subscription order, so the locker moves under the popup that is now on top.
            if (popupList.Count > 1)
            {
                popup.onHide += () =>
                {
                    AdjustBgLocker(popupList[popupList.Count - 1].gameObject);
                };
            }
            else
            {
                // When closing the last popup, the locker fade-out and touch unblocking wait
                // lockerHideTime so they line up with the popup's own hide animation.
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(popup.lockerHideTime);
                seq.AppendCallback(() =>
                {
                    LockerAnimation(false);
                    PopupManager.Instance.UnblockTouches();
                });

                seq.Play();
            }

            popup.Hide();
        }

        bool CheckIfItInQueue(string popupName)
        {
            foreach (var item in popupQueue)
            {
                if (item.name == popupName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fades the locker from bgColorWhiteColor to bgColorBlackColor over 0.23s on open, and
        /// back over 0.18s on close, deactivating it at the end of a close. Calls made while
        /// another fade runs are ignored, so a close that arrives mid-fade leaves the locker as it
        /// is.
        /// </summary>
        public void LockerAnimation(bool open)
        {
            if (isLocker)
                return;

            backgroundLockerImage.gameObject.SetActive(open);
            if (open)
            {
                backgroundLockerImage.color = bgColorBlackColor;
            }
            else
            {
                backgroundLockerImage.color = bgColorWhiteColor;
            }
            isLocker = true;
            backgroundLockerImage.gameObject.SetActive(true);

            Sequence seq = DOTween.Sequence();
            if (open)
            {
                backgroundLockerImage.color = bgColorWhiteColor;
                seq.Insert(0, backgroundLockerImage.DOColor(bgColorBlackColor, 0.23f));
            }
            else
            {
                backgroundLockerImage.color = bgColorBlackColor;
                seq.Insert(0, backgroundLockerImage.DOColor(bgColorWhiteColor, 0.18f));
            }

            seq.Play();

            seq.onComplete = () =>
            {
                if (!open)
                {
                    backgroundLockerImage.gameObject.SetActive(false);
                }

                isLocker = false;
            };
        }

        /// <summary>
        /// The popup goes to the front, the touch blocker goes above it, and the locker is placed
        /// just below the popup, so it darkens everything behind the popup but not the popup
        /// itself.
        /// </summary>
        public void AdjustBgLocker(GameObject popup)
        {
            popup.transform.SetAsLastSibling();
            PopupBlocker.transform.SetAsLastSibling();

            int posInHierarchy = popup.transform.GetSiblingIndex() - 1;
            backgroundLockerImage.transform.SetSiblingIndex(posInHierarchy);
        }

        /// <summary>
        /// Moves the tutorial panel to the sibling index of the topmost open popup, so tutorial
        /// highlights line up with that popup.
        /// </summary>
        public void SetTutorialPanelTransformSibilingIndex()
        {
            if (popupList.Count > 0)
            {
                tutorialManager.transform.SetSiblingIndex(popupList.Last().transform.GetSiblingIndex());
            }
        }

        #endregion

        /// <summary>
        /// Reuses the first pooled text when one is available; otherwise a new text is instantiated
        /// under the UI canvas.
        /// </summary>
        public Text GetPlusNumber()
        {
            Text plusNumber;
            if (plusNumbersPool.Count > 0)
            {
                plusNumber = plusNumbersPool[0];
                plusNumbersPool.Remove(plusNumber);
                return plusNumber;
            }

            return Instantiate(PlusNumberPrefab, uiCanvas.transform);
        }

        /// <summary>
        /// Raycasts the first touch, or the mouse position when there is no touch, against the UI.
        /// It returns false when any hit is one of the three barrel mask objects (matched by name),
        /// letting that touch through during the tutorial, and true otherwise, including when
        /// nothing is hit.
        /// </summary>
        public bool BlockTouchForTutorial()
        {
            if (_results == null)
            {
                this._results = new List<UnityEngine.EventSystems.RaycastResult>();
                this._pointerEventData = new UnityEngine.EventSystems.PointerEventData(this.eventSystem);
            }
            else
            {
                this._results.Clear();
            }

            if (Input.touchCount > 0)
            {
                this._pointerEventData.position = Input.touches[0].position;
            }
            else
            {
                this._pointerEventData.position = Input.mousePosition;
            }

            this.graphicRaycaster.Raycast(this._pointerEventData, this._results);

            foreach (var item in this._results)
            {
                if (item.gameObject.name == "FirstBarrelMask" || item.gameObject.name == "SecondBarrelMask" || item.gameObject.name == "TwoBarrelsMask")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the blockers, event listeners and tutorial mode, then fades the locker to black
        /// over 0.4s before loading the mini scene. Tweens are killed only after the fade completes
        /// so the fade itself is not cut short. Without a locker the scene loads immediately.
        /// </summary>
        public void LoadMiniGame()
        {
            PopupManager.Instance.PopupBlocker.SetActive(false);
            PopupManager.Instance.TouchBlocker.gameObject.SetActive(false);
            EventManager.Clear();
            this.tutorialManager.isTutorialMode = false;
            if (this.backgroundLockerImage != null)
            {
                this.backgroundLockerImage.gameObject.SetActive(true);
                this.backgroundLockerImage.transform.SetAsLastSibling();

                Sequence seq = DOTween.Sequence();
                backgroundLockerImage.color = bgColorWhiteColor;
                seq.Insert(0, backgroundLockerImage.DOColor(Color.black, 0.4f));

                seq.Play();
                seq.onComplete += () =>
                {
                    DG.Tweening.DOTween.KillAll(false);
                    AnalyticsTracker.Instance.TrackSceneClose();
                    SceneManager.LoadScene("mini");
                };
            }
            else
            {
                DG.Tweening.DOTween.KillAll(false);
                AnalyticsTracker.Instance.TrackSceneClose();
                SceneManager.LoadScene("mini");
            }
        }

        public void showOutOfEnergy()
        {
            OpenPopup(this.OutOfEnergyPopup);
        }

        /// <summary>
        /// The sync indicator is hidden in every case. The restore offer opens only when the
        /// fetched data has a higher unlockLevel than local progress.
        /// </summary>
        public void ShowRestorePopup(UserData userData)
        {
            this.SyncIndicator.SetActive(false);
            if (userData.unlockLevel > DataManager.instance.userData.unlockLevel)
            {
                RestorePopup.Init(userData);
                OpenPopup(RestorePopup);
            }
        }

        /// <summary>
        /// Cancelling invokes stops any pending StartSynchTimer, ShowTutorial or InitInNextFrame
        /// calls from running after the instance is cleared.
        /// </summary>
        public void Reset()
        {
            this.CancelInvoke();
            DG.Tweening.DOTween.KillAll(false);

            instance = null;
        }

        /// <summary>
        /// Tears down tweens, events, timers and the static singletons (including destroying the
        /// sound manager's object) before loading the loading scene, so the next boot creates fresh
        /// ones.
        /// </summary>
        public void RestartGame()
        {
            DG.Tweening.DOTween.KillAll(false);
            EventManager.Clear();
            Timer.UnityTimer.Instance.Reset();
            PopupManager.Instance = null;
            Manager.MiniGameLivesManager.Instance = null;
            DataManager.instance = null;
            FirebaseManager.instance.Reset();
            Destroy(SoundManager.Instance.gameObject);
            SoundManager.Instance = null;
            tutorialManager.Reset();
            this.Reset();
            AnalyticsTracker.Instance.TrackSceneClose();
            SceneManager.LoadScene("loading");
        }

        public void ShowAutoFastForwardOffer()
        {
            if (!DataManager.instance.userData.HasAutoFastForward)
            {
                this.HoldTheFastFeaturePopup.Init(true);
                this.HoldTheFastFeaturePopup.OpenButtonOn();
            }
        }

        public void ShowTapToMergeOffer()
        {
            if (!DataManager.instance.userData.HasTapToMerge)
            {
                this.QuikMergeFeaturePopup.Init(true);
                this.QuikMergeFeaturePopup.OpenButtonOn();
            }
        }

        void UnlockTapToMerge()
        {
            DataManager.instance.userData.isFreeTapToMergeUnlocked = true;
            Shop.CheckToHideShopButton();
            this.QuikMergeFeaturePopup.Init(false);
            this.QuikMergeFeaturePopup.OpenButtonOn();
        }

        /// <summary>
        /// Tap-to-merge unlocks for free after two counted sessions following shop activation, and
        /// fast-forward after three; each unlock happens once, guarded by its saved flag.
        /// </summary>
        void CheckToUnlockTapToMerge()
        {
            if (DataManager.instance.userData.sessionCountAfterShopActivation >= 2 && !DataManager.instance.userData.isFreeTapToMergeUnlocked)
            {
                UnlockTapToMerge();
            }
        }

        void UnlockAutoFastForward()
        {
            DataManager.instance.userData.isFreeFastForwardUnlocked = true;
            Shop.CheckToHideShopButton();
            this.HoldTheFastFeaturePopup.Init(false);
            this.HoldTheFastFeaturePopup.OpenButtonOn();
        }

        void CheckToUnlockFastForward()
        {
            if (DataManager.instance.userData.sessionCountAfterShopActivation >= 3 && !DataManager.instance.userData.isFreeFastForwardUnlocked)
            {
                UnlockAutoFastForward();
            }
        }

        /// <summary>
        /// The close button normally appears after 2 seconds, but immediately when AdsManager
        /// exists and reports no ad loaded. If AdsManager is null, the default delay is used.
        /// </summary>
        public float GetCloseButtonShowAnimationDelay()
        {
            float delay = CloseButtonShowAnimationDelay;

            if (AdsManager.instance != null && !AdsManager.instance.isAdsLoaded)
            {
                delay = 0;
            }

            return delay;
        }

        /// <summary>
        /// Checks only whether the device reports any network reachability, not whether a server
        /// can actually be reached, and logs an error when there is none.
        /// </summary>
        public static bool IsInternetEnabled()
        {
            bool enabled = !(Application.internetReachability == NetworkReachability.NotReachable);
            
            if(!enabled)
            {
                Debug.LogError("No internet connection (!) 404");
            }

            return enabled;
        }

        /// <summary>
        /// Event that FireRewardedVideoIsLoaded raises; listeners attach to it to react when a
        /// rewarded video is ready.
        /// </summary>
        public UnityEvent RewardedVideoIsLoaded = new UnityEvent();

        public void FireRewardedVideoIsLoaded()
        {
            RewardedVideoIsLoaded.Invoke();
        }


        #endregion
    }
}

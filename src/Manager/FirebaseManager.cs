/*
 * Runs the loading scene and the cloud save. Init claims the single instance, sets up Play Games,
 * analytics and language, and reads the local save into HasLocalData. ConnectToPlatformGameService
 * authenticates the platform user and exchanges the Play Games server auth code for a Firebase
 * sign-in. The game then starts at once when a local save exists, or first reads the cloud copy.
 * Meanwhile Update animates a loading bar and forces StartGame after a timeout, and StartGame
 * loads the "main" scene once. SaveData writes the user's fields under Users/android/<userName>;
 * OnApplicationFocus triggers it when focus is lost after the first minute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Manager
{
    public class FirebaseManager : MonoBehaviour
    {
        /// <summary>
        /// Optional. SetProgressValue skips it when unassigned.
        /// </summary>
        public Slider LoadingProgress;
        /// <summary>
        /// Set by the first Init and cleared by Reset.
        /// </summary>
        public static FirebaseManager instance;

        /// <summary>
        /// Root database reference, set only after a successful Firebase sign-in. SaveData and
        /// ReadData return early while it is null, and RemoveLocalUserData needs it set.
        /// </summary>
        private DatabaseReference _reference;
        /// <summary>
        /// Seconds of counted frame time before StartGame is forced when a local save exists.
        /// </summary>
        private const float LocalDataTime = 0.5f;

        /// <summary>
        /// Simulated load progress. It is displayed capped at 0.95.
        /// </summary>
        private float _progress = 0.141f;
        /// <summary>
        /// Accumulates short frames in Update until the start timeout is reached.
        /// </summary>
        private float _gameCenterTimer;
        /// <summary>
        /// Set by StartGame to stop the timeout in Update. Reset clears it.
        /// </summary>
        private bool _isGamecenterInited;
        /// <summary>
        /// Seconds of counted frame time before StartGame is forced when there is no local save.
        /// </summary>
        private static int GAME_CENTER_TIME = 3;
        /// <summary>
        /// Platform user name with characters replaced, used as the database key. It stays empty
        /// until authentication succeeds.
        /// </summary>
        private string _userName;

        private DateTime _startTime;
        public bool HasLocalData;

        public bool ShowTutorial { get; set; }

        /// <summary>
        /// Name of the active scene when Init last ran, set whether or not this component became
        /// the instance.
        /// </summary>
        public static string PreviouseSceneName = "loading";

        /// <summary>
        /// Once true, StartGame does nothing and Update switches to its post-load rate. Reset
        /// leaves it unchanged.
        /// </summary>
        private bool _gameIsLoading;

        /// <summary>
        /// Blocks a new SaveData while a previous one is under way. It is cleared by the last
        /// write's continuation or after one second.
        /// </summary>
        private bool _isSendingData;
        /// <summary>
        /// Read by HideSyncIndicator once the cloud read has returned. False means the indicator
        /// stays on.
        /// </summary>
        private bool _hideSyncIndicator;
        private bool _taskHasReturned;

        private void InitializeFirebase()
        {
            FirebaseAuth.DefaultInstance.StateChanged += AuthStateChanged;
            // Calls the handler once right away, so the current sign-in state is logged without
            // waiting for a change.
            AuthStateChanged(this, null);
        }

        void AuthStateChanged(object sender, System.EventArgs eventArgs)
        {
            Debug.Log("sign in changed = " + FirebaseAuth.DefaultInstance.CurrentUser);
        }

        public void Init()
        {
            if (instance == null)
            {
                instance = this;
                Application.targetFrameRate = 60;

                // Starting point for the 60-second rule in OnApplicationFocus.
                _startTime = DateTime.Now;

                DontDestroyOnLoad(gameObject);
                PlayerPrefs.SetString("lastSceneName", string.Empty);

                ActivatePlayGame();
                InitializeAnalytics();
                SetCurrentLanguage();
                // Runs last and fills HasLocalData, which SetAuthenticationResult and Update later
                // read.
                CheckLocalDataAnalytics();
            }
            else
                Destroy(this);

            PreviouseSceneName = SceneManager.GetActiveScene().name;
        }

        void CheckLocalDataAnalytics()
        {
            HasLocalData = DataManager.instance.ReadDataLocal();
            Debug.Log("before authenticate    " + HasLocalData);
            // No local save is treated as a first launch and reported to both analytics services.
            if (!HasLocalData)
            {
                DevToDev.Analytics.CustomEvent("New_User");
                AppsFlyer.trackRichEvent("New_User", new Dictionary<string, string> { });
            }
        }

        private static void InitializeAnalytics()
        {
            var version = Application.version;
            Debug.Log("version = " + version);
            DevToDev.Analytics.ApplicationVersion = version;
            DevToDevController.Init();
        }

        private static void SetCurrentLanguage()
        {
            var language = PlayerPrefs.GetString("CurrentLanguageString", "undefined");
            // "undefined" is the default meaning no language was saved, in which case the device
            // language is used.
            if (language != "undefined")
                LocalizationManager.CurrentLanguage = language;
            else
                LocalizationManager.CurrentLanguage = LocalizationManager.GetCurrentDeviceLanguage();
        }

        private static void ActivatePlayGame()
        {
            // The server auth code requested here is what SignInWithCredentialAsyncAndroid
            // exchanges for a Firebase credential.
            PlayGamesClientConfiguration config =
                new PlayGamesClientConfiguration.Builder().RequestEmail().RequestServerAuthCode(false).RequestIdToken()
                    .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
        }

        public void ConnectToPlatformGameService()
        {
            // Returns once a name has been obtained. After a failed attempt the name stays empty,
            // so a later call retries.
            if (!string.IsNullOrEmpty(_userName))
                return;

            Social.localUser.Authenticate((bool success) =>
            {
                Debug.Log("Gnomes -> ConnectToPlatformGameService : " + success);
                if (success)
                {
                    // Replaces spaces and the characters '.', '#', '$', '[' and ']', which
                    // Realtime Database keys cannot contain. For example, "Jo.Doe #1" becomes
                    // "Jo_Doe__1".
                    _userName = Social.localUser.userName.Replace(" ", "_")
                        .Replace(".", "_")
                        .Replace("#", "_")
                        .Replace("$", "_")
                        .Replace("[", "_")
                        .Replace("]", "_");
                    Debug.Log("Gnomes -> userName : " + _userName);
                    SignInWithCredentialAsyncAndroid();
                }
                else
                {
                    // If platform sign-in fails, the game starts with only the local save.
                    StartGame();
                }
            });
        }

        void SignInWithCredentialAsyncAndroid()
        {
            // The continuations come back to the main thread, where scenes, objects and coroutines
            // may be touched.
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(taskFixed =>
            {
                var dependencyStatus = taskFixed.Result;
                var authCode = PlayGamesPlatform.Instance.GetServerAuthCode();
                // Sign-in needs both available Firebase dependencies and a non-empty auth code.
                // Otherwise the game starts offline.
                if (dependencyStatus == Firebase.DependencyStatus.Available && !string.IsNullOrEmpty(authCode))
                {
                    Debug.Log("Gnomes -> CheckAndFixDependenciesAsync : Done");
                    FirebaseAuth auth = FirebaseAuth.DefaultInstance;
                    Credential credential = PlayGamesAuthProvider.GetCredential(authCode);
                    auth.SignInWithCredentialAsync(credential)
                        .ContinueWith(SetAuthenticationResult, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    Debug.LogError(String.Format(
                        "Could not resolve all Firebase dependencies: {0}, authCode:  {1}",
                        dependencyStatus, string.IsNullOrEmpty(authCode) ? "<empty>" : "<hidden>"));
                    StartGame();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void SignInAnonymouslyAsyncIOS()
        {
            FirebaseAuth.DefaultInstance.SignInAnonymouslyAsync()
                .ContinueWith(SetAuthenticationResult, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs as a task continuation on the main thread. Local data wins: with a local save the game
        /// starts straight away and the cloud is not read.
        /// </summary>
        void SetAuthenticationResult(Task<FirebaseUser> task)
        {
            if (!task.IsFaulted && task.Result != null)
            {
                Debug.Log("Gnomes -> Authentication : Done");
                FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance,
                    "https://YOUR_FIREBASE_PROJECT_ID.firebaseio.com/");
                _reference = FirebaseDatabase.DefaultInstance.RootReference;
            }

            if (!task.IsFaulted && task.Result != null)
                Debug.Log("Gnomes -> AuthenticationResult -> DisplayName = " + task.Result.DisplayName);
            // With no local save and a failed sign-in, neither branch runs. The game is then
            // started by the three-second timeout in Update.
            if (HasLocalData)
                StartGame();
            else if (!task.IsFaulted && task.Result != null)
                ReadData();
        }

        private void Start()
        {
            SetProgressValue();
        }

        private void Update()
        {
            SetProgressValue();
            // Frames longer than 0.3 s are skipped so a hitch does not jump the bar. Before
            // loading, the bar grows 0.2 per second up to 0.7 and 0.5 per second after that. From
            // 0.141 it therefore takes about 2.8 s to reach 0.7.
            if (Time.deltaTime < 0.3f)
            {
                if (!_gameIsLoading)
                {
                    if (_progress < 0.7f)
                        _progress += Time.deltaTime / 5;
                    else
                        _progress += Time.deltaTime / 2;
                }
                else if (SceneManager.GetActiveScene().name == "loading")
                {
                    _progress += Time.deltaTime;
                }
            }

            // Only frames under 0.03 s count toward the timeout, so in wall time the wait can be
            // longer than 0.5 s (with a local save) or 3 s (without).
            if (!_isGamecenterInited && Time.deltaTime < 0.03f)
            {
                _gameCenterTimer += Time.deltaTime;
                var isReadLocalDataTimeElapsed = HasLocalData && _gameCenterTimer > LocalDataTime;
                var isGamecenterWaitingTimeElapsed = _gameCenterTimer >= GAME_CENTER_TIME;
                if (isReadLocalDataTimeElapsed || isGamecenterWaitingTimeElapsed)
                    StartGame();
            }
        }

        void SetProgressValue()
        {
            if (LoadingProgress != null)
                LoadingProgress.value = Math.Min(_progress, 0.95f);
        }

        void StartGame()
        {
            // StartGame is reached from failed sign-in, a local save, the cloud read and the
            // Update timeout. This guard makes the first call the only one that loads the main
            // scene, and only while still in the loading scene.
            if (!_gameIsLoading && SceneManager.GetActiveScene().name == "loading")
            {
                _gameIsLoading = true;
                _isGamecenterInited = true;
                SetProgressValue();

                // Recomputed from DataManager's current userData, replacing any value ReadData
                // set. Five is the tutorial index at which the tutorial counts as done.
                ShowTutorial = DataManager.instance.userData.tutorialIndex < 5;
                AnalyticsTracker.Instance.TrackSceneClose();
                DevToDev.Analytics.CustomEvent("$Game_start");
                AppsFlyer.trackRichEvent("Game launch", new Dictionary<string, string> { });
                StartCoroutine(LoadMainSceneAsync());
            }
        }

        IEnumerator LoadMainSceneAsync()
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync("main");
            // Scene activation is held back until the end of the current frame, then allowed.
            operation.allowSceneActivation = false;
            yield return new WaitForEndOfFrame();
            operation.allowSceneActivation = true;
        }

        public void RemoveLocalUserData()
        {
            // Deletes this user's whole node in the cloud. It needs both _reference and _userName
            // set.
            _reference.Child("Users").Child(GetPlatformName()).Child(_userName).RemoveValueAsync();
        }

        public void SaveData(UserData data)
        {
            if (_reference == null || _isSendingData)
                return;

            var platformName = GetPlatformName();

            // Nothing is uploaded until the tutorial index reaches 5.
            if (data.tutorialIndex < 5)
                return;

            Debug.Log("Gnomes -> SaveData");
            _isSendingData = true;
            
            // Every field goes to Users/<platform>/<userName>. The writes run without waiting for
            // each other.
            var user = _reference.Child("Users").Child(platformName).Child(_userName);
            user.Child("saveTime").SetValueAsync(data.saveTime);
            user.Child("coinsCount").SetValueAsync(data.coinsCount.ToString());
            user.Child("unlockLevel").SetValueAsync(data.unlockLevel);
            user.Child("XP").SetValueAsync(data.XP);
            user.Child("level").SetValueAsync(data.level);
            user.Child("giftTime").SetValueAsync(data.giftTime);
            // List and dictionary fields are stored as JSON text produced by MiniJSON, not as
            // database child nodes.
            user.Child("premiumItems").SetValueAsync(Json.Serialize(data.premiumItems));
            user.Child("giftXer").SetValueAsync(data.giftXer);
            user.Child("giftLeftTime").SetValueAsync(data.giftLeftTime);
            user.Child("platformIndex").SetValueAsync(data.platformIndex);
            user.Child("initialLevel").SetValueAsync(data.initialLevel);
            user.Child("coinXer").SetValueAsync(data.coinXer);
            user.Child("HasGetAllItem").SetValueAsync(data.HasGetAllItem);
            user.Child("HasBetterBarrel").SetValueAsync(data.HasBetterBarrel);
            user.Child("HasBetterBarrel_2").SetValueAsync(data.HasBetterBarrel_2);
            user.Child("HasBetterBarrel_3").SetValueAsync(data.HasBetterBarrel_3);
            user.Child("HasBetterBarrel_4").SetValueAsync(data.HasBetterBarrel_4);
            user.Child("HasFasterBarrel").SetValueAsync(data.HasFasterBarrel);
            user.Child("HasMoreMystery").SetValueAsync(data.HasMoreMystery);
            user.Child("HasUnlimitedEnergy").SetValueAsync(data.HasUnlimitedEnergy);
            user.Child("HasPermanent2x").SetValueAsync(data.HasPermanent2x);
            user.Child("HasTapToMerge").SetValueAsync(data.HasTapToMerge);
            user.Child("HasAutoFastForward").SetValueAsync(data.HasAutoFastForward);
            user.Child("limitedOfferPackShown").SetValueAsync(data.limitedOfferPackShown);
            user.Child("limitedOfferPackTime").SetValueAsync(data.limitedOfferPackTime);
            user.Child("freeTapToMergeCount").SetValueAsync(data.freeTapToMergeCount);
            user.Child("freeFastForwardCount").SetValueAsync(data.freeFastForwardCount);
            user.Child("isFreeTapToMergeUnlocked").SetValueAsync(data.isFreeTapToMergeUnlocked);
            user.Child("isFreeFastForwardUnlocked").SetValueAsync(data.isFreeFastForwardUnlocked);
            user.Child("sessionCount").SetValueAsync(data.sessionCount);
            user.Child("IsPremiumMember").SetValueAsync(data.IsPremiumMember);
            user.Child("sessionCountAfterShopActivation").SetValueAsync(data.sessionCountAfterShopActivation);
            user.Child("progressCount").SetValueAsync(data.progressCount);
            user.Child("tutorialIndex").SetValueAsync(data.tutorialIndex);
            user.Child("doubleCoinTime").SetValueAsync(data.doubleCoinTime);
            user.Child("starterPackTime").SetValueAsync(data.starterPackTime);
            user.Child("starterPackCoinsCount").SetValueAsync(data.starterPackCoinsCount.ToString());
            user.Child("shopTutorialShown").SetValueAsync(data.shopTutorialShown);
            user.Child("gnomeUpgradeTutorialShown").SetValueAsync(data.gnomeUpgradeTutorialShown);
            user.Child("starterPackShown").SetValueAsync(data.starterPackShown);
            user.Child("blockAds").SetValueAsync(data.blockAds);
            user.Child("gnomesInFrames").SetValueAsync(Json.Serialize(data.gnomesInFrames));
            user.Child("chestsInFrames").SetValueAsync(Json.Serialize(data.chestsInFrames));
            user.Child("isGiftsInFrames").SetValueAsync(Json.Serialize(data.isGiftsInFrames));
            // MiniJSON writes an object as its type name, so each gift goes as its own JSON text.
            user.Child("giftsInFrames").SetValueAsync(Json.Serialize(data.giftsInFrames.ConvertAll(gift => JsonUtility.ToJson(gift))));
            user.Child("shopGnomeCosts").SetValueAsync(Json.Serialize(data.shopGnomeCosts));
            user.Child("gnomeUpgradeByLevel").SetValueAsync(Json.Serialize(data.gnomeUpgradeByLevel));
            user.Child("gnomeUpgradedByFreeButton").SetValueAsync(Json.Serialize(data.gnomeUpgradedByFreeButton));
            user.Child("gnomeGainAmountByLevel").SetValueAsync(Json.Serialize(data.gnomeGainAmountByLevel));
            // The mini-game fields come from DataManager.instance.userData rather than from the
            // data argument.
            user.Child("MiniGameLevel").SetValueAsync(DataManager.instance.userData.MiniGameLevel);
            user.Child("MiniGameLivesCount").SetValueAsync(DataManager.instance.userData.MiniGameLivesCount);
            user.Child("MiniGameLivesTimeCounter").SetValueAsync(DataManager.instance.userData.MiniGameLivesTimeCounter);
            user.Child("MiniGameLivesSaveTime").SetValueAsync(DataManager.instance.userData.MiniGameLivesSaveTime);
            user.Child("MiniGameStarsByLevel")
                .SetValueAsync(Json.Serialize(DataManager.instance.userData.MiniGameStarsByLevel));
            // HasUnlimitedEnergy is written a second time here. Only this last write has a
            // continuation, and its completion clears _isSendingData whatever the outcome.
            user.Child("HasUnlimitedEnergy")
                .SetValueAsync(DataManager.instance.userData.HasUnlimitedEnergy).ContinueWith(t =>
                {
                    _isSendingData = false;
                    Debug.Log("log in continue with task");
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        Debug.Log("Gnomes -> SaveData IsCompleted ");
                    }
                    else if (t.IsCanceled)
                    {
                        Debug.Log("Gnomes -> SaveData IsCanceled ");
                    }
                    else if (t.IsFaulted)
                    {
                        Debug.Log("Gnomes -> SaveData IsFaulted ");
                    }
                });
            // Clears the flag after one second even if the write continuation has not run yet, so
            // a stalled write blocks further saves for only about a second.
            Invoke("IsSendingDataFalse", 1f);
        }


        private void IsSendingDataFalse()
        {
            _isSendingData = false;
        }

        public void ReadData()
        {
            Debug.Log("Gnomes -> ReadData");
            // Does nothing until Firebase sign-in has set the reference.
            if (_reference == null)
                return;

            var platformName = GetPlatformName();

            if (GameController.instance != null)
            {
                GameController.instance.SyncIndicator.SetActive(true);
                // Fallback hide after ten seconds. Whether it hides is decided by the flags set
                // when the read returns.
                Invoke(nameof(HideSyncIndicator), 10f);
            }

            FirebaseDatabase.DefaultInstance
                .GetReference(string.Format("Users/{0}/{1}", platformName, _userName))
                .GetValueAsync().ContinueWith(task =>
                {
                    _taskHasReturned = true;
                    if (task != null && !task.IsFaulted && task.Result != null)
                    {
                        DataSnapshot snapshot = task.Result;
                        // A null value means this user has no cloud save yet.
                        if (snapshot.Value != null)
                        {
                            _hideSyncIndicator = true;
                            var data = new UserData(snapshot);

                            // The read returns on the main thread; the scene and game controller
                            // checks below depend on where the player is when it returns.
                            ShowTutorial = data.tutorialIndex < 5;

                            if (SceneManager.GetActiveScene().name == "loading")
                            {
                                // Still loading, so the cloud copy simply replaces the in-memory
                                // save.
                                DataManager.instance.userData = data;
                                if (GameController.instance != null)
                                    GameController.instance.SyncIndicator.SetActive(false);
                            }
                            else if (GameController.instance == null || GameController.instance.tutorialManager.index < 5)
                            {
                                _hideSyncIndicator = false;
                                DataManager.instance.RestoreUserData = data;
                            }
                            else
                            {
                                _hideSyncIndicator = true;
                                // In game after the tutorial: the player decides through the
                                // restore popup.
                                GameController.instance.ShowRestorePopup(data);
                            }
                        }
                        else
                        {
                            _hideSyncIndicator = true;
                            if (GameController.instance != null)
                                GameController.instance.SyncIndicator.SetActive(false);
                            // Without a cloud save, a new player is assumed.
                            ShowTutorial = true;
                        }
                        // StartGame acts only in the loading scene, so a read that finishes in
                        // game does not reload anything.
                        StartGame();
                    }
                    else
                    {
                        _hideSyncIndicator = true;
                        if (GameController.instance != null)
                            GameController.instance.SyncIndicator.SetActive(false);
                        StartGame();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private static string GetPlatformName()
        {
            // The same path segment is used for every read, write and delete.
            return "android";
        }

        void HideSyncIndicator()
        {
            // Once the read has returned with the flag false, the indicator is left on. If the
            // read has not returned within the ten seconds, or returned with the flag true, the
            // indicator is hidden.
            if (_taskHasReturned && !_hideSyncIndicator)
                return;

            if (GameController.instance != null)
                GameController.instance.SyncIndicator.SetActive(false);
        }

        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus && GameController.instance != null && _reference != null)
            {
                // Only focus losses more than 60 s after Init save, for example not one 45 s after
                // launch. saveTime is stored as the DateTime.ToBinary value written as text.
                if ((DateTime.Now - _startTime).TotalSeconds > 60)
                {
                    DataManager.instance.userData.saveTime = DateTime.Now.ToBinary().ToString();
                    SaveData(DataManager.instance.userData);
                }
            }
        }

        public void Reset()
        {
            // Signs out and drops the instance and reference so that the next Init sets everything
            // up again. _userName, _gameIsLoading and HasLocalData are left as they are.
            FirebaseAuth.DefaultInstance.SignOut();
            _isGamecenterInited = false;
            _gameCenterTimer = 0;
            _reference = null;
            instance = null;
        }
    }
}

/*
 * Runs one session of the hammer mini game and exposes itself through the static Instance, which
 * the generator and frames use to reach the managers it references. It fades the screen in when
 * arriving from the main scene and out before returning to it, and reports session length to
 * analytics. Popups pass through PopupList and PopupQueue so that, unless forced, only one opens
 * at a time, with a tinted backdrop kept behind the top one. IsGameOver serves as both the
 * game-over flag and the pause flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DevToDev;
using Manager;
using Spine.Components;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Analytics = DevToDev.Analytics;

namespace MiniGame
{
	public class MiniGameController : MonoBehaviour
	{
		public static MiniGameController Instance;
		/// <summary>
		/// Static, so it keeps its value across scene loads; it names the hammer's first skin and
		/// the progression event.
		/// </summary>
		public static int GameLevel = 1;

		[Header("Manager")]
		public GnomeGenerator Generator;
		public GnomeFactory Factory;
		public MiniFrameManager Frames;
		public TimeManager TimeManager;
		public ScoreController ScoreController;

		[Header("UI")]
		public CanvasScaler MiniCanvasScaler;
		public GameObject UiCanvas;
		public Text PlusTimePrefab;
        public GameObject GameOver;
        public Transform Background;
        public Transform Background1;

        [SerializeField]
        public GameObject PopupBlocker;
 
        [Header("Blocker")]
        public Image BackgroundLockerImage;
        public Color BgColorBlackColor;
        public Color BgColorWhiteColor;

        public List<Popup> PopupList;
        public List<Popup> PopupQueue;

        /// <summary>
        /// Set while a backdrop fade runs; LockerAnimation ignores calls until the fade's
        /// completion clears it, so an open or close requested mid-fade is dropped.
        /// </summary>
        private bool _isLocker;

        public List<Text> PlusTimePool { get; set; }

        public BoxCollider2D TouchBlocker;

        #region Refernces

		[Header("Popups")]
        public PausePopup PausePopup;
        public ResultsPopup ResultsPopup;
        public bool IsGameOver { get; set; }

        [Header("Camera")]
        public Camera MainCamera;
        public CameraShake CameraShake;

        [Header("Hummer")]
        public SkeletonAnimation Hummer;
        public ParticleSystem HitParticle;
        public ParticleSystem KaskaParticle;

        public static string SkinName;
        public AudioClip HummerSound;
        public AudioClip TimesUpSound;
        public GameObject TimesUp;
        public GameObject OneTwoThree;
        private bool _isHummerAnimating;

        private string[] _skinsByLevel = new []
        {
	        "1a",
	        "1c",
	        "2a",
	        "2b",
	        "5a",
	        "5c",
	        "7a",
	        "7c",
	        "8a",
	        "8c",
	        "9a",
	        "amores",
	        "astronaut",
	        "astronaut",
	        "basketball",
	        "batman",
	        "cook",
	        "dracula",
	        "dwarf_2a",
	        "dwarf_2b",
	        "elvis",
	        "hulk",
	        "mariachi",
	        "policeman",
	        "wolverine",
	        "wrestler"
        };
        
        #endregion

        public DateTime MiniGameStartTime { get; set; }

        private void OnEnable()
        {
            SceneManager.activeSceneChanged += OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.activeSceneChanged -= OnSceneLoaded;
        }

        /// <summary>
        /// Fades in from black only when the previously active scene, as stored in PlayerPrefs, was
        /// main. The stored name is rewritten on every active scene change and blanked on quit, so
        /// a fresh launch is not taken for a return from main.
        /// </summary>
        public void OnSceneLoaded(Scene oldScene, Scene newScene)
        {
            if (newScene.name == "mini" && PlayerPrefs.GetString("lastSceneName") == "main")
            {
	            _isLocker = true;
                BackgroundLockerImage.gameObject.SetActive(true);
                BackgroundLockerImage.transform.SetAsLastSibling();
                Sequence fadeSequence = DOTween.Sequence();

                BackgroundLockerImage.color = Color.black;
                
                
                fadeSequence.Insert(0, BackgroundLockerImage.DOColor(BgColorWhiteColor, 0.1f));
                fadeSequence.Play();
                
              
                fadeSequence.onComplete += () =>
                {
	                BackgroundLockerImage.gameObject.SetActive(false);

	                _isLocker = false;
                };

            }
            
            PlayerPrefs.SetString("lastSceneName", newScene.name);
        }

        private void OnApplicationQuit()
        {
            PlayerPrefs.SetString("lastSceneName", string.Empty);
        }
		
        /// <summary>
        /// Starts the analytics progression for this level, giving it a source only above level 1.
        /// The hammer must be initialized with the level's skin before SetSkinByUpgradeLevel reads
        /// its skeleton.
        /// </summary>
        void Awake()
        {
	        MiniGameStartTime = DateTime.Now;
	        
	        var progressionParams = new LocationEventParams();
	        if (GameLevel > 1)
	        {
		        progressionParams.SetSource($"Level {GameLevel}");
	        }
	        Analytics.StartProgressionEvent($"Level {GameLevel}", progressionParams);
	        
	        PlayerPrefs.SetInt("ShowOutOfEnergy", 0);
	        
	        CanvasResCalc();	

	        FirebaseManager.PreviouseSceneName = SceneManager.GetActiveScene().name;
			
	        Hummer.initialSkinName = GameLevel.ToString();
	        Hummer.Initialize(true);

	        SetSkinByUpgradeLevel();
        }

		/// <summary>
		/// An upgrade level above 1 selects a variant skin: level 3 at upgrade 2 tries 3H1. A
		/// missing variant leaves the base skin, and the setup pose reset runs either way.
		/// </summary>
		private void SetSkinByUpgradeLevel()
		{
			var upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[GameLevel.ToString()];

			if (upgradeLevel > 1)
			{
				var skinName = Hummer.initialSkinName + "H" + (upgradeLevel - 1);
				if (Hummer.Skeleton.data.FindSkin(skinName) != null)
				{
					Hummer.Skeleton.SetSkin(skinName);
				}
			}

			Hummer.Skeleton.SetToSetupPose();
		}

		/// <summary>
		/// Survival time accrues only while the game is neither over nor paused.
		/// </summary>
		private void Update()
        {
			if (!IsGameOver)
			{
				ScoreController.SurviveTime += Time.deltaTime;
			}
        }

        /// <summary>
        /// Scales both backgrounds to cover the camera view, with art sized 10.8 by 19.2 world
        /// units. With orthographic size 9.6 on a 1080x2400 screen, h is 19.2 and w is 8.64, giving
        /// scaleX 0.8 and scaleY 1. The larger wins, which fills the height and crops the width.
        /// </summary>
        public void CalculateScale()
        {
	        float srcWidth = 10.8f;
	        float srcHeight = 19.2f;
	        float h = (MainCamera.orthographicSize) * 2;
	        float w = h / UnityEngine.Screen.height * UnityEngine.Screen.width;
	        Vector2 scale;
	        float scaleX = w / srcWidth;
	        float scaleY = h / srcHeight;
	        scale.x = scale.y = Mathf.Max(scaleX, scaleY);
	        Background.localScale = scale;
	        Background1.localScale = scale;
        }

        /// <summary>
        /// Tall screens match width and others match height: 2400/1080 = 2.22 gives 0, and
        /// 1920/1080 = 1.78 gives 1.
        /// </summary>
        public void CanvasResCalc()
        {
	        var ratio = (float) UnityEngine.Screen.height / UnityEngine.Screen.width;
	        if (ratio >= 2f)
	        {
		        MiniCanvasScaler.matchWidthOrHeight = 0;
	        }
	        else
	        {
		        MiniCanvasScaler.matchWidthOrHeight = 1;
	        }
        }

        #region Main Methods

        void Start()
        {
	        SoundManager.Instance.PlayMiniGameMusic();
	        // Spends one life each time the mini game scene starts.
	        MiniGameLivesManager.Instance.SpendLife();
	        
            // Instance is set in Start, not Awake, so code reading it during Awake may find no
            // controller or the previous scene's one.
            Instance = this;
            PlusTimePool = new List<Text>();
            CalculateScale();
            LoadAllGnomes();
        }

        /// <summary>
        /// Logs the session length in whole seconds, hides the popup blockers and fades the
        /// backdrop to black over 0.4 s. Only after the fade are all tweens killed and main loaded.
        /// </summary>
        public void LoadMain()
        {

	        var eventParams = new CustomEventParams();
	        eventParams.AddParam("Mini_game_time", (int) (DateTime.Now.Subtract(MiniGameStartTime).TotalSeconds));
	        Analytics.CustomEvent("$Mini_game_ended", eventParams);

	        
	        PopupManager.Instance.PopupBlocker.SetActive(false);
	        PopupManager.Instance.TouchBlocker.gameObject.SetActive(false);
	        BackgroundLockerImage.gameObject.SetActive(true);
	        BackgroundLockerImage.transform.SetAsLastSibling();
	        Sequence fadeSequence = DOTween.Sequence();
	        
	        BackgroundLockerImage.color = BgColorWhiteColor;
	        
	        
	        fadeSequence.Insert(0, BackgroundLockerImage.DOColor(Color.black, 0.4f));
	        fadeSequence.Play();
	        
	        
	        fadeSequence.onComplete += () =>
	        {
		        DOTween.KillAll();
		        AnalyticsTracker.Instance.TrackSceneClose();
		        SceneManager.LoadScene("main");
	        };
        }

        private void LoadAllGnomes()
        {
        }
        #endregion
        
        /// <summary>
        /// Setting IsGameOver stops spawning and survival time at once. The times-up banner stays
        /// for 1 s, then the results popup opens, or is queued if another popup is open.
        /// </summary>
        public void EndGame()
        {
	        SoundManager.Instance.StopTimer();
	        IsGameOver = true;
	        
	        TimesUp.SetActive(true);
	        SoundManager.Instance.PlaySingle(TimesUpSound, 1f, true);
	        Timer.UnityTimer.Instance.Init(1f, 1, () =>
	        {
		        TimesUp.SetActive(false);
		        OpenPopup(ResultsPopup);
	        }).StartTimer();
        }

        /// <summary>
        /// Does nothing once the game is over or already paused. With showPopup false the game
        /// pauses silently; ResumeGame clears the same flag.
        /// </summary>
        public void PauseGame(bool showPopup = true)
        {
	        if (IsGameOver == false)
	        {
		        IsGameOver = true;
		        if (showPopup)
		        {
			        AnalyticsTracker.Instance.TrackSceneButtonClick("Mini_game_pause_button");
			        OpenPopup(PausePopup);
		        }
	        }
        }

        public void ResumeGame()
        {
	        IsGameOver = false;
        }

        #region Animations

        /// <summary>
        /// Takes the first pooled text if any, or else makes a new one under UiCanvas; a text
        /// returns to the pool only when other code adds it back.
        /// </summary>
        public Text GetPlusTime()
        {
	        Text result;
	        if (PlusTimePool.Count > 0)
	        {
		        result = PlusTimePool[0];
		        PlusTimePool.Remove(result);
		        return result;
	        }

	        return Instantiate(PlusTimePrefab, UiCanvas.transform);
        }

        /// <summary>
        /// A popup already showing is left alone, and one still hiding is reopened once its hide
        /// ends, without forceOpen. If another popup is open and forceOpen is false, it is queued,
        /// once per name. Otherwise it joins PopupList, starts the backdrop fade and gets the
        /// backdrop placed behind it.
        /// </summary>
        public void OpenPopup(Popup popup, bool forceOpen = false)
        {
	        if (popup.isShowing)
	        {
		        return;
	        }
	        if (popup.isHiding)
	        {
		        popup.onHide += () =>
		        {
			        OpenPopup(popup);
		        };
		        return;
	        }

	        if (!forceOpen && PopupList.Count > 0)
	        {
		        if (CheckIfItInQueue(popup.name))
		        {
			        return;
		        }
		        PopupQueue.Add(popup);
		        return;
	        }

	        PopupList.Add(popup);
	        popup.Show();
	        LockerAnimation(true);
	        AdjustBgLocker(popup.gameObject);
        }

        #endregion

        private bool CheckIfItInQueue(string popupName)
        {
	        foreach (var popup in PopupQueue)
	        {
		        if (popup.name == popupName)
			        return true;
	        }

	        return false;
        }

        /// <summary>
        /// A popup still showing is closed once its show ends. When the hide ends, it leaves
        /// PopupList and the most recently queued popup opens. The closing popup is taken to be
        /// last in PopupList: with [A, B], closing B moves the backdrop behind A. Closing the only
        /// popup fades the backdrop out after lockerHideTime.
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
		        PopupList.Remove(popup);
		        if (PopupQueue.Count > 0)
		        {
			        OpenPopup(PopupQueue[PopupQueue.Count - 1]);
			        PopupQueue.RemoveAt(PopupQueue.Count - 1);
		        }
	        };
	        if (PopupList.Count > 1)
	        {
		        int index = PopupList.Count - 2;
		        AdjustBgLocker(PopupList[index].gameObject);
		        
	        }
	        else
	        {
		        Sequence delayLockerSequence = DOTween.Sequence();
		        delayLockerSequence.AppendInterval(popup.lockerHideTime);
		        delayLockerSequence.AppendCallback(() =>
		        {
			        LockerAnimation(false);
		        });
		        delayLockerSequence.Play();
	        }

	        popup.Hide();
        }

        /// <summary>
        /// Opening fades the backdrop from BgColorWhiteColor to BgColorBlackColor in 0.23 s.
        /// Closing fades it back in 0.18 s and hides the image only when that fade completes.
        /// </summary>
        public void LockerAnimation(bool open)
        {
	        
	        if (_isLocker)
	        {
		        return;
	        }

	        BackgroundLockerImage.gameObject.SetActive(open);

	        if (open)
	        {
		        BackgroundLockerImage.color = BgColorBlackColor;
	        }
	        else
	        {
		        BackgroundLockerImage.color = BgColorWhiteColor;
	        }
	        _isLocker = true;
	        
	        BackgroundLockerImage.gameObject.SetActive(true);
	        Sequence sequence = DOTween.Sequence();
	        if (open)
	        {
		        BackgroundLockerImage.color = BgColorWhiteColor;
		        sequence.Insert(0, BackgroundLockerImage.DOColor(BgColorBlackColor, 0.23f));
	        }
	        else
	        {
		        BackgroundLockerImage.color = BgColorBlackColor;
		        sequence.Insert(0, BackgroundLockerImage.DOColor(BgColorWhiteColor, 0.18f));
	        }
	        sequence.Play();
	        sequence.onComplete = () =>
	        {
		        if (!open)
		        {
			        BackgroundLockerImage.gameObject.SetActive(false);
		        }
		        _isLocker = false;
	        };
        }
        
        public void AdjustBgLocker(GameObject popup)
        {
	        // Puts the backdrop just behind the popup in sibling order, so it darkens everything
	        // beneath the popup. A backdrop below the popup takes the index before the popup's,
	        // one above it takes the popup's own index and so moves the popup up by one.
	        int newIndex = popup.transform.GetSiblingIndex();
	        // Example: the backdrop is at 2 and the popup at 5. Moving the backdrop shifts the
	        // popup to 4, so the backdrop is set to 4 and the popup ends at 5, right above it.
	        if (BackgroundLockerImage.transform.GetSiblingIndex() < newIndex)
		        newIndex--;
	        BackgroundLockerImage.transform.SetSiblingIndex(newIndex);

	      
        }

        #region Animations

        /// <summary>
        /// Ignored while an earlier hit is still running. CameraShake writes OriginalHummerPos,
        /// plus any shake offset, to the hammer every frame, so setting it here moves the hammer
        /// over the frame. After 0.1 s the hit particle plays at the frame. If the frame's gnome is
        /// still there, its IsHummering is cleared and the action runs. The next hit is then
        /// allowed.
        /// </summary>
        public void ShowHummerAnimation(MiniFrame frame, Action action = null)
        {
	        if (!_isHummerAnimating)
	        {
		        SoundManager.Instance.PlaySingle(HummerSound, 1f, true);
		        Timer.UnityTimer.Instance.Init(0.1f, 1, () =>
		        {
			        HitParticle.Play();
			        HitParticle.transform.position = _hitParticlePositions[frame.Index];
			        if (frame.Gnome != null)
			        {
				        frame.Gnome.IsHummering = false;
				        action?.Invoke();
			        }
			        
			        _isHummerAnimating = false;
		        }).StartTimer();
		        
		        _isHummerAnimating = true;
		        var position = _hummerPositions[frame.Index];
		        CameraShake.OriginalHummerPos = position;
		        Hummer.AnimationState.SetAnimation(0, "hit", false).Complete += (x) =>
		        {
			        CameraShake.OriginalHummerPos = new Vector2(23, 23);
		        };
	        }
        }

        /// <summary>
        /// Hammer positions indexed by MiniFrame.Index: nine entries, in rows 0-2, 3-5 and 6-8 as
        /// GetMaterialIndex groups them; an index outside 0 to 8 throws.
        /// </summary>
        private readonly Vector2[] _hummerPositions = new[]
        {
	        new Vector2(-3.43f, -0.77f),
	        new Vector2(0.03f, -0.77f),
	        new Vector2(3.42f, -0.77f),
	        new Vector2(-3.43f, 1.71f),
	        new Vector2(0.03f, 1.71f),
	        new Vector2(3.42f, 1.71f),
	        new Vector2(-3.43f, -3.56f),
	        new Vector2(0.03f, -3.56f),
	        new Vector2(3.42f, -3.56f)
        };
        
	    private readonly Vector2[] _hitParticlePositions = new[]
        {
	        new Vector2(-3.6f, 0.1f),
	        new Vector2(0, 0.1f),
	        new Vector2(3.6f, 0.1f),
	        new Vector2(-3.6f, 2.43f),
	        new Vector2(0f, 2.43f),
	        new Vector2(3.6f, 2.43f),
	        new Vector2(-3.6f, -2.69f),
	        new Vector2(0f, -2.69f),
	        new Vector2(3.6f, -2.69f)
        };

	    private readonly Vector2[] _kaskaParticlePositions = new[]
        {
	        new Vector2(-3.6f, 1.68f),
	        new Vector2(0, 1.68f),
	        new Vector2(3.6f, 1.68f),
	        new Vector2(-3.6f, 4.1f),
	        new Vector2(0f, 4.1f),
	        new Vector2(3.6f, 4.1f),
	        new Vector2(-3.6f, -1.02f),
	        new Vector2(0f, -1.02f),
	        new Vector2(3.6f, -1.02f)
        };
	    
	    public void PlayKaskaAnimation(MiniFrame frame)
	    {
		    KaskaParticle.transform.position = _kaskaParticlePositions[frame.Index];
		    KaskaParticle.Play();
	    }

        #endregion

        public void OnMouseDown()
	    {
		    PlaySimpleHummerAnimation();
	    }

	    /// <summary>
	    /// Swings at the pointer. The screen point is lowered 35 pixels, turned into a world point
	    /// by the camera, then into this object's local space to become the hammer's rest position.
	    /// ShowHummerAnimation does not shake the camera, but this path does, 0.1 s later.
	    /// </summary>
	    void PlaySimpleHummerAnimation()
	    {
		    SoundManager.Instance.PlaySingle(HummerSound, 1f, true);
		    Vector2 position = transform.InverseTransformPoint(MainCamera.ScreenToWorldPoint(new Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y - 35)));
		    CameraShake.OriginalHummerPos = position;
		    Hummer.AnimationState.SetAnimation(0, "hit", false).Complete += (x) =>
		    {
			    CameraShake.OriginalHummerPos = new Vector2(23, 23);	
		    };
		    Invoke(nameof(ShakeCamera), 0.1f);
	    }
	    
	    /// <summary>
	    /// Restarts the shake with a duration of 0.35, counted down by DecreaseFactor times elapsed
	    /// time.
	    /// </summary>
	    public void ShakeCamera()
	    {
		    CameraShake.ShakeDuration = 0.35f;
	    }
	    
	    /// <summary>
	    /// Losing focus stores the time in GameController.saveTime and pauses with the pause popup,
	    /// unless the game is already over or paused.
	    /// </summary>
	    void OnApplicationFocus(bool hasFocus)
	    {
		    if (!hasFocus)
		    {
			    GameController.saveTime = DateTime.Now;
			    PauseGame();
		    }
	    }

    } 
}

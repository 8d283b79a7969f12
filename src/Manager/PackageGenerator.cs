/*
 * Drives the barrel that produces packages on the board. A one-second timer, barrel taps and
 * held-barrel fast-forward chains all add progress. Once progress exceeds progressCount, a chest,
 * or a prepared gift, is placed in an empty frame. Generation runs only while frames have room and
 * the tutorial is not blocking. It is re-checked whenever board or tutorial events fire through
 * EventManager. Barrel level (initialLevel, 1-based) picks the progress bar, the empty-barrel
 * sprite and the chest level, and is persisted in user data. Packages are recycled through
 * packagePool rather than destroyed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Items;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Manager
{
public class PackageGenerator : MonoBehaviour
{
    public static int progressCount = 10;
    public static int initialLevel = 1;

    public AudioClip barrelSound;

    private Timer.UnityTimer.Timer gnomeTimer;
    private int progress = 0;
    public List<Image> gnomeProgresses;
    public Image gnomeProgress;
    public RectTransform barrel;
    public Image BarrelEmptyImage;
    /// <summary>
    /// Both gnomeProgresses and BarrelEmptySprites are indexed by initialLevel - 1, so each needs
    /// an entry for every barrel level in use.
    /// </summary>
    public Sprite[] BarrelEmptySprites;

    [Space, Header("Particles")] public ParticleSystem StartParticle;
    public ParticleSystem LoopParticle;
    
    [Space]
    public Text progressText;
    public GameObject fullText;
    public GameObject packagePrefab;
    public List<Package> packagePool;
    public List<Sprite> packageSprites;

    public bool IsGenerating { get; set; }
    public bool IsGiftReady { get; set; }
    public bool CanGenerateGift { get; set; }
    public int GiftLevel { get; set; }

    /// <summary>
    /// Counts the links of the current held-barrel fast-forward chain; the timer tick resets it.
    /// </summary>
    private int _fastForwardCount = 0;
    private bool _isBarrelDown = false;
    private DateTime _barrelDownTime;
    private DateTime barrelTapTime;
    private bool isHandAnimationHidden;

    /// <summary>
    /// Must run before events fire, since it creates the timer that CheckToGenerate starts and
    /// stops.
    /// </summary>
    public void Init()
    {
        foreach (var gnomeProgressBar in gnomeProgresses)
        {
            gnomeProgressBar.gameObject.SetActive(false);
        }
        
        gnomeProgress = gnomeProgresses[initialLevel - 1];
        gnomeProgress.gameObject.SetActive(true);
        
        BarrelEmptyImage.sprite = BarrelEmptySprites[initialLevel - 1];
        BarrelEmptyImage.SetNativeSize();
        
        progressText.text = String.Format("{0}", progressCount - progress);
        gnomeTimer = Timer.UnityTimer.Instance.Init(1, Int32.MaxValue, OnTimerComplete);
        
        IsGenerating = !GameController.instance.frameManager.IsFramesFull && !GameController.instance.tutorialManager.blockForTutorial;
        if (IsGenerating)
        {
            gnomeTimer.StartTimer();
        }
        else if (!GameController.instance.tutorialManager.blockForTutorial)
        {
            fullText.SetActive(true);
        }

        // During the tutorial the counter is filled to progressCount at once, unless the game is
        // frozen. The next increment then produces a chest.
        if (GameController.instance.tutorialManager.blockForTutorial)
        {
            IncreaseProgress(progressCount, true);
        }

        CanGenerateGift = true;
        
        // Every board change re-runs CheckToGenerate. For example, package_created from
        // CreatePackage stops the barrel once the last frame fills.
        EventManager.RegisterListener("tutorial_shown", CheckToGenerate);
        EventManager.RegisterListener("tutorial_over", CheckToGenerate);
        EventManager.RegisterListener("gnome_created", CheckToGenerate);
        EventManager.RegisterListener("package_created", CheckToGenerate);
        EventManager.RegisterListener("gnome_removed", CheckToGenerate);
        
        EventManager.RegisterListener("level_up_animation_finish", CheckToGenerate);
    }

    public void RegisterBarrelEvent()
    {
        EventManager.RegisterListener("buy_gnome", CheckToGenerate);
    }

    public void PrepareGift(int level)
    {
        IsGiftReady = true;
        GiftLevel = level;
    }

    /// <summary>
    /// Levels at or below the current one are ignored. Levels 2 to 5 set a persisted flag; any
    /// other higher level only changes initialLevel.
    /// </summary>
    public void UpgradeBarrel(int level)
    {
        if (initialLevel >= level)
            return;

        if (level == 2)
        {
            DataManager.instance.userData.HasBetterBarrel = true;
        }
        else if (level == 3)
        {
            DataManager.instance.userData.HasBetterBarrel_2 = true;
        }
        else if (level == 4)
        {
            DataManager.instance.userData.HasBetterBarrel_3 = true;
        }
        else if (level == 5)
        {
            DataManager.instance.userData.HasBetterBarrel_4 = true;
        }

        SetInitialLevel(level);
        
        foreach (var item in GameController.instance.frameManager.frames)
        {
            if (item.Package != null && item.Package.type == PackageType.CHEST)
            {
                item.Package.Init(item.Package.type, false, item.Package.level);
            }
            else if (item.Gnome != null)
            {
                // Gnomes below the new barrel level are raised to it. For example, a level-1 gnome
                // under an upgrade to 3 gets LevelUp(2).
                if (item.Gnome.level < initialLevel)
                    item.Gnome.LevelUp(initialLevel - item.Gnome.level);
            }
        }
    }
    
    /// <summary>
    /// The old bar is hidden before the reference is swapped, so only the bar for the new level
    /// stays visible.
    /// </summary>
    private void SetInitialLevel(int level)
    {
        GameController.instance.Market.Clear();
        initialLevel = level;
        DataManager.instance.userData.initialLevel = initialLevel;
        gnomeProgress.gameObject.SetActive(false);
        gnomeProgress = gnomeProgresses[initialLevel - 1];
        BarrelEmptyImage.sprite = BarrelEmptySprites[initialLevel - 1];
        BarrelEmptyImage.SetNativeSize();
        gnomeProgress.gameObject.SetActive(true);
    }

    /// <summary>
    /// Level 1 is the floor. Persisted upgrade flags and board pieces are left unchanged.
    /// </summary>
    public void DowngradeBarrel()
    {
        if(initialLevel <= 1)
            return;
        
        SetInitialLevel(initialLevel - 1);
    }

    public void CheckToGenerate()
    {
        IsGenerating = !GameController.instance.frameManager.IsFramesFull && !GameController.instance.tutorialManager.blockForTutorial;
        if (IsGenerating)
        {
            // The hand hint is shown only when generation resumes from the full state, which is
            // still flagged by fullText, after tutorial step 5 and with no popups open.
            if (GameController.instance.tutorialManager.index > 5 && fullText.activeSelf && GameController.instance.popupList.Count == 0)
            {
                GameController.instance.tutorialManager.ShowHandOnBarrel();
            }
            gnomeTimer.StartTimer();
            fullText.SetActive(false);
        }
        else
        {
            gnomeTimer.StopTimer();
            if (!GameController.instance.tutorialManager.blockForTutorial)
            {
                fullText.SetActive(true);

                // When the board fills outside the tutorial, progress is discarded and a barrel
                // hold in progress is counted as a free fast-forward use.
                ResetProgress();
                GameController.instance.tutorialManager.HideHandAnimation(true);
                barrelTapTime = DateTime.Now;
				CountFreeFastForwardUse();
			}
        }
    }

    /// <summary>
    /// The per-second tick. Resetting _fastForwardCount here lets a held barrel keep chaining past
    /// nine links.
    /// </summary>
    private void OnTimerComplete()
    {
        IncreaseProgress();
        _fastForwardCount = 0;
        // Hints at the barrel after more than 5 s without a tap, when it isn't held, no popup is
        // open and generation is active.
        if (DateTime.Now.Subtract(barrelTapTime).TotalSeconds > 5 && !_isBarrelDown && GameController.instance.popupList.Count == 0 && IsGenerating)
        {
            GameController.instance.tutorialManager.ShowHandOnBarrel();
        }
        
    }

    /// <summary>
    /// Frozen games ignore all progress. With progressCount 10, the chest appears on the 11th unit,
    /// when progress becomes 11.
    /// </summary>
    public void IncreaseProgress(int amount = 1, bool canFastForward = true)
    {
        if(GameController.instance.freezeGame)
            return;
        
        progress += amount;

        if (progressText != null)
        {
            progressText.text = String.Format("{0}", progressCount - progress);
            gnomeProgress.fillAmount = progress / (float)progressCount;

            if (progress > progressCount)
            {
                GenerateChest();
                ResetProgress();
            }
        }

        // While held, each increment schedules another one 0.1 s later, so increments keep
        // chaining until canFastForward is false or the barrel is released.
        if (_isBarrelDown)
        {
            SoundManager.Instance.PlaySingle(barrelSound, 0.4f, true);
            if (canFastForward)
            {
                Invoke("IncreaseForFastForward", 0.1f);
            }
        }
    }

    private void IncreaseForFastForward()
    {
        _fastForwardCount++;
        if (IsGenerating)
        {
            // Links 1 to 8 continue the chain, and link 9 passes false, which ends it. The next
            // timer tick, still held, starts a new chain.
            bool canFastForward = _fastForwardCount < 9;
            IncreaseProgress(1, canFastForward);
        }
    }

    private void ResetProgress()
    {
        progress = 0;
        progressText.text = String.Format("{0}", progressCount - progress);
        gnomeProgress.fillAmount = progress * progressCount;
    }

    public void CreatePackage(PackageType type, int level, int frameIndex, bool isFromShop = false, bool isRewardGift = false)
    {
        // A frameIndex of -1 means the first empty frame.
        Frame frame;
        if (frameIndex == -1)
        {
            frame = GameController.instance.frameManager.GetEmptyFrame();
        }
        else
        {
            frame = GameController.instance.frameManager.frames[frameIndex];
        }

        Package package;
        // Reuses the most recently pooled package before instantiating a new one under the frame
        // manager.
        if (packagePool.Count > 0)
        {
            package = packagePool[packagePool.Count - 1];
            package.gameObject.SetActive(true);
            packagePool.Remove(package);
        }
        else
        {
            GameObject packageObject = Instantiate(packagePrefab, GameController.instance.frameManager.transform, false);
            package = packageObject.GetComponent<Package>();
            package.PlayIdleAnimation();
        }

        package.Init(type, isFromShop, level);
        // Reward settings are applied after Init and before the package is placed in its frame.
        if(isRewardGift) package.RewardSettingsSet();
        package.SetFrame(frame, true, isRewardGift);
        EventManager.FireEvent("package_created");
        GameController.instance.tutorialManager.HintsTutorial.CheckNextStep();
    }

    /// <summary>
    /// Does nothing when the board is full. A prepared gift is spent as a gift or a joystick with
    /// equal odds at GiftLevel. Clearing CanGenerateGift forces a chest before another prepared
    /// gift can appear, and that chest sets it again.
    /// </summary>
    public void GenerateChest()
    {
        if (!GameController.instance.frameManager.IsFramesFull)
        {
            var frame = GameController.instance.frameManager.GetEmptyFrame();
            
            if (IsGiftReady && CanGenerateGift)
            {
                CanGenerateGift = false;
                IsGiftReady = false;
                
                if (UnityEngine.Random.value > 0.5f)
                {
                    GenerateGift(false, GiftLevel);
                }
                else
                {
                    CreatePackage(PackageType.JOYSTICK, GiftLevel, GameController.instance.frameManager.frames.IndexOf(frame));
                }
            }
            else
            {
                CanGenerateGift = true;
                
                CreatePackage(PackageType.CHEST, initialLevel, GameController.instance.frameManager.frames.IndexOf(frame));
            }
        }
    }

    /// <summary>
    /// Pooled packages stay inactive until CreatePackage takes them back. Firing gnome_removed
    /// restarts generation if the board was full.
    /// </summary>
    public void DestroyPackage(Package package)
    {
        package.gameObject.SetActive(false);
        packagePool.Add(package);
        EventManager.FireEvent("gnome_removed");
        GameController.instance.tutorialManager.HintsTutorial.CheckNextStep();
    }

    /// <summary>
    /// A giftLevel of -1 means the current barrel level. showGift also marks the package as from
    /// the shop and shows the success popup. Returns false without creating anything when the board
    /// is full.
    /// </summary>
    public bool GenerateGift(bool showGift = false, int giftLevel = -1)
    {
        if (!GameController.instance.frameManager.IsFramesFull)
        {
            var frame = GameController.instance.frameManager.GetEmptyFrame();
            int level = giftLevel == -1 ? initialLevel : giftLevel;
            CreatePackage(PackageType.GIFT, level, GameController.instance.frameManager.frames.IndexOf(frame), showGift);
            
            if (showGift)
            {
	            GameController.instance.ShowGiftSuccessPopup();                
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Null event data is ignored. DOScale shrinks the tapped object to 90%.
    /// </summary>
    public void BarrelDown(BaseEventData ed)
    {
        if (ed != null)
        {
            GameController.instance.tutorialManager.HideHandAnimation(true);
            var clickedObj = ((PointerEventData)ed).pointerCurrentRaycast.gameObject.transform;
            clickedObj.DOScale(Vector3.one * 0.9f, 0.05f);
            
			// && binds tighter than ||, so holding is enabled by auto fast-forward, or by the
			// unlocked free fast-forward with fewer than 5 uses. The loop particle appears only if
			// the barrel is still held after 2.5 s.
			if (DataManager.instance.userData.HasAutoFastForward || DataManager.instance.userData.isFreeFastForwardUnlocked && DataManager.instance.userData.freeFastForwardCount < 5)
			{
				_isBarrelDown = true;
				StartParticle.gameObject.SetActive(true);
				LoopParticle.gameObject.SetActive(false);

				Sequence sequence = DOTween.Sequence();
				sequence.InsertCallback(2.5f, delegate
				{
					if (_isBarrelDown)
					{
						LoopParticle.gameObject.SetActive(true);
					}
				});
				sequence.Play();
			}


            // The press time is compared in CountFreeFastForwardUse to decide whether the hold
            // counts.
            _barrelDownTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Taps on a full barrel give no progress but still reset the scale and particles.
    /// </summary>
    public void BarrelUp(BaseEventData ed)
    {
        barrel.DOScale(Vector3.one, 0.05f);
        SettingsPopup.TapTicios();
        barrelTapTime = DateTime.Now;

        if (!fullText.activeSelf)
        {
			// This must run before _isBarrelDown is cleared, since the count only applies while
			// the barrel is held.
			CountFreeFastForwardUse();
			_isBarrelDown = false;
			SoundManager.Instance.PlaySingle(barrelSound, 0.4f, true);
            // A tap adds one unit without starting a fast-forward chain.
            IncreaseProgress(1, false);
            DataManager.instance.UpdateAchievementProgress(AchievementData.GOTTA_TAP_FAST, 1);
            GameController.instance.FxController.PlayBarrelTapAnimation();
        }

        _isBarrelDown = false;
        StartParticle.gameObject.SetActive(false);
        LoopParticle.gameObject.SetActive(false);
    }

	/// <summary>
	/// A hold lasting more than 1 s counts as one free use; reaching exactly 5 shows the auto
	/// fast-forward offer.
	/// </summary>
	private void CountFreeFastForwardUse()
	{
		if (_isBarrelDown && DataManager.instance.userData.isFreeFastForwardUnlocked)
		{
			if (DateTime.Now.Subtract(_barrelDownTime).TotalSeconds > 1)
			{
				DataManager.instance.userData.freeFastForwardCount++;

				if (DataManager.instance.userData.freeFastForwardCount == 5)
				{
					GameController.instance.ShowAutoFastForwardOffer();
				}
			}
		}
	}

	/// <summary>
	/// Also generates a chest whenever progress exceeds progressCount, including when
	/// IncreaseProgress skipped this because progressText was missing.
	/// </summary>
	private void Update()
    {
        if (progress > progressCount)
        {
            GenerateChest();
            progress = 0;
            progressText.text = String.Format("{0}", progressCount-progress);
            gnomeProgress.fillAmount = (progress * progressCount);
        }

        if (DataManager.instance != null && DataManager.instance.userData != null)
        {
            // With auto fast-forward, a haptic tap fires every frame the barrel is held on a
            // non-full board.
            if (DataManager.instance.userData.HasAutoFastForward && _isBarrelDown && !fullText.activeSelf)
            {
                SettingsPopup.TapTicios();
            }
        }

        if (fullText.activeSelf)
        {
            StartParticle.gameObject.SetActive(false);
            LoopParticle.gameObject.SetActive(false);
        }
    }
}
}

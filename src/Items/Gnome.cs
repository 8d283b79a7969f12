/*
 * A board piece that earns coins on a repeating swing animation, can be dragged between frames,
 * and merges with a same-level piece into one of the next level. Init loads its gain and upgrade
 * values from per-level tables in user data, joins the board list and starts the animation timer
 * after a random delay. Each timer tick plays the hit animation, whose "AxeHit" event credits
 * coins and shows a floating label. The touch handlers drag the gnome, and TouchEnded resolves the
 * drop through CheckToMerge into a move, swap, package exchange or merge, or searches the board
 * for a partner when tap-to-merge is available. Every placement goes through SetFrame, which saves
 * the frame assignment. LevelUp splits first-time unlocks, which run analytics, shop and gift
 * setup, from repeat levels, which only check for a gift.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DevToDev;
using Facebook.Unity;
using Manager;
using Spine;
using Spine.Components;
using Timer;
using UnityEngine;
using UnityEngine.UI;

namespace Items
{
    /// <summary>
    /// Init fetches the required BoxCollider2D into _collider.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class Gnome : MonoBehaviour
    {
        /// <summary>
        /// Base size of the coin label; GainCoin multiplies both values by the camera-dependent
        /// labelScale.
        /// </summary>
        const float coinTextWidth = 242.6f;
        const float coinTextHeight = 77f;

        /// <summary>
        /// Per-level tables are keyed by this value as a decimal string, so level 3 reads entry
        /// "3".
        /// </summary>
        public int level;
        /// <summary>
        /// Values above 1 select an upgraded skin in SetSkinByUpgradeLevel.
        /// </summary>
        public int UpgradeLevel;

        /// <summary>
        /// Coins per hit before the two coinXer multipliers are applied in GainCoin.
        /// </summary>
        public decimal gainAmount;

        [Space] public Color BlusePlusColor;
        public Color PurplePlusColor;
        public Color YellowPlusColor;

        /// <summary>
        /// _spineAnimationState is the swing played on each timer tick; _jumpAnimationState opens
        /// the PlayJumpAnimation sequence.
        /// </summary>
        [Header("Animation")] [SerializeField] public SkeletonAnimation _spineAnimation;
        [SerializeField, SpineAnimation] string _spineAnimationState;
        [SerializeField, SpineAnimation] string _jumpAnimationState;
        /// <summary>
        /// Taken from the animation object in Awake; its sortingOrder decides which gnome draws in
        /// front.
        /// </summary>
        private MeshRenderer _meshRenderer;
        private BoxCollider2D _collider;
        /// <summary>
        /// frame is the cell the gnome occupies; enteredFrame is the target of a drag or tap-merge,
        /// cleared by SelectGnome and SetFrame.
        /// </summary>
        [Header("Frame")] public Frame frame;
        public Frame enteredFrame;
        public Text coinText;
        public Image coinImage;

        public AudioClip coinSound;
        public AudioClip hammeringSound;
        /// <summary>
        /// Created once and reused when Init runs again; PlayJumpAnimation stops it and restarts it
        /// after landing.
        /// </summary>
        Timer.UnityTimer.Timer animTimer;

        private bool IdlePlay = true;

        /// <summary>
        /// Set only when TouchDown accepts a touch; TouchMoved and TouchEnded ignore input until
        /// then.
        /// </summary>
        bool _isMouseDownCalled;

        /// <summary>
        /// Shared by all gnomes: reset to 0 on each new unlock and set to the gnome's level
        /// whenever a gift is generated, which CheckToGiveGift uses to hold back further gifts.
        /// </summary>
        private static int GiftLevel = 0;

        /// <summary>
        /// Offset from the touch point to the gnome, so a drag keeps the grab point under the
        /// finger instead of snapping the gnome's origin to it.
        /// </summary>
        private Vector3 _deltaPosition;

        private void Awake()
        {
            _meshRenderer = _spineAnimation.gameObject.GetComponent<MeshRenderer>();
        }

        public void Init(int level)
        {
            // Both tables are read with the level's string key, and the values are replaced again
            // on LevelUp and Upgrade.
            gainAmount = DataManager.instance.userData.gnomeGainAmountByLevel[level.ToString()];
            this.level = level;
            UpgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[level.ToString()];
            // A label with no parent is cloned under the UI canvas and placed first among its
            // siblings so other UI draws over it; the icon must be its first child.
            if (coinText.transform.parent == null)
            {
                coinText = Instantiate(coinText, GameController.instance.uiCanvas.transform);
                coinText.rectTransform.SetAsFirstSibling();
                coinImage = coinText.transform.GetChild(0).GetComponent<Image>();
            }
            
            _collider = GetComponent<BoxCollider2D>();
            // Stays hidden until SetAnitmationInfo activates it with skeleton data.
            _spineAnimation.gameObject.SetActive(false);

            SetCoinsPositoion(coinText.rectTransform);
            coinText.gameObject.SetActive(false);
            // Raises the unlock level directly, so placing a gnome this way skips the unlock
            // effects that LevelUp runs.
            if (level > DataManager.instance.userData.unlockLevel)
            {
                DataManager.instance.userData.unlockLevel = level;
            }

            // A timer kept from an earlier Init is stopped so it cannot tick during the random
            // start delay.
            if (animTimer == null)
            {
                animTimer = UnityTimer.Instance.Init(3, int.MaxValue, PlayHitAnimation);
            }
            else
            {
                animTimer.StopTimer();
            }

            // The random 0–1 second delay staggers gnomes so they do not swing in step.
            Invoke(nameof(StartAnimation), UnityEngine.Random.Range(0f, 1f));

            // RemoveGnome takes it off this list; merge and gift logic iterate over it.
            GameController.instance.GnomesOnBoard.Add(this);
        }

        /// <summary>
        /// Creates the timer if none exists, so it also works when invoked before Init has made
        /// one.
        /// </summary>
        public void StartAnimation()
        {
            if (animTimer == null)
            {
                animTimer = UnityTimer.Instance.Init(3, int.MaxValue, PlayHitAnimation);
            }

            animTimer.StartTimer();
        }

        /// <summary>
        /// Only the "AxeHit" event counts: it plays the frame's particles, credits coins and queues
        /// the idle animation.
        /// </summary>
        void PlayHitAnimation(Spine.TrackEntry trackentry, Spine.Event e)
        {
            if ("AxeHit" == e.Data.Name)
            {
                frame.MiningParticles.Play();
                GainCoin();
                PlayIdleAnimation();
            }
        }

        void PlayIdleAnimation()
        {
            // Queued after the current entry on track 0 with a 1 second delay rather than
            // replacing it.
            _spineAnimation.AnimationState.AddAnimation(0, "idle", false, 1f);
        }

        /// <summary>
        /// The handler is subscribed only while the Event has no subscribers, so repeated ticks do
        /// not stack duplicate coin gains; the swing plays at 0.75 speed.
        /// </summary>
        void PlayHitAnimation()
        {
            Spine.TrackEntry trackEntry = _spineAnimation.AnimationState.SetAnimation(0, _spineAnimationState, false);
            if (_spineAnimation.AnimationState.Event == null)
            {
                _spineAnimation.AnimationState.Event += PlayHitAnimation;
            }

            trackEntry.timeScale = 0.75f;
        }

        /// <summary>
        /// Stops the swing timer, plays jump, queues fall immediately and land after 0.85 seconds;
        /// when land completes, idle is queued and the timer restarts.
        /// </summary>
        public void PlayJumpAnimation()
        {
            animTimer.StopTimer();

            _spineAnimation.AnimationState
                .SetAnimation(0, _jumpAnimationState, false);
            _spineAnimation.AnimationState.AddAnimation(0, "fall", false, 0.0f);
            _spineAnimation.AnimationState.AddAnimation(0, "land", false, 0.85f).Complete += x =>
            {
                PlayIdleAnimation();
                animTimer.StartTimer();
            };
        }

        /// <summary>
        /// Converts the gnome's world position to an anchored position on a centre-anchored canvas.
        /// With a 1080×1920 canvas, viewport (0.5, 0.5) gives (540, 960) − (540, 960) = (0, 0), and
        /// (0.75, 0.25) gives (270, −480). Without a frame the transform is left where it is.
        /// </summary>
        public void SetCoinsPositoion(RectTransform rt)
        {
            if (frame == null) return;
            Vector3 viewportPosition = GameController.instance.mainCamera.WorldToViewportPoint(transform.position);

            Vector2 sizeDelta = ((RectTransform) GameController.instance.uiCanvas.transform).sizeDelta;
            Vector2 screenPos = new Vector2(sizeDelta.x / 2, sizeDelta.y / 2);
            rt.anchoredPosition = new Vector2(viewportPosition.x * sizeDelta.x, viewportPosition.y * sizeDelta.y) -
                                  screenPos;
        }

        /// <summary>
        /// Credited amount is gainAmount × game coinXer × user coinXer, so 10 × 2 × 1.5 = 30 coins;
        /// the label shows the same product.
        /// </summary>
        void GainCoin()
        {
            SoundManager.Instance.PlaySingle(coinSound, 0.25f);
            
            coinText.text =
                GameController.GetCoinsText(gainAmount * GameController.instance.coinXer *
                                            DataManager.instance.userData.coinXer);
            coinText.gameObject.SetActive(true);
            SetCoinsPositoion(coinText.rectTransform);

            float cameraSize = GameController.instance.mainCamera.orthographicSize;
            float startSize = GameController.instance.cameraStartSize;
            // Label scale is startSize / (cameraSize − 2), floored at 0.8: start 5 and camera 6
            // give 1.25, while camera 9 gives 0.71, raised to 0.8.
            float labelScale = startSize / (cameraSize - 2);
            if (labelScale < 0.8f)
            {
                labelScale = 0.8f;
            }
            
            SetCoinColor();
            // Keeps the coin icon 158 units left of the text at any scale.
            coinImage.rectTransform.anchoredPosition = Vector2.right * -158 * labelScale;
            coinText.rectTransform.sizeDelta = new Vector2(coinTextWidth * labelScale, coinTextHeight * labelScale);
            coinText.transform.localScale = Vector3.one * labelScale;
            // Alpha is reset to 1 instantly, because the previous hit's fade left it at 0; the
            // fade-out starts after 0.65 s and ends at 0.95 s, before the 1.3 s rise finishes.
            coinText.DOFade(1f, 0f);
            coinText.DOFade(0f, 0.3f).SetDelay(0.65f);
            coinImage.DOFade(1f, 0f);
            coinImage.DOFade(0f, 0.3f).SetDelay(0.65f);
            // Moves 180 × labelScale above the current position, then hides the label for the next
            // hit.
            coinText.rectTransform.DOAnchorPosY(180 * labelScale, 1.3f).SetRelative().SetEase(Ease.OutQuart)
                .OnComplete(() => { coinText.gameObject.SetActive(false); });
            DataManager.instance.userData.coinsCount += gainAmount * GameController.instance.coinXer *
                                                        DataManager.instance.userData.coinXer;
            GameController.instance.UpdateCoinsText();
            GameController.instance.CheckToShowShop();
        }

        private void DrawPlusNumber(string text = "")
        {
            // Takes a label from a pool; the completion callback restores its alpha and returns it
            // to plusNumbersPool.
            var plusNumber = GameController.instance.GetPlusNumber();
            plusNumber.gameObject.SetActive(true);
            SetCoinsPositoion(plusNumber.rectTransform);
            // Empty text shows level − 1, so after two level-3 gnomes merge into level 4 the label
            // reads "+3".
            plusNumber.text = text == string.Empty ? string.Format("+{0}", level - 1) : text;
            plusNumber.DOFade(0f, 1f).SetDelay(0.5f);
            plusNumber.rectTransform.DOAnchorPosY(120, 1.5f).SetRelative().SetEase(Ease.OutExpo).OnComplete(() =>
            {
                plusNumber.DOFade(1f, 0f);
                plusNumber.gameObject.SetActive(false);
                GameController.instance.plusNumbersPool.Add(plusNumber);
            });
        }


        /// <summary>
        /// Moves the gnome up by delta levels and reloads its upgrade level and gain for the new
        /// level from the tables.
        /// </summary>
        public void LevelUp(int delta = 1)
        {
            level += delta;
            UpgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[level.ToString()];
            gainAmount = DataManager.instance.userData.gnomeGainAmountByLevel[level.ToString()];
            _spineAnimation.gameObject.SetActive(false);
            SetCoinColor();
            GameController.instance.factory.SetAnimationLevelForGnome(this, level);

            // This runs while unlockLevel still holds the old value; it is updated further down,
            // after the unlock effects, so only the first gnome to reach a level takes this path.
            if (level > DataManager.instance.userData.unlockLevel)
            {
                DevToDev.Analytics.LevelUp(level);
                GiftLevel = 0;
                CustomEventParams parameters = new CustomEventParams();
                parameters.AddParam("Level", level);
                Analytics.CustomEvent("$Gnome_unlocked", parameters);
                
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                
                AppsFlyer.trackRichEvent($"Gnome_unlocked_level_{level}", eventValues);

                GameController.instance.Market.Clear();
                if (level == 4)
                {
                    GameController.instance.exclamationOnBook.SetActive(true);
                }
                DataManager.instance.userData.unlockLevel = level;
                GameController.instance.ShowUnlockGnome(level);
                GameController.instance.ShowShopNotification();
                DataManager.instance.UpdateAchievementProgress((int)AchievementController.AchievmentID.GNOME_UNLOCK, 1);
                // From level 5 each unlock updates the gift amount; the generator's Init runs only
                // on the unlock of exactly level 5.
                if (level >= 5)
                {
                    GameController.instance.giftGenerator.UpdateGiftAmount(level);
                    if (level == 5)
                    {
                        GameController.instance.giftGenerator.Init();
                    }
                }
            }
            else
            {
                // Reaching an already unlocked level only checks for a gift.
                CheckToGiveGift();
            }

            GameController.instance.tutorialManager.HintsTutorial.LevelUpGnome = this;
            GameController.instance.tutorialManager.HintsTutorial.CheckNextStep();
        }

        /// <summary>
        /// Runs the camera check, then, once unlockLevel is at least 5, decides whether to generate
        /// a gift and records this gnome's level in GiftLevel.
        /// </summary>
        public void CheckToGiveGift()
        {
            
            CheckToCreateCamera();
            if (DataManager.instance.userData.unlockLevel >= 5)
            {
                bool canGiveGift = true;
                foreach (Gnome gnome in GameController.instance.GnomesOnBoard)
                {
                    // A gift is held back only when GiftLevel is already at least this gnome's
                    // level and some other gnome is more than one level below unlockLevel. With
                    // unlockLevel 7 and GiftLevel 6, a level-6 merge is blocked by any other gnome
                    // at level 5 or lower; with GiftLevel 5 it is never blocked.
                    if (gnome.level < DataManager.instance.userData.unlockLevel - 1 && GiftLevel >= level && !gnome.Equals(this))
                    {
                        canGiveGift = false;
                        break;
                    }
                }
                
                if (canGiveGift) 
                {
                    GiftLevel = level;
                    GameController.instance.giftGenerator.GenerateGift(true);
                }
                
            }
        }

        /// <summary>
        /// Outside the first session, creates a camera package in an empty frame once gnomes exceed
        /// 80% of the frames, no camera exists and frames remain free.
        /// </summary>
        public void CheckToCreateCamera()
        {
            if (!DataManager.IsFirstSession)
            {
                int framesCount = GameController.instance.frameManager.frames.Count;
                int gnomesCount = GameController.instance.GnomesOnBoard.Count;
                // Integer division floors the threshold: 10 frames give 8, so 9 gnomes are needed;
                // 12 frames give 9.
                if ((framesCount * 80 / 100) < gnomesCount && !GnomeFactory.IsCameraCreated && !GameController.instance.frameManager.IsFramesFull)
                {
                    Frame frame = GameController.instance.frameManager.GetEmptyFrame();
                    // The current GiftLevel is passed along with the empty frame's index in the
                    // frame list.
                    GameController.instance.packageGenerator.CreatePackage(PackageType.CAMERA, GiftLevel, GameController.instance.frameManager.frames.IndexOf(frame));
                }
            }
        }

        public void SetSortingOrderByY()
        {
            // Lower gnomes draw in front: y = 1.5 gives order −150, y = −2 gives 200.
            _meshRenderer.sortingOrder = -(int)(transform.position.y * 100);
        }

        /// <summary>
        /// Claims the frame, returns an opened package still holding it to the pool and saves the
        /// placement. A null frame only saves and clears enteredFrame.
        /// </summary>
        public void SetFrame(Frame frame)
        {
            this.frame = frame;
            if (frame != null)
            {
                if (frame.Package != null)
                {
                    GameController.instance.packageGenerator.DestroyPackage(frame.Package);
                    frame.Unlock();
                }
                frame.Gnome = this;

                // Sits 0.1 left of the frame centre and 0.29 above its bottom edge, at z = −3;
                // TouchMoved uses z = −10 during a drag.
                transform.position = new Vector3(frame.transform.position.x - 0.1f,
                    frame.transform.position.y - frame.size.y / 2 + 0.29f, -3);
                SetSortingOrderByY();
            }

            enteredFrame = null;
            GameController.instance.SaveGnomeInFrame(this, frame);
            GameController.instance.tutorialManager.HintsTutorial.CheckNextStep();
        }

        /// <summary>
        /// Swaps in new skeleton data and skin at 0.4 scale, rebuilds the skeleton, then plays the
        /// jump-fall-land clip once before queuing idle.
        /// </summary>
        public void SetAnitmationInfo(GnomeAnimationInfo animInfo)
        {
            _spineAnimation.gameObject.SetActive(true);
            _spineAnimation.skeletonDataAsset = animInfo.Data;
            _spineAnimation.initialSkinName = animInfo.AnimationName;
            _spineAnimation.transform.localScale = Vector3.one * 0.4f;
            _spineAnimation.ClearState();

            try
            {
                _spineAnimation.Initialize(true);
                SetSkinByUpgradeLevel();
            }
            catch (ArgumentException exception)
            {
                // Hide it is Damaged
                Debug.LogError(exception.Message + exception.StackTrace);
                _spineAnimation.gameObject.SetActive(false);
            }

            // The renderer's material gets render queue 2002.
            _meshRenderer.material.renderQueue = 2002;

            Spine.TrackEntry trackEntry =
                _spineAnimation.AnimationState.SetAnimation(0, "_jump_fall_land_concept", false);
            trackEntry.Complete += entry => { PlayIdleAnimation(); };
        }

        /// <summary>
        /// With base skin "X" and UpgradeLevel 3 the name is "XH2"; a name the skeleton lacks
        /// leaves the current skin, and the setup pose is applied either way.
        /// </summary>
        private void SetSkinByUpgradeLevel()
        {
            if (UpgradeLevel > 1)
            {
                string skinName = _spineAnimation.initialSkinName + "H" + (UpgradeLevel - 1);
                if(_spineAnimation.skeleton.data.FindSkin(skinName) != null)
                    _spineAnimation.skeleton.SetSkin(skinName);
            }     
            _spineAnimation.skeleton.SetToSetupPose();

        }

        /// <summary>
        /// Leaves the board list first, then hands the object to the factory.
        /// </summary>
        public void RemoveGnome()
        {
            GameController.instance.GnomesOnBoard.Remove(this);
            GameController.instance.factory.DestroyGnome(this);
        }

        public void Reset()
        {
            // Restores unit scale.
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Merges this dragged gnome into the same-level gnome in enteredFrame. XP and achievements
        /// use the pre-merge level, and the target's position is captured before it is removed so
        /// the effects play where it stood.
        /// </summary>
        public void MergeFromDrag()
        {
            SoundManager.Instance.PlayMergeSound();
            GameController.instance.UpdateXP(level);
            DataManager.instance.UpdateAchievementProgress((int)AchievementController.AchievmentID.MERGE_COUNT_50, level);
            DataManager.instance.UpdateAchievementProgress((int) AchievementController.AchievmentID.MERGE_COUNT_500, 1);

            frame.Gnome = null;
            // По хорошому бы сделать reformat данных в дата мэнеджере,
            // но так как мы пытаемся здесь расширить сушествуюю логику, не меняя ничего глобального 
            // буемм просто производить удаление тут, до вызова LevelUp функции
            // я хз почему  quick ref не работают со словарем 
            DataManager.instance.userData.gnomesInFrames.Remove(GameController.instance.frameManager.frames.IndexOf(frame).ToString());
            Vector3 pos = enteredFrame.Gnome.transform.position;
            enteredFrame.Gnome.RemoveGnome();
            // After LevelUp, SetFrame moves this gnome into the target frame and saves it under
            // the new index.
            LevelUp();

            GameController.instance.FxController.ShowMargeAnimation(enteredFrame);
            GameController.instance.FxController.PlayStarFlyAnimtaion(pos);
            
            GameController.instance.FxController.FxPlayAnimtaion("MergeCircleFX", pos);

            SetFrame(enteredFrame);
            DrawPlusNumber(string.Empty);
            
            // "space_freed" fires only when frames are left free after the merge.
            EventManager.FireEvent("gnome_merged", false);
            if(!GameController.instance.frameManager.IsFramesFull)
                EventManager.FireEvent("space_freed");
        }
        
        /// <summary>
        /// Merges with the gnome in enteredFrame without moving: that gnome is removed and its
        /// frame emptied, while this gnome's own saved frame entry is removed and it does not call
        /// SetFrame.
        /// </summary>
        public void MergeFromDoubleTap()
        {
            Debug.Log("MergeFromDoubleTap");
            SoundManager.Instance.PlayMergeSound();
            GameController.instance.UpdateXP(level);
            DataManager.instance.UpdateAchievementProgress((int)AchievementController.AchievmentID.MERGE_COUNT_50, level);
            DataManager.instance.UpdateAchievementProgress((int) AchievementController.AchievmentID.MERGE_COUNT_500, 1);

            // По хорошому бы сделать reformat данных в дата мэнеджере,
            // но так как мы пытаемся здесь расширить сушествуюю логику, не меняя ничего глобального 
            // буемм просто производить удаление тут, до вызова LevelUp функции
            // я хз почему  quick ref не работают со словарем 
            DataManager.instance.userData.gnomesInFrames.Remove(GameController.instance.frameManager.frames.IndexOf(frame).ToString());
            Vector3 pos = enteredFrame.Gnome.transform.position;
            enteredFrame.Gnome.RemoveGnome();
            enteredFrame.Gnome = null;
            LevelUp();

            GameController.instance.FxController.ShowMargeAnimation(enteredFrame);
            GameController.instance.FxController.PlayStarFlyAnimtaion(pos);
            
            GameController.instance.FxController.FxPlayAnimtaion("MergeCircleFX", pos);

            DrawPlusNumber(string.Empty);
            EventManager.FireEvent("gnome_merged", false);
            if(!GameController.instance.frameManager.IsFramesFull)
                EventManager.FireEvent("space_freed");
        }

        void ShowHints()
        {
            GameController.instance.frameManager.ShowHints(this);
        }

        void RemoveHints()
        {
            GameController.instance.frameManager.RemoveHints();
        }

        /// <summary>
        /// Touch is ignored while the game is frozen, the touch blocker is active, or the tutorial
        /// banner is up and the tutorial blocks it.
        /// </summary>
        void TouchDown(Vector2 position)
        {
            
            if(GameController.instance.freezeGame)
                return;
            if (GameController.instance.touchBlocker.gameObject.activeSelf)
                return;
            if (GameController.instance.tutorialManager.tutorialBanner.gameObject.activeInHierarchy)
            {
                if (GameController.instance.BlockTouchForTutorial())
                {
                    return;
                }
            }

            _isMouseDownCalled = true;
            _selectTime = DateTime.Now;
            // Stores the grab offset in world units as touch point minus gnome position.
            _deltaPosition = GameController.instance.mainCamera.ScreenToWorldPoint(position);
            _deltaPosition -= transform.position;
        }

        void TouchMoved(Vector2 position)
        {
            if(GameController.instance.freezeGame)
                return;
            if(_isMouseDownCalled == false)
                return;

            // The first move after a touch down selects the gnome, so a tap without movement never
            // selects it.
            if (_isSelected == false)
                SelectGnome();

            var worldPoint = GameController.instance.mainCamera.ScreenToWorldPoint(position);
            // z = −10 lifts the dragged gnome in front of placed ones.
            transform.position = new Vector3(worldPoint.x - _deltaPosition.x, worldPoint.y - _deltaPosition.y, -10);
        }

        private bool _isSelected;
        private DateTime _selectTime;
        /// <summary>
        /// Merge hints and the selected gnome are set only after tutorial step 3; order 2323 draws
        /// it above the board and a stale drop target is cleared.
        /// </summary>
        void SelectGnome()
        {
            _isSelected = true;
            if (GameController.instance.tutorialManager.index > 3)
            {
                GameController.instance.MergeController.SelectedGnome = this;
                ShowHints();
            }
            _isMouseDownCalled = true;
            _meshRenderer.sortingOrder = 2323;
            enteredFrame = null;
        }
        
        /// <summary>
        /// Clears selection, the press flag and grab offset, and hides hints, so the next gesture
        /// starts from a fresh TouchDown.
        /// </summary>
        void DeselectGnome()
        {
            GameController.instance.MergeController.SelectedGnome = null;
            _isMouseDownCalled = false;
            _isSelected = false;
            _deltaPosition = Vector3.zero;
            RemoveHints();
        }

        /// <summary>
        /// Dropping over another frame resolves the drop; otherwise the touch counts as a tap.
        /// </summary>
        void TouchEnded()
        {
            if(GameController.instance.freezeGame)
                return;
            
            if(_isMouseDownCalled == false)
                return;

            
            DeselectGnome();
            if (enteredFrame != null && enteredFrame.Equals(frame) == false)
            {
                CheckToMerge();
            }
            else
            {
                //Second tapp to merge   
                if (DataManager.instance.userData.HasTapToMerge || 
                    (DataManager.instance.userData.isFreeTapToMergeUnlocked && DataManager.instance.userData.freeTapToMergeCount < 20))
                {
                    DataManager.instance.userData.freeTapToMergeCount++;
                    if (DataManager.instance.userData.freeTapToMergeCount == 20)
                    {
                        GameController.instance.ShowTapToMergeOffer();
                    }
                    List<Gnome> gnomes = GameController.instance.GnomesOnBoard;
                    bool isMerged = false;
                    // Takes the first other gnome of equal level in board order; CheckToMerge
                    // handles the maximum-level case.
                    foreach (Gnome gnome in gnomes)
                    {
                        if (gnome.level == level && !gnome.Equals(this))
                        {
                            enteredFrame = gnome.frame;
                            CheckToMerge();
                            isMerged = true;
                            break;
                        }
                    }
                    
                    if (!isMerged)
                    {
                        // With no partner found the gnome snaps back to its own frame.
                        SetFrame(frame);
                    }
                }
                else
                {
                    SetFrame(frame);
                }
            }
        }

        /// <summary>
        /// Resolves a drop on enteredFrame: an empty frame takes the gnome, an equal-level gnome
        /// below MAX_LEVEL merges, any other gnome swaps places, and a package trades places. While
        /// the tutorial banner is shown, moves onto empty or package frames snap back instead. A
        /// target matching none of these cases leaves everything unchanged.
        /// </summary>
        private void CheckToMerge()
        {
            if (enteredFrame.IsEmpty)
            {
                if (!GameController.instance.tutorialManager.tutorialBanner.gameObject.activeInHierarchy)
                {
                    // The old frame's saved entry is removed before SetFrame saves the new one.
                    frame.Gnome = null;
                    // По хорошому бы сделать reformat данных в дата мэнеджере,
                    // но так как мы пытаемся здесь расширить сушествуюю логику, не меняя ничего глобального 
                    // буемм просто производить удаление тут, до вызова LevelUp функции
                    // я хз почему  quick ref не работают со словарем 
                    DataManager.instance.userData.gnomesInFrames.Remove(GameController.instance.frameManager.frames.IndexOf(frame).ToString());
                    SetFrame(enteredFrame);
                }
                else
                {
                    SetFrame(frame);
                }
            }
            else if (enteredFrame.Gnome != null)
            {
                if (enteredFrame.Gnome.level == level && level < GnomeFactory.MAX_LEVEL)
                {
                    GameController.instance.MergeController.SelectedGnome = null;
                    // Merge Logic
                    MergeFromDrag();
                }
                else
                {
                    if (enteredFrame.Gnome.level == level && level >= GnomeFactory.MAX_LEVEL)
                    {
                        // Equal gnomes at the maximum level cannot merge, so "Max" is shown and
                        // they swap.
                        DrawPlusNumber("Max");
                    }
                    //Swap
                    Gnome enteredGnome = enteredFrame.Gnome;

                    // The other gnome takes this frame first, then this gnome takes its frame;
                    // each SetFrame saves its placement.
                    enteredGnome.SetFrame(frame);
                    SetFrame(enteredFrame);
                    GameController.instance.MergeController.SelectedGnome = null;
                }
            }
            else if (enteredFrame.Package != null)
            {
                if (!GameController.instance.tutorialManager.tutorialBanner.gameObject.activeInHierarchy)
                {
                    frame.Gnome = null;
                    // По хорошому бы сделать reformat данных в дата мэнеджере,
                    // но так как мы пытаемся здесь расширить сушествуюю логику, не меняя ничего глобального 
                    // буемм просто производить удаление тут, до вызова LevelUp функции
                    // я хз почему  quick ref не работают со словарем 
                    DataManager.instance.userData.gnomesInFrames.Remove(GameController.instance.frameManager.frames.IndexOf(frame).ToString());
                    Package package = enteredFrame.Package;
                    if (package.type == PackageType.CHEST)
                    {
                        // Chest records are keyed by the target frame's index as a string; gift
                        // data is removed by the plain index.
                        string idx = GameController.instance.frameManager.frames.IndexOf(enteredFrame).ToString();
                        DataManager.instance.userData.chestsInFrames.Remove(idx);
                        DataManager.instance.userData.isGiftsInFrames.Remove(idx);
                    }
                    else if (package.type == PackageType.GIFT)
                    {
                        DataManager.instance.RemoveGiftData(GameController.instance.frameManager.frames.IndexOf(enteredFrame));
                    }
                    // The package's reference on the target frame is cleared before the package
                    // moves to the old frame.
                    enteredFrame.Package = null;
                    package.SetFrame(frame);
                    SetFrame(enteredFrame);
                    GameController.instance.MergeController.SelectedGnome = null;
                }   
                else
                {
                    SetFrame(frame);
                }
            }
        }

        /// <summary>
        /// Reloads upgrade level and gain for the current level without changing it, then refreshes
        /// the coin colour and skin.
        /// </summary>
        public void Upgrade()
        {
            UpgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[level.ToString()];
            gainAmount = DataManager.instance.userData.gnomeGainAmountByLevel[level.ToString()];
            SetCoinColor();
            SetSkinByUpgradeLevel();
        }

        void SetCoinColor()
        {
            // The coin label takes the colour of the coins-per-second text.
            coinText.color = GameController.instance.coinsPerSecondText.color;
        }
    }
}

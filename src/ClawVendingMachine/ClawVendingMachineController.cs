/*
 * Runs a claw vending machine popup: Start registers the static Instance, runs Initialization,
 * destroys this object's camera and moves its UI under the game's popup. Initialization reads
 * Level and frame index from that popup, shuffles capsule sprites and starts an endless left-right
 * claw swing. GameButtonOn sets SelectedBool, which records the claw's x and makes the swing kill
 * itself; chained DOTween sequences then lower the claw, carry the nearest capsule, drop it open
 * and show the gnome with close and upgrade buttons. Level and _isUpgraded are shared by the
 * upgrade path and CloseButtonOn, which grants XP, creates the gnome and closes the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using Manager;
using DevToDev;

namespace ClawVendingMachine
{
    public class ClawVendingMachineController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component starts, and a later started
        /// instance overwrites it.
        /// </summary>
        public static ClawVendingMachineController Instance;

        [Header("Animation elements")]

        public SpriteRenderer BackgroundSpriteRenderer;

        public RectTransform ClawFrontRectTransform;
        public RectTransform ClawBackRectTransform;

        [Space]
        public AudioClip ClawButtonOnAudioClip;

        public AudioClip MovementOfClawAudioClip;
        public AudioClip SlotMachineMegaWinAudioClip;

        public AudioClip CrackedGlassAudioClip;

        [Space]
        public Image CapsulAnimationImage;
        public Color CapsulBackgroundColor;

        public Spine.Modules.SkeletonGraphic.SkeletonGraphic NewGnomSkeletonGraphic;

        public Image AnimatedCapsulBottomImage;


        [Header("Buttons")]
       
        public RectTransform CloseButtonRectTransform;
        public RectTransform UpgradeButtonRectTransform;

        public Text UpgradeText;
        public Text UpgradeLongText;

        [Space] public Button GameButton;

        [Header("Canvas")]
        public CanvasScaler[] CanvasScalers;
        public Canvas[] CanvasArray;
        /// <summary>
        /// Each entry is moved under the popup in Start, stretched to fill it and added to the
        /// popup's own list.
        /// </summary>
        public List<RectTransform> ListOfRectTransforms;

        [Header("Camera")]
        public Camera SceneCamera;

        [Header("ClawItems")]
        public Image[] ClawBottomImages;

        public Sprite[] ClawBottomSprits;

        [Header("Claw settings")]
        public RectTransform MecanismTransform;
        public Spine.Modules.SkeletonGraphic.SkeletonGraphic MecanismSkeletonAnimation;
        /// <summary>
        /// Local x targets: the swing runs between index 0 and the last index, and GameButtonOn
        /// reads indices 0 to 2, so at least three entries are needed.
        /// </summary>
        public int[] ClawPositions;
        /// <summary>
        /// Claw x captured when SelectedBool turns true; GameButtonOn maps it to a capsule slot.
        /// </summary>
        private float _selectedPosition;
        private bool _selectedBool;
        /// <summary>
        /// True once Level has reached the shop unlock level or one upgrade has been applied; from
        /// then on the upgrade button closes the popup instead of requesting a video.
        /// </summary>
        private bool _isUpgraded = false;

        [Space]
        public UI.RewardedButton RewardedButton;

        public int Level { get; set; }
        public int FrameIndex { get; set; }

        /// <summary>
        /// Setting true snapshots the claw's x at that moment, before the swing notices the flag
        /// and kills itself on its next update; setting false leaves the snapshot unchanged.
        /// </summary>
        public bool SelectedBool
        {
            get => _selectedBool;
            set
            {
                _selectedBool = value;
                if (_selectedBool)
                    _selectedPosition = MecanismTransform.anchoredPosition.x;
            }
        }

        /// <summary>
        /// Initialization runs before the camera is destroyed and before anything is reparented,
        /// then the root is reset to unit scale at the world origin under the popup.
        /// </summary>
        void Start()
        {
            Instance = this;
            Initialization();
            Destroy(SceneCamera.gameObject);
            transform.SetParent(GameController.instance.ClawVendingMachinePopup.transform);

            GameController.instance.ClawVendingMachinePopup._tempGameObject = gameObject;

            for (int i = 0; i < ListOfRectTransforms.Count; i++)
            {
                ListOfRectTransforms[i].transform.SetParent(GameController.instance.ClawVendingMachinePopup.transform);

                GameController.instance.ClawVendingMachinePopup.ListOfRectTransforms.Add(ListOfRectTransforms[i]);

                ListOfRectTransforms[i].anchorMin = Vector2.zero;
                ListOfRectTransforms[i].anchorMax = Vector2.one;
                ListOfRectTransforms[i].anchoredPosition = Vector3.zero;
                ListOfRectTransforms[i].localScale = Vector3.one;
                ListOfRectTransforms[i].offsetMax = Vector2.zero;
                ListOfRectTransforms[i].offsetMin = Vector2.zero;
            }
            transform.localScale = Vector3.one;

            transform.position = Vector3.zero;
        }

        public void Initialization()
        {
            // Level is raised to at least initialLevel + 1; if initialLevel were 1, a popup level
            // of 0 or 1 would become 2.
            Level = GameController.instance.ClawVendingMachinePopup.Level;

            if (Level <= PackageGenerator.initialLevel)
                Level = PackageGenerator.initialLevel + 1;

            FrameIndex = GameController.instance.ClawVendingMachinePopup.FrameIndex;

            CanvasScaleCalc();

            SetRandomColorBottomImages();

            // Cleared before the swing starts, since the swing kills itself on any update that
            // sees SelectedBool true.
            SelectedBool = false;

            MoveLeftRightMachine(0);
            UpgradeButtonRectTransform.gameObject.SetActive(false);

            CloseButtonRectTransform.gameObject.SetActive(false);
            ClawShowAniamation(true);

            // At or above the shop unlock level the upgrade is treated as already used and the
            // button reads Ok.
            if (Level >= DataManager.instance.unlockLevelInShop)
            {
                _isUpgraded = true;
                UpgradeText.text = "Ok";
                UpgradeLongText.gameObject.SetActive(false);
            }
            else
            {
                UpgradeLongText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Slides both claw halves vertically by the screen height, but never less than 1920, with
        /// both tweens starting together. Showing first shifts them down by that amount and tweens
        /// them toward the saved start positions while the background fades in from clear; hiding
        /// tweens from the current spot downward by the same amount. On a 1280-high screen the
        /// offset is 1920; on a 2400-high screen it is 2400.
        /// </summary>
        public void ClawShowAniamation(bool toShow)
        {
            var frontStartAnchoredPosition = ClawFrontRectTransform.anchoredPosition;
            var backStartAnchoredPosition = ClawBackRectTransform.anchoredPosition;

            Sequence sequence = DOTween.Sequence();
            int divisionSize = Screen.height;

            if (divisionSize < 1920)
                divisionSize = 1920;

            if (toShow)
            {
                ClawFrontRectTransform.anchoredPosition += Vector2.down * divisionSize;
                ClawBackRectTransform.anchoredPosition += Vector2.down * divisionSize;

                BackgroundSpriteRenderer.color = Color.clear;
                sequence.Insert(0,
                    ClawFrontRectTransform.DOLocalMove(frontStartAnchoredPosition, 1f)
                        .SetEase(Ease.OutBack));
                sequence.Insert(0,
                    ClawBackRectTransform.DOLocalMove(backStartAnchoredPosition, 1f)
                        .SetEase(Ease.OutBack));
                sequence.Insert(0, BackgroundSpriteRenderer.DOColor(Color.white, 0.5f));
                

            }
            else
            {
                ClawFrontRectTransform.anchoredPosition = frontStartAnchoredPosition;
                ClawBackRectTransform.anchoredPosition = backStartAnchoredPosition;
                BackgroundSpriteRenderer.color = Color.white;
                sequence.Insert(0,
                    ClawFrontRectTransform
                        .DOLocalMove(
                            ClawFrontRectTransform.anchoredPosition + Vector2.down * divisionSize,
                            1f).SetEase(Ease.OutBack));
                sequence.Insert(0,
                    ClawBackRectTransform
                        .DOLocalMove(
                            ClawBackRectTransform.anchoredPosition + Vector2.down * divisionSize,
                            1f).SetEase(Ease.OutBack));
            }
            

            sequence.Play();
        }

        /// <summary>
        /// Swaps each of the three sprite indices with a random one of the three (the int
        /// RandomRange excludes its upper bound), then gives bottom image i the sprite at shuffled
        /// index i, so ClawBottomImages can hold at most three entries.
        /// </summary>
        public void SetRandomColorBottomImages()
        {
            var numbersArray = new int[] { 0, 1, 2 };

            for (int i = 0; i < numbersArray.Length; i++)
            {
                int temp = numbersArray[i];
                int randomIndex = UnityEngine.Random.RandomRange(0, numbersArray.Length);
                numbersArray[i] = numbersArray[randomIndex];
                numbersArray[randomIndex] = temp;
            }

            for (int i = 0; i < ClawBottomImages.Length; i++)
            {
                ClawBottomImages[i].sprite = ClawBottomSprits[numbersArray[i]];
            }
        }

        /// <summary>
        /// A height/width ratio of 2.0 or more, such as 2340/1080 ≈ 2.17, makes every scaler match
        /// width (0); narrower ratios such as 1920/1080 ≈ 1.78 match height (1).
        /// </summary>
        public void CanvasScaleCalc()
        {
            var cameraAspectRatio = (float)Screen.height/Screen.width;

            if (cameraAspectRatio >= 2.0f)
            {
                foreach (var item in CanvasScalers)

                    item.matchWidthOrHeight = 0;
            }
            else
            {
                foreach (var item in CanvasScalers)

                    item.matchWidthOrHeight = 1;
            }
        }

        public void CloseButtonOn()
        {
            // XP is (n² + n)/2 with n = Level - 1, so Level 4 gives 0.5·9 + 0.5·3 = 6, and Level 6
            // after an upgrade gives 15.
            if (Level > PackageGenerator.initialLevel)
            {
                float xp =  0.5f * Mathf.Pow(Level - 1, 2) + 0.5f * (Level - 1);
                GameController.instance.UpdateXP((int)xp);
            }

            DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
            eventParams.AddParam("Level", Level);

            DevToDev.Analytics.CustomEvent("$Claw_vending_gnome", eventParams);

            // Uses the current Level, so an upgrade applied earlier produces the upgraded gnome
            // here.
            GameController.instance.factory.CreateGnome(Level, FrameIndex);

            GameController.instance.FxController.ShowGnomeUpgradeAnimation(FrameIndex);

            BackgroundSpriteRenderer.DOColor(Color.clear, 0.5f);

            GameController.instance.ClawVendingMachinePopup.CloseButtonOn();

            // Restores the music lowered when the prize was revealed.
            SoundManager.Instance.HighMusicVolume();
        }

        /// <summary>
        /// Ping-pong by recursion: each 1.5 s leg to ClawPositions[positionIndex] starts, on
        /// completion, a leg to the other end, index 0 or the last index. The Spine track plays
        /// "right" when heading to index 0 and "left" otherwise. A leg killed by its update check
        /// does not run onComplete, so the chain stops there.
        /// </summary>
        public void MoveLeftRightMachine(int positionIndex)
        {
            MecanismSkeletonAnimation.timeScale = 0.6f;

            if (positionIndex == 0)
            {
                MecanismSkeletonAnimation.AnimationState.SetAnimation(0, "right", false);
            }
            else
            {
                MecanismSkeletonAnimation.AnimationState.SetAnimation(0, "left", false);
            }

            var seq = DOTween.Sequence();

            seq.Insert(0, MecanismTransform.DOLocalMoveX(ClawPositions[positionIndex], 1.5f).SetEase(Ease.InOutSine));

            seq.Play();

            // Attached after Play; this works because the tween completes on a later frame.
            seq.onComplete = () =>
            {
                if (positionIndex == 0)
                {
                    MoveLeftRightMachine(ClawPositions.Length - 1);
                }
                else
                {
                    MoveLeftRightMachine(0);
                }
            };

            seq.onUpdate = () =>
            {
                if (SelectedBool)
                {
                    seq.Kill();
                }
            };
        }

        public void GameButtonOn()
        {
            // One pick per popup: only Initialization sets SelectedBool back to false.
            if (SelectedBool) return;
            SelectedBool = true;


            SoundManager.Instance.PlaySingle(ClawButtonOnAudioClip, 0.4f);



            GameButton.GetComponent<Image>().sprite = GameButton.spriteState.pressedSprite;

            Sequence seq;

            int targetPosition = 0;
            // Slot is chosen from the captured x using ClawPositions[1] as the scale: above 1.5
            // times it gives 2, above 0.5 times it gives 1, otherwise 0. With ClawPositions[1] =
            // 200, x = 250 gives 1 and x = 310 gives 2.
            if (_selectedPosition > ClawPositions[1] * 1.5f)
                targetPosition = 2;
            else if (_selectedPosition > ClawPositions[1] * 0.5f)
                targetPosition = 1;
            else
                targetPosition = 0;

            seq = DOTween.Sequence();
            seq.Insert(0, MecanismTransform.DOLocalMoveX(ClawPositions[targetPosition] - 2.5f, 0.5f).SetEase(Ease.InOutSine));

            seq.Play();
            // Each stage builds a fresh sequence inside the previous stage's onComplete and
            // reassigns the captured seq, so later callbacks act on the newest sequence.
            seq.onComplete = () =>
            {
                seq.Kill();

                seq = DOTween.Sequence();
                // A two-loop yoyo to y -165 and back lasts 1 s, so the callback at 0.5 s fires at
                // the lowest point.
                seq.Insert(0, MecanismTransform.DOLocalMoveY(-165, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine));

                MecanismSkeletonAnimation.AnimationState.ClearTrack(0);
                
                SoundManager.Instance.PlaySingle(MovementOfClawAudioClip);
                seq.InsertCallback(0.5f, () =>
                {
                    SoundManager.Instance.PlaySingle(MovementOfClawAudioClip);

                    // The capsule's container rides with the claw from here, and the claw becomes
                    // first sibling so it is drawn behind its siblings.
                    ClawBottomImages[targetPosition].transform.parent.SetParent(MecanismTransform);
                    MecanismTransform.transform.SetAsFirstSibling();

                    MecanismSkeletonAnimation.AnimationState.SetAnimation(0, "pick", false);
                    MecanismSkeletonAnimation.timeScale = 2;

                });

                seq.Play();

                seq.onComplete = () =>
                {
                    seq.Kill();

                    seq = DOTween.Sequence();
                    // Lifts to (ClawPositions[0], 80), then from 0.51 s shrinks to two thirds of
                    // the scale read while building this sequence and moves to (-ClawPositions[1]
                    // / 3, 150).
                    seq.Insert(0, MecanismTransform.DOLocalMove(new Vector3(ClawPositions[0], 80, 0), 0.5f).SetEase(Ease.InOutSine));

                    seq.Insert(0.51f, MecanismTransform.DOScale(Vector3.one * MecanismTransform.localScale.x / 1.5f, 0.5f).SetEase(Ease.InOutSine));
                    seq.Insert(0.51f, MecanismTransform.DOLocalMove(new Vector3(-ClawPositions[1] / 3f, 150, 0), 0.5f).SetEase(Ease.InOutSine));

                    seq.Play();

                    seq.onComplete = () =>
                    {
                        // The capsule goes back to the claw's parent as first sibling, and its
                        // sprite is copied to the animated capsule image before it drops 600 units
                        // in 0.23 s.
                        ClawBottomImages[targetPosition].transform.parent.SetParent(MecanismTransform.parent);
                        ClawBottomImages[targetPosition].transform.parent.SetAsFirstSibling();
                        AnimatedCapsulBottomImage.sprite = ClawBottomImages[targetPosition].sprite;

                        seq.Kill();

                        seq = DOTween.Sequence(); //Opening of capsule
                        seq.Insert(0, ClawBottomImages[targetPosition].transform.parent.GetComponent<RectTransform>().DOAnchorPosY(-600f, 0.23f).SetEase(Ease.InCubic));

                        MecanismSkeletonAnimation.timeScale = 1;
                        MecanismSkeletonAnimation.AnimationState.SetAnimation(0, "open", false);

                        SoundManager.Instance.PlaySingle(CrackedGlassAudioClip);

                        seq.Play();

                        seq.onComplete = () =>
                        {
                            // The gnome appears once the capsule has fallen, while the claw slides
                            // out of view.
                            SetActiveGnomeAnimation(Level);

                            CapsulAnimationImage.gameObject.SetActive(true);
                            ClawShowAniamation(false);
                            seq.Kill();

                            seq = DOTween.Sequence();

                            CapsulAnimationImage.color = Color.clear;

                            seq.Insert(
                                0,
                                CapsulAnimationImage.DOColor(CapsulBackgroundColor, 0.3f)
                                    .SetEase(Ease.InOutSine));

                            CloseButtonRectTransform.localScale = Vector3.zero;
                            CloseButtonRectTransform.gameObject.SetActive(true);
                            // The close button scales in after 1 s plus the controller's delay,
                            // the upgrade button after 1 s, and the win sound also plays at 1 s,
                            // with music lowered until CloseButtonOn.
                            seq.Insert(
                                1f + GameController.instance.GetCloseButtonShowAnimationDelay(),
                                CloseButtonRectTransform.DOScale(Vector3.one, GameController.CloseButtonShowAnimationDurationDelay)
                                    .SetEase(Ease.OutBack));

                            UpgradeButtonRectTransform.localScale = Vector3.zero;
                            UpgradeButtonRectTransform.gameObject.SetActive(true);

                            seq.Insert(1f,
                                UpgradeButtonRectTransform.DOScale(Vector3.one,
                                        0.3f)
                                    .SetEase(Ease.OutBack));

                            RewardedButton.CheckIsRewardedVideoLoaded(_isUpgraded);

                            seq.onUpdate = () =>
                            {
                                
                            };

                           SoundManager.Instance.LowMusicVolume();
                            seq.InsertCallback(1f, () =>
                            {
                                SoundManager.Instance.PlaySingle(SlotMachineMegaWinAudioClip);
                            });


                            seq.Play();
                        };
                    };
                };
            };
        }

        public void SetActiveGnomeAnimation(int lvl)
        {
            // If no entry matches, the next block fails on the null result, the catch logs it and
            // the screen is left without a gnome.
            GnomeAnimationInfo gnomeAnimationResult = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);
            if (gnomeAnimationResult == null)
            {
                print("FUCKIN gnome not found (Sam :D)" + lvl);
            }
            try
            {
                NewGnomSkeletonGraphic.gameObject.SetActive(true);
                NewGnomSkeletonGraphic.skeletonDataAsset = gnomeAnimationResult.Data;
                NewGnomSkeletonGraphic.initialSkinName = gnomeAnimationResult.AnimationName;
                NewGnomSkeletonGraphic.Initialize(true);
                SetSkinByUpgradeLevel();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SetSkinByUpgradeLevel()
        {
            // For an upgrade count above 1 the skin name gets "H" plus count minus one, so a count
            // of 3 appends "H2"; the skin is applied only if the skeleton data has it, and the
            // setup pose is applied whether or not a skin changed.
            var upgradeNumber = DataManager.instance.userData.gnomeUpgradeByLevel[Level.ToString()];
            if (upgradeNumber > 1)
            {
                var skinName = NewGnomSkeletonGraphic.initialSkinName;

                skinName += $"H{upgradeNumber - 1}";
                if (NewGnomSkeletonGraphic.Skeleton.data.FindSkin(skinName) != null)
                    NewGnomSkeletonGraphic.Skeleton.SetSkin(skinName);
            }

            NewGnomSkeletonGraphic.Skeleton.SetToSetupPose();
        }

        public void GetPrize(int index)
        {
            Sequence seq = DOTween.Sequence();


        }

        /// <summary>
        /// Before an upgrade this only requests the "claw_gift_upgrade" ad and leaves Level as it
        /// is; afterwards it goes to UpgradeGnome, which closes the popup.
        /// </summary>
        public void VideoToUpgrade()
        {
            if (!_isUpgraded)
            {
                AdsManager.instance.ShowVideoAd("claw_gift_upgrade");
            }
            else
            {
                UpgradeGnome();
            }
        }

        /// <summary>
        /// The first call saves the gift amount for the current Level, raises Level by one, shows
        /// that gnome and switches the button to Ok; any later call closes through CloseButtonOn,
        /// which then creates the raised-level gnome and grants its XP, for example 15 instead of
        /// 10 when Level 5 becomes 6.
        /// </summary>
        public void UpgradeGnome()
        {
            if (!_isUpgraded)
            {
                GameController.instance.giftGenerator.SaveAmount(Level);
                Level++;
                SetActiveGnomeAnimation(Level);
                _isUpgraded = true;
                UpgradeText.text = "Ok";
                UpgradeLongText.gameObject.SetActive(false);
            }
            else
            {
                CloseButtonOn();
                UpgradeLongText.gameObject.SetActive(true);
            }

        }

        /// <summary>
        /// Same branching as VideoToUpgrade: an ad request before the upgrade, closing afterwards.
        /// </summary>
        public void UpgradeButtonOn()
        {
            if (!_isUpgraded)
            {
                VideoToUpgrade();
            }
            else
            {
                CloseButtonOn();
            }
        }
    }
}

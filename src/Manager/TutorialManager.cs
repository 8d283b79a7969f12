/*
 * Runs a step-by-step tutorial overlay. ShowStep looks up a step by number, sets the banner texts,
 * moves a soft-mask cutout and a pointing hand over the target, animates them and subscribes
 * HideCurrentStep to the step's completion event. The completion event is fired by the button
 * handlers below or by outside code. HideCurrentStep then sends analytics, unsubscribes, advances
 * and saves the step number, and fades the dark background out. When that fade completes,
 * HideCallback calls OnHide, which either shows the next step itself or leaves the next one to
 * outside code. The shared index field selects the text entry, the uiMasks entry and the follow-up
 * case, so these lists must stay in step order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UI;
using Items;
using Spine.Unity;
using Spine.Modules.SkeletonGraphic;
using Scripts.Effects;
using DG.Tweening;

namespace Manager
{
    /// <summary>
    /// Tutorial manager.
    ///  
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Names in the same order as the entries built in Init, so casting a step number gives the
        /// name sent to analytics, e.g. 3 becomes "MERGE".
        /// </summary>
        public enum TutorialStepName
        {
            INIT,
            FIRST_BARREL,
            SECOND_BARREL,
            MERGE,
            PROGRESS,
            PROGRESS_BAR,
            SHOP,
            BUY_GNOME,
            MINI_GAME,
            GNOME_BOOK,
            GNOME_BOOK_FISRT
        }

        /// <summary>
        /// One tutorial entry: banner text, whether the next button and the hand appear, and the
        /// EventManager event whose firing closes the step through HideCurrentStep.
        /// </summary>
        public struct TutorialStep
        {
            public string text;
            public bool showNextButton;
            public bool showHand;
            public string completeEvent;
        }

        /// <summary>
        /// Hidden while step 6 is shown and turned back on by OnHide once index has reached 5.
        /// </summary>
        [Header("FTUE")]
        public HintsTutorial HintsTutorial;
        /// <summary>
        /// Null until Init runs; ShowStep treats null as the cue to call Init.
        /// </summary>
        [Space]
        List<TutorialStep> tutorialSteps;

        /// <summary>
        /// Title texts for the yellow banner.
        /// </summary>
        List<TutorialStep> _tutorialStepsYellow;
        /// <summary>
        /// Description texts shown with the yellow banner, read by SetTextWhite with the same
        /// offset as the yellow list.
        /// </summary>
        List<TutorialStep> _tutorialStepsWhite;


        

        /// <summary>
        /// Set by ShowStep and cleared by HideCurrentStep as soon as a step closes, before the
        /// closing fade finishes.
        /// </summary>
        public bool isTutorialMode { get; set; }

        /// <summary>
        /// Read-only mirror of isTutorialMode.
        /// </summary>
        public bool blockForTutorial
        {
            get
            {
                return isTutorialMode;
            }
        }



        /// <summary>
        /// Main banner; ShowStep hides it for steps 8 and 9 and moves it for steps 5, 7 and 10, and
        /// OnHide and HideHandAnimation turn it back on.
        /// </summary>
        public RectTransform tutorialBanner;
        public Image tutorialHand;
        /// <summary>
        /// Separate hand for the barrel, driven outside the step flow by ShowHandTweenOnBarrell,
        /// ShowHandTweenStatic(true) and HideHandAnimation(true).
        /// </summary>
        public Image tutorialHandBarel;
        public Button nextButton;
        public TutorialText tutorialText;
        /// <summary>
        /// Replaces the main banner for steps 8 and 9 and is hidden for every other step.
        /// </summary>
        [Space]
        public RectTransform TutorialBannerYellow;
        public TutorialText TutorialTextYellow;
        public TutorialText TutorialTextWhite;

        /// <summary>
        /// Its MaskArea is switched to the current step's cutout in ShowStep and hidden again in
        /// HideCurrentStep.
        /// </summary>
        [Space]
        public SoftMaskScript softMask;
        /// <summary>
        /// One cutout per step, read by step number, so ShowStep needs an entry at every index it
        /// is called with, up to 10; steps 4 and 6 also use entries 4 and 6 directly.
        /// </summary>
        public List<RectTransform> uiMasks;
        /// <summary>
        /// Current step number: written by ShowStep, incremented and saved by HideCurrentStep, and
        /// used by the banner texts, cutouts and the OnHide switch.
        /// </summary>
        public int index;

        /// <summary>
        /// Three skeletons for the gnome-book step, set up from one gnome entry by
        /// SetGnombookTutorialsSkins.
        /// </summary>
        [Header("GnomebookAnimation")]
        public SkeletonGraphic GnomeAnima;
        public SkeletonGraphic GnomeAnimamMask;
        public SkeletonGraphic UpgradeGnomeAnimam;





        #region Locker Componenets
        /// <summary>
        /// The color of the background image doubles as state for LockerAnimation: the black color
        /// means the overlay is open and the white color means it is closed.
        /// </summary>
        [Header("Locker componenets")]
        public Image backgroundLockerImage;
        public Color bgColorBlackColor;
        
        public Color bgColorWhiteColor;
        /// <summary>
        /// One-shot callback run by ShowCallback after an open fade, then cleared.
        /// </summary>
        public Action onShow;
        public Action onHide;
        #endregion

        #region Mini Game Refs
        /// <summary>
        /// The mini-game panel is active only while step 8 is shown.
        /// </summary>
        [Header("Mini game referances")]
        public RectTransform MiniGamepanelRectTransform;
        public Image CenterImage;
        /// <summary>
        /// Reparented under a cutout by ShowYellowArrowAnimation; its Image is made clear in
        /// ShowStep and fades to YellowArrowColor after the cutout animation.
        /// </summary>
        public RectTransform YellowArrowRectTransform;
        public Color YellowArrowColor;
        Vector2 _yellowArroeVector2;

        #endregion




        #region Game functions

        /// <summary>
        /// Init instance
        /// </summary>
        public void Init()
        {
            // Builds eleven entries in TutorialStepName order; the texts are translated here once,
            // so they reflect the language active when Init runs. Step 0 has no event name because
            // the next button closes it, and steps 5 and 8 reuse the same translation key.
            tutorialSteps = new List<TutorialStep> {
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_1"),
                    showHand = false,
                    showNextButton = true,
                    completeEvent = string.Empty, 
                    },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_2"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "gnome_created"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_3"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "gnome_created"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_4"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "gnome_merged"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_5"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "tap_on_barrel_progress"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_8"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "tap_on_barrel_progress_bar"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_6"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "shop_shown"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_7"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "buy_gnome"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_8"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = "mini_game"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_9"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = "gnome_book_unlocked"
                },
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Tutorial_upgrade"),
                    showHand = true,
                    showNextButton = false,
                    completeEvent = "gnome_book_first"
                }
            };

            // Only used for steps 8 and 9: entry 0 serves index 8 and entry 1 serves index 9.
            _tutorialStepsYellow = new List<TutorialStep> {
                new TutorialStep {
                    // Only the text of these entries is read; their flags and event names are
                    // never used.
                    text = LocalizationManager.GetTranslation("Sheet1/Intro_title_mini_game"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = string.Empty,
                },

                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Intro_title_gnome_upgrade"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = string.Empty,
                }
            };

            // Second pair of texts, one for step 8 and one for step 9.
            _tutorialStepsWhite = new List<TutorialStep> {
                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Intro_description_mini_game"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = string.Empty,
                },

                new TutorialStep {
                    text = LocalizationManager.GetTranslation("Sheet1/Intro_description_gnome_upgrade"),
                    showHand = false,
                    showNextButton = false,
                    completeEvent = string.Empty,
                }
            };
        }

        //смена слова в баннере
        public void SetText()
        {
            // When index is past the last entry or the lists are not built yet, the banner keeps
            // whatever text it had.
            if (tutorialSteps != null && index < tutorialSteps.Count && tutorialText != null)
            {
                // The resolved string is kept in localizedText and then pushed into the visible
                // text component.
                tutorialText.localizedText = tutorialSteps[index].text;
                tutorialText.text.text = tutorialText.localizedText;
            }
        }

        public void SetTextYellow()
        {
            // Maps index 8 to entry 0 and index 9 to entry 1. Other steps keep the previous text.
            if (_tutorialStepsYellow != null && index > 7 && index < 10)
            {
                TutorialTextYellow.localizedText = _tutorialStepsYellow[index - 8].text;
                TutorialTextYellow.text.text = TutorialTextYellow.localizedText;
            }
        }

        public void SetTextWhite()
        {
            // Same index range and offset as SetTextYellow, so step 9 reads entry 1.
            if (_tutorialStepsWhite != null && index > 7 && index < 10)
            {
                TutorialTextWhite.localizedText = _tutorialStepsWhite[index - 8].text;
                TutorialTextWhite.text.text = TutorialTextWhite.localizedText;
            }
        }

        /// <summary>
        /// Shows part of tutorial.
        /// 
        ///  tutorialObject - object for show tutorial part
        /// </summary>
        public void ShowStep(int index, GameObject tutorialObject = null)
        {
            // Without a target, the overlay's own GameObject is used, and the hand-position branch
            // below then tests the type of that object's transform.
            if (tutorialObject == null)
            {
                tutorialObject = this.gameObject;
            }

            // Builds the step list on first use.
            if (tutorialSteps == null)
            {
                Init();
            }


            
            // Asks GameController to reorder the tutorial panel among its siblings before any step
            // content is shown.
            GameController.instance.SetTutorialPanelTransformSibilingIndex();

            // The timer and the "$Tutorial_show" analytics event apply only to non-negative step
            // numbers.
            if(index >=0)
            {
                // HideCurrentStep subtracts this start time to report how many seconds the step
                // was on screen.
                this._stepStartTime = DateTime.Now;
                var stepName = ((TutorialStepName)index).ToString();

                DevToDev.CustomEventParams devParams = new DevToDev.CustomEventParams();
                devParams.AddParam("Step", stepName);
                DevToDev.Analytics.CustomEvent("$Tutorial_show", devParams);

                // Step 0 also sends a tutorial-start event.
                if (index == 0)
                {
                    AppsFlyer.trackRichEvent("Tutorial_start", new Dictionary<string, string>());
                }
            }

            isTutorialMode = true;
            // The parameter hides the field, so the field must be assigned here; SetText,
            // SetTextYellow and SetTextWhite read the field.
            this.index = index;
            this.tutorialObject = tutorialObject;
            gameObject.SetActive(true);
            SetText();
            SetTextYellow();
            SetTextWhite();

            // Hidden by default, then turned back on only by the step 8 and step 9 branches.
            TutorialBannerYellow.gameObject.SetActive(false);

            if (index == 8)
            {
                TutorialBannerYellow.gameObject.SetActive(true);
                tutorialBanner.gameObject.SetActive(false);

                // The mask is parented to the target, zeroed there, then moved back under this
                // object. SetParent keeps the world position by default, so the mask ends up over
                // the target's anchor point.
                uiMasks[index].SetParent(GameController.instance.miniGameButtonRectrsansform);
                uiMasks[index].anchoredPosition = Vector2.zero;
                uiMasks[index].SetParent(transform);
            }

            if (index == 9)
            {
                TutorialBannerYellow.gameObject.SetActive(true);
                tutorialBanner.gameObject.SetActive(false);

                // Loads the gnome skeletons for the book step before its cutout is placed.
                SetGnombookTutorialsSkins();

                uiMasks[index].SetParent(GameController.instance.GnomeBookButton.GetComponent<RectTransform>());
                uiMasks[index].anchoredPosition = Vector2.zero;
                uiMasks[index].SetParent(transform);
            }

            // These come from the step flags, but later branches can still hide the hand again, as
            // steps 5 and 6 do.
            nextButton.gameObject.SetActive(tutorialSteps[index].showNextButton);
            tutorialHand.gameObject.SetActive(tutorialSteps[index].showHand);

            // HideCurrentStep undoes this subscription, using the same event name, when the step
            // closes.
            EventManager.RegisterListener(tutorialSteps[index].completeEvent, HideCurrentStep);

            // Step 5 puts the cutout over the progress element, then zeroes its x so it is
            // centered horizontally at the target's height. It raises the banner and hides the
            // hand even though the entry asks for it.
            if (index == 5)
            {
                uiMasks[index].SetParent(GameController.instance.platformManager.progress);
                uiMasks[index].anchoredPosition = Vector2.zero;
                uiMasks[index].SetParent(transform);

                uiMasks[index].anchoredPosition = new Vector2(0, uiMasks[index].anchoredPosition.y);

                tutorialBanner.anchoredPosition = Vector2.up * 320f;
                tutorialHand.gameObject.SetActive(false);
            }

            // Step 6 centers the cutout on the shop button and hides the hints for this step.
            if (index == 6)
            {
                uiMasks[index].SetParent(GameController.instance.shopRectTransform);
                uiMasks[index].anchoredPosition = Vector2.zero;
                uiMasks[index].SetParent(transform);

                HintsTutorial.gameObject.SetActive(false);
            }

            // Step 7 moves the banner 500 units below its current position and puts the cutout 396
            // up inside its current parent before moving it under this object. Forcing the white
            // color lets LockerAnimation(true) at the end pass its color guard, as long as the two
            // locker colors differ.
            if (index == 7)
            {
                tutorialBanner.anchoredPosition = new Vector2(tutorialBanner.anchoredPosition.x, tutorialBanner.anchoredPosition.y - 500f);
                uiMasks[index].anchoredPosition = Vector2.up * 396f;
                uiMasks[index].SetParent(transform);
                backgroundLockerImage.color = bgColorWhiteColor;
            }

            // Keeps the mini-game panel visible only during step 8.
            if (index == 8)
            {
                MiniGamepanelRectTransform.gameObject.SetActive(true);
                
            }
            else
            {
                MiniGamepanelRectTransform.gameObject.SetActive(false);
            }

            #region HandPosition
            if (tutorialSteps[index].showHand)
            {
                // For UI targets the hand is placed from the cutout's center using the same
                // reparent-and-zero trick. Its scale is reset while it sits under the cutout, and
                // returning it keeps that world scale.
                if (tutorialObject.transform is RectTransform)
                {
                    tutorialHand.transform.SetParent((uiMasks[index]).transform);
                    tutorialHand.rectTransform.anchoredPosition = Vector2.zero;
                    tutorialHand.transform.localScale = Vector3.one;
                    tutorialHand.transform.SetParent(transform);

                    // Per-step offsets from the cutout center. For example, step 7 adds (400,
                    // -80), and the shared -60 below brings it to (400, -140).
                    if (index == 6)
                    {
                        tutorialHand.rectTransform.anchoredPosition += new Vector2(100f, -60f);
                    }
                    else if (index == 7)
                    {
                        tutorialHand.rectTransform.anchoredPosition += new Vector2(400f, -80f);
                    }
                    else if (index == 10)
                    {
                        tutorialHand.rectTransform.anchoredPosition = new Vector2(330f, 400f);
                        tutorialBanner.anchoredPosition = new Vector2(tutorialBanner.anchoredPosition.x, -100f);
                    }
                    else
                    {
                        tutorialHand.rectTransform.anchoredPosition += new Vector2(127f, -80f);
                    }

                    tutorialHand.transform.rotation = Quaternion.Euler(0, 0, 31);
                }
                else
                {
                    // World-space targets are converted to canvas coordinates with
                    // GetPositionOnUI, and the hand gets a 30-degree tilt instead of 31.
                    tutorialHand.transform.rotation = Quaternion.Euler(0, 0, 30);

                    tutorialHand.rectTransform.anchoredPosition = GetPositionOnUI(tutorialObject.transform);

                    // Steps 0 to 2 also move the cutout onto the object; the hand ends up at the
                    // object plus (100, -130) after the shared -60.
                    if (index < 3)
                    {
                        uiMasks[index].anchoredPosition = GetPositionOnUI(tutorialObject.transform);
                        tutorialHand.rectTransform.anchoredPosition += new Vector2(100f, -70f);
                    }
                    else if (index == 3)
                    {
                        // The merge step centers the cutout halfway between the first two frames
                        // at the first frame's height. The hand is lowered by 100 here, 60 below,
                        // then another 100 at the index 3 check, 260 in all under the target.
                        List<Frame> frames = GameController.instance.frameManager.frames;
                        var v1 = GetPositionOnUI(frames[0].transform);
                        var v2 = GetPositionOnUI(frames[1].transform);
                        uiMasks[index].anchoredPosition = new Vector2((v1.x / 2) + (v2.x / 2), v1.y);
                        tutorialHand.rectTransform.anchoredPosition += new Vector2(0, -100f);
                    }
                }

                tutorialHand.rectTransform.anchoredPosition += new Vector2(0f, -60f);

                if (index == 3)
                {
                    tutorialHand.transform.rotation = Quaternion.Euler(0, 0, 0);
                    tutorialHand.rectTransform.anchoredPosition += new Vector2(0, -100f);
                }

                // Step 4 applies, after the shared -60, +160 and then -50 on y, so the net change
                // is (-6, 50) from the converted target position. The yellow arrow is attached
                // above cutout 4.
                if ( index == 4 )
                {
                    tutorialHand.rectTransform.anchoredPosition += new Vector2(-6f, 160f);
                    ShowYellowArrowAnimation(uiMasks[4], 1.5f, new Vector2(0, 400f), true);
                    tutorialHand.rectTransform.anchoredPosition += new Vector2(0, -50f);
                }

                // Step 6 is positioned like the other UI steps, but its hand stays hidden.
                if(index == 6)
                {
                    tutorialHand.gameObject.SetActive(false);
                }
            }
            #endregion

            // Points the soft mask at this step's cutout, which is shown by the two lines that
            // follow.
            softMask.MaskArea = uiMasks[index];


            uiMasks[index].gameObject.SetActive(true);
            softMask.MaskArea.gameObject.SetActive(true);

            // The cutout starts three times larger and shrinks to normal size over one second; the
            // OutQuart ease is set on the sequence as a whole.
            uiMasks[index].localScale = Vector3.one * 3f;
            Sequence mySequence = DOTween.Sequence();
            mySequence.Insert(0, uiMasks[index].transform.DOScale(Vector3.one, 1f)).SetEase(Ease.OutQuart);
            mySequence.Play();
            Image yellowArrowImage = YellowArrowRectTransform.GetComponent<Image>();

            // The arrow and the hand are fully transparent until the cutout animation finishes,
            // then both fade in over 0.15 seconds.
            yellowArrowImage.color = Color.clear;
            tutorialHand.color = Color.clear;

            mySequence.onComplete = () => 
            {
                yellowArrowImage.DOColor(YellowArrowColor, 0.15f);
                tutorialHand.DOColor(Color.white, 0.15f);
            };

            // Tells other listeners a step is on screen.
            EventManager.FireEvent("tutorial_shown", false);

            // Fades the background to the dark color; does nothing if it already has that color.
            LockerAnimation(true);

        }

        /// <summary>
        /// Finds the gnome animation entry with LevelId 4 and applies its skeleton data and skin to
        /// the two book skeletons. The upgrade skeleton gets the same data with "H1" added to the
        /// skin name and stays hidden until ShowUpgradedGnome runs 0.65 seconds later. Any
        /// exception in the setup, including a missing entry, is caught so ShowStep continues.
        /// </summary>
        public void SetGnombookTutorialsSkins()
        {
            var gnomeLevelId = 4;
            var gnome = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == gnomeLevelId);

            if (gnome == null)
            {
                print("FUCKIN gnome not found (Kit :D)" + gnomeLevelId);
            }

            try
            {
                GnomeAnima.skeletonDataAsset = gnome.Data;
                GnomeAnima.initialSkinName = gnome.AnimationName;
                GnomeAnima.Initialize(true);

                GnomeAnimamMask.skeletonDataAsset = gnome.Data;
                GnomeAnimamMask.initialSkinName = gnome.AnimationName;
                GnomeAnimamMask.Initialize(true);

                UpgradeGnomeAnimam.skeletonDataAsset = gnome.Data;
                UpgradeGnomeAnimam.initialSkinName = gnome.AnimationName + "H1";
                UpgradeGnomeAnimam.Initialize(true);
                UpgradeGnomeAnimam.gameObject.SetActive(false);

                // Invoked by name; CancelInvoke in Reset drops it if it is still pending.
                Invoke("ShowUpgradedGnome", 0.65f);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reveals the upgrade skeleton after the delay scheduled above.
        /// </summary>
        void ShowUpgradedGnome()
        {
            UpgradeGnomeAnimam.gameObject.SetActive(true);
        }

        /// <summary>
        /// Нажатитие на кнопку next
        /// </summary>
        public void NextButtonCall()
        {
            // Calls SettingsPopup.TapTicios, then closes the step directly, which is how step 0 is
            // closed, the only step whose flags show this button.
            SettingsPopup.TapTicios();
            HideCurrentStep();
        }

        public void ShowHandOnBarrel()
        {
            // Skipped once the barrel-tapping achievement has any stars.
            if (DataManager.instance.achievementData.starByAchievment[AchievementData.GOTTA_TAP_FAST] > 0) return;

            // ShowHandTweenOnBarrell also hides the barrel hand through step 6.
            ShowHandTweenOnBarrell();
        }

        /// <summary>
        /// With barelHand set, only the barrel hand is hidden. Otherwise the whole overlay is
        /// deactivated and the banner is turned back on so the next ShowStep finds it visible.
        /// </summary>
        public void HideHandAnimation(Boolean barelHand = false)
        {
            if (barelHand)
            {
                if (tutorialHandBarel.gameObject.activeSelf)
                {
                    tutorialHandBarel.gameObject.SetActive(false);
                }
                return;
            }
            gameObject.SetActive(false);
            tutorialBanner.gameObject.SetActive(true);
            tutorialHand.gameObject.SetActive(false);
        }

        //Закрытие шага обучения
        public void HideCurrentStep()
        {
            // Once index has passed the last entry, further calls do nothing.
            if(index >= tutorialSteps.Count)
            {
                return;
            }

            // Reports the finished step as a one-based number, so step 0 is sent as 1.
            DevToDev.Analytics.Tutorial(index+1);
            
            DevToDev.CustomEventParams devParams = new DevToDev.CustomEventParams();

            var stepName = ((TutorialStepName)index).ToString();

            devParams.AddParam("Step_name", stepName);
            // Elapsed time since ShowStep, cut to whole seconds.
            devParams.AddParam("Step_time", (int)DateTime.Now.Subtract(this._stepStartTime).TotalSeconds);

            DevToDev.Analytics.CustomEvent("$Tutorial_step_ended", devParams);

            // The event name carries the step name, e.g. "Tutorial_step_ended_SHOP".
            AppsFlyer.trackRichEvent($"Tutorial_step_ended_{stepName}", new Dictionary<string, string>());

            softMask.MaskArea.gameObject.SetActive(false);

            // Undoes the subscription made in ShowStep while index still points at the finishing
            // step.
            EventManager.RemoveEvent(tutorialSteps[index].completeEvent);

            index++;

            // The advanced index is written to user data and synced through DataManager.
            DataManager.instance.userData.tutorialIndex = index;
            DataManager.instance.SynchLocalProgress();

            tutorialBanner.gameObject.SetActive(false);
            tutorialHand.gameObject.SetActive(false);
            this.isTutorialMode = false;

            // Starts the closing fade; OnHide runs only from HideCallback when this fade
            // completes. If the background already has the white color, LockerAnimation returns at
            // once and OnHide is not reached from here.
            LockerAnimation(false);
            // Reaching 5 means step 4 has just finished, so tutorial_over is fired.
            if (index == 5)
            {
                tutorialHand.gameObject.SetActive(false);
                EventManager.FireEvent("tutorial_over", true);
            }
        }

        /// <summary>
        /// Когда обучение закрывается
        /// </summary>
        void OnHide()
        {
            // All steps done: the tutorial-finished code -2 is sent to analytics.
            if (tutorialSteps.Count <= index)
            {
                DevToDev.Analytics.Tutorial(-2);
            }

            // Step 4 has just finished. The restore popup is shown if restore data exists,
            // otherwise progress is saved, and the hints come back.
            if (index == 5)
            {
                AppsFlyer.trackRichEvent("Tutorial_complete_first", new Dictionary<string, string>());
                if (DataManager.instance.RestoreUserData != null)
                {
                    GameController.instance.ShowRestorePopup(DataManager.instance.RestoreUserData);
                }
                else
                {
                    DataManager.instance.SaveProgressToFirebase();
                }
                HintsTutorial.gameObject.SetActive(true); //показывать ли хинты
                
            }
            else if (index == 7)
            {

                AppsFlyer.trackRichEvent("Tutorial_complete_shop", new Dictionary<string, string>());
            }
            else if (index == 9)
            {

                AppsFlyer.trackRichEvent("Tutorial_complete_mini_game", new Dictionary<string, string>());
            }
            else if (index == 10)
            {
                AppsFlyer.trackRichEvent("Tutorial_complete_gnome_upgrade", new Dictionary<string, string>());
                // After the last step the music volume is raised through SoundManager.
                SoundManager.Instance.HighMusicVolume();
            }

            tutorialBanner.gameObject.SetActive(true);

            // Chooses the follow-up for the step just completed. Steps with no case only run
            // CheckToGenerate, hide the manager and wait for outside code to show the next step.
            switch (index)
            {
                // After step 0 a chest is generated and step 1 points at the first frame with a
                // pulsing hand.
                case 1:
                    GameController.instance.packageGenerator.GenerateChest();
                    ShowStep(index, GameController.instance.frameManager.frames[0].gameObject);
                    ShowHandTweenStatic();
                    break;

                // Same as case 1, aimed at the second frame.
                case 2:
                    GameController.instance.packageGenerator.GenerateChest();
                    ShowStep(index, GameController.instance.frameManager.frames[1].gameObject);
                    ShowHandTweenStatic();
                    break;

                // The merge step targets the first frame, and ShowHandTween slides the hand toward
                // the second frame.
                case 3:
                    ShowStep(index, GameController.instance.frameManager.frames[0].gameObject);
                    ShowHandTween();
                    break;

                case 4:
                    // Step 4 waits until a popup closes; ShowProgressStep checks which popup it
                    // was.
                    EventManager.RegisterListener("popup_hide", ShowProgressStep);
                    break;

                case 5:
                    // Step 5 is not shown from here; the pulse starts, then the overlay is hidden.
                    ShowHandTweenStatic();
                    HideHandAnimation();
                    break;

                case 6:
                    GameController.instance.packageGenerator.CheckToGenerate();//спауним экипировку
                    // After step 5 the arrow is attached 350 above cutout 6 to point at the shop,
                    // and the overlay is hidden.
                    ShowYellowArrowAnimation(uiMasks[6], 1.5f, new Vector2(0f, 350f), true);
                    HideHandAnimation();
                    break;

                case 7:
                    // Recalculates item positions first so the hand lands on the first market
                    // gnome's current place.
                    GameController.instance.TopAndBottomItemsPossitionCalc();
                    ShowStep(index, GameController.instance.Market.gnomeItems[0].gameObject);
                    ShowHandTweenStatic();
                    break;

                case 10:
                    // Step 10 points at the first gnome book item.
                    ShowStep(index, GameController.instance.gnomeBookPopup.gnomBookItems[0].gameObject);
                    ShowHandTweenStatic();
                    break;

                // Any step without its own case, including 8 and 9 and the end of the list, only
                // gets CheckToGenerate and a hidden overlay.
                default:
                    GameController.instance.packageGenerator.CheckToGenerate();
                    HideHandAnimation();
                    break;
            }
        }

        /// <summary>
        /// Stays at MinValue until ShowStep runs with a non-negative index.
        /// </summary>
        DateTime _stepStartTime = DateTime.MinValue;

        /// <summary>
        /// Форма прогресса
        /// </summary>
        void ShowProgressStep()
        {
            // Runs on every popup_hide while step 4 is waiting. If the unlock popup is still
            // active, it keeps waiting. Otherwise it unsubscribes itself, stops the merge hand
            // slide without completing it and shows step 4 on the gnome progress object.
            var popup = GameController.instance.unlockGnomePopup;
            if (!popup.gameObject.activeInHierarchy)
            {
                EventManager.RemoveEvent("popup_hide", ShowProgressStep);
                handTween.Kill(false);
                ShowStep(index, GameController.instance.packageGenerator.gnomeProgress.gameObject);//progress
                ShowHandTweenStatic();
            }
        }

        /// <summary>
        /// Converts a world position to canvas coordinates with the canvas center as origin, plus
        /// 85 on y. For example, on a 1080x1920 canvas a viewport point (0.5, 0.25) becomes (540,
        /// 480 + 85) minus (540, 960) = (0, -395).
        /// </summary>
        Vector2 GetPositionOnUI(Transform transform)
        {
            Vector3 screenPosition = GameController.instance.mainCamera.WorldToViewportPoint(transform.position);
            Vector2 screenSize = ((RectTransform)GameController.instance.uiCanvas.transform).sizeDelta;
            Vector2 screenOffset = new Vector2((screenSize.x / 2), (screenSize.y / 2));

            return new Vector2(screenPosition.x * screenSize.x, (screenPosition.y * screenSize.y) + 85f) - screenOffset;
        }

        /// <summary>
        /// Кнопка насчет покупки гнома
        /// </summary>
        public void BuyGnome()
        {
            // Buys the first market gnome and fires buy_gnome, the completion event of step 7,
            // then shows achievements and sends the finished code -2.
            DataManager.instance.userData.sessionCountAfterShopActivation = 1;
            GameController.instance.Market.gnomeItems[0].Buy();
            EventManager.FireEvent("buy_gnome", true);

            GameController.instance.ShowAchievementAndUpgrade();
            GameController.instance.SyncIndicator.SetActive(false);

            DevToDev.Analytics.Tutorial(-2);
        }

        public void UpgradeGnome()
        {
            // Uses initialLevel - 1 as the list position of the gnome book item, then fires the
            // event that closes step 10.
            GameController.instance.gnomeBookPopup.gnomBookItems[PackageGenerator.initialLevel - 1].UpgradeButtonOn();
            EventManager.FireEvent("gnome_book_first", true);
        }

        public void TapOnBarrel()
        {
            // Raises the barrel, then fires the event that closes step 4.
            GameController.instance.packageGenerator.BarrelUp(null);
            EventManager.FireEvent("tap_on_barrel_progress", true);
        }

        public void TapOnProgressBar()
        {
            // Fires the event that closes step 5.
            EventManager.FireEvent("tap_on_barrel_progress_bar", true);
        }

        public void ShowHandTween()
        {
            // Moves the hand's x to the second frame's canvas x over one second with DOTween's
            // default restart loops, so it jumps back each cycle. The tween is kept in handTween
            // so it can be killed later.
            handTween = tutorialHand.rectTransform.DOAnchorPosX(GetPositionOnUI(GameController.instance.frameManager.frames[1].transform).x, 1f).SetLoops(int.MaxValue).Play();
        }

        public void ShowYellowArrowAnimation(RectTransform maskRectTransform, float scale, Vector2 positionVector2, bool toBottom)
        {
            // Kills the previous arrow sequence by its id, so only one arrow animation runs at a
            // time.
            DOTween.Kill("YellowArrowRectTransform", false);

            YellowArrowRectTransform.transform.SetParent(maskRectTransform);
            YellowArrowRectTransform.anchoredPosition = positionVector2;

            Sequence mySequence = DOTween.Sequence().SetId("YellowArrowRectTransform");

            YellowArrowRectTransform.localScale = Vector3.one * scale;

            // Pointing down: the arrow is turned 180 degrees and bobs 100 units down and back.
            // Otherwise it is turned 90 degrees and bobs 45 units to the right.
            if (toBottom)
            {
                YellowArrowRectTransform.transform.rotation = Quaternion.Euler(Vector3.forward * -180f);
                mySequence.Insert(0, YellowArrowRectTransform.DOAnchorPosY(positionVector2.y - 100f, 0.8f).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.OutQuad));
            }
            else
            {
                YellowArrowRectTransform.transform.rotation = Quaternion.Euler(Vector3.forward * -90f);
                mySequence.Insert(0, YellowArrowRectTransform.DOAnchorPosX(positionVector2.x + 45f, 0.8f).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.OutQuad));
            }


            // The size swings between scale and scale / 1.25, e.g. 1.5 to 1.2.
            mySequence.Insert(0, YellowArrowRectTransform.transform.DOScale((Vector3.one * scale) / 1.25f, 0.8f).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.OutQuad));

            mySequence.Play();
        }


        /// <summary>
        /// Pulses a hand from size 1 to 1.3 and back every 0.5 seconds. With barelHand set, the
        /// barrel hand is used and switched on. The tween is stored in handTween either way.
        /// </summary>
        public void ShowHandTweenStatic(Boolean barelHand = false)
        {
            RectTransform handRect = tutorialHand.rectTransform;
            if (barelHand)
            {
                handRect = tutorialHandBarel.rectTransform;
                tutorialHandBarel.gameObject.SetActive(true);
            }

            handRect.localScale = Vector3.one;
            handTween = handRect.DOScale(1.3f, 0.5f).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.OutCirc).Play();
        }

        public void ShowHandTweenOnBarrell()
        {
            // Through step 6 the barrel hand stays hidden.
            if (index <= 6)
            {
                tutorialHandBarel.gameObject.SetActive(false);
                return;
            }
            RectTransform handRect = tutorialHandBarel.rectTransform;
            tutorialHandBarel.gameObject.SetActive(true);

            // The pulse is created only while handTweenBarrell is null, so repeat calls just
            // reactivate the hand.
            if (handTweenBarrell == null)
            {
                handRect.localScale = Vector3.one;
                handTweenBarrell = handRect.DOScale(1.3f, 0.5f).SetLoops(int.MaxValue, LoopType.Yoyo).SetEase(Ease.OutCirc).Play();
            }
        }

        /// <summary>
        /// Latest hand tween, killed by ShowProgressStep, HideCallback and Reset.
        /// </summary>
        [Space]
        Tween handTween;
        public Tween handTweenBarrell;
        GameObject tutorialObject;

        #endregion

        #region Locker Componenets

        /// <summary>
        /// Locker animation.
        /// 
        ///  open - open or not
        /// </summary>
        public void LockerAnimation(bool open)
        {
            // The current background color acts as state: asking for the color it already has
            // returns at once, so repeated calls do nothing. Otherwise popups are blocked through
            // PopupManager, or GameController if there is none, until the fade's callback runs.
            if (open)
            {
                if (this.backgroundLockerImage.color != this.bgColorBlackColor)
                {
                    this.backgroundLockerImage.color = this.bgColorBlackColor;
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (this.backgroundLockerImage.color != this.bgColorWhiteColor)
                {
                    this.backgroundLockerImage.color = this.bgColorWhiteColor;
                }
                else
                {
                    return;
                }
            }

            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.PopupBlocker.SetActive(true);
            }
            else
            {
                GameController.instance.PopupBlocker.SetActive(true);
            }
            float duration = 0f;

            Sequence sequence = DOTween.Sequence();
            if (open)
            {
                duration = 0.4f;
                // Whatever the guard above set, the fade restarts from the opposite color.
                this.backgroundLockerImage.color = this.bgColorWhiteColor;

                sequence.Insert(0f, this.backgroundLockerImage.DOColor(this.bgColorBlackColor, duration));
                sequence.Play();

                // Both the kill handler and a timed Invoke at the fade's length set the final dark
                // color, so the background ends dark even if the sequence is killed early.
                sequence.onKill = SetBgColorBlack;
                sequence.onComplete = () =>
                {
                    // Unblocks popups and runs the onShow callback once the dark fade finishes.
                    ShowCallback();
                };

                Invoke("SetBgColorBlack", duration);
                // The background is made visible here and hidden again in HideCallback.
                this.backgroundLockerImage.gameObject.SetActive(true);
            }
            else
            {
                duration = 0.3f;

                this.backgroundLockerImage.color = this.bgColorBlackColor;

                sequence.Insert(0f, this.backgroundLockerImage.DOColor(this.bgColorWhiteColor, duration));
                sequence.Play();

                sequence.onComplete = () =>
                {
                    // This completion handler is what leads to OnHide and the next step.
                    HideCallback();
                };

            }

        }

        /// <summary>
        /// Target of the fade's kill handler and of the timed Invoke.
        /// </summary>
        void SetBgColorBlack()
        {
            this.backgroundLockerImage.color = this.bgColorBlackColor;
        }

        void ShowCallback()
        {
            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.PopupBlocker.SetActive(false);
            }
            else
            {
                GameController.instance.PopupBlocker.SetActive(false);
            }

            if (onShow != null)
            {
                this.onShow();
                // Cleared after use so a later open doesn't run it again.
                this.onShow = null;
            }
        }

        void HideCallback()
        {
            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.PopupBlocker.SetActive(false);
            }
            else
            {
                GameController.instance.PopupBlocker.SetActive(false);
            }

            // Stops the hand animation before the next step may start a new one.
            this.handTween.Kill();

            // The background is hidden before OnHide, because ShowStep can run from OnHide and
            // shows it again.
            this.backgroundLockerImage.gameObject.SetActive(false);

            this.OnHide();
        }

        /// <summary>
        /// Reset state to default
        /// </summary>
        public void Reset()
        {
            // Cancels pending Invoke calls (the upgrade gnome reveal and the color snap), stops
            // the hand tween and hides the overlay; index and isTutorialMode are left as they are.
            CancelInvoke();
            this.handTween.Kill();

            gameObject.SetActive(false);
        }

        #endregion
    }
}

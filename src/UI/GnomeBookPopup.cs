/*
 * Paged catalog of gnomes. Show resets to the first page, and InitGnoms fills the GnomBookItem
 * slots with consecutive levels, marking those below the player's unlock level as active. PageLeft
 * and PageRight shift the start index by the slot count and rebuild. Each hide counts toward a
 * threshold and may show an interstitial ad when a purchase was made and the popup stayed open
 * long enough; BoughtSomething is cleared on every enable. Separate helpers pick a skin for the
 * tool animation and play a tweened hammer upgrade animation aimed at a given gnome.
 */
using System.Collections.Generic;
using DG.Tweening;
using Manager;
using UnityEngine;
using UnityEngine.UI;
using Spine.Modules.SkeletonGraphic;
using System;

namespace UI
{
    public class GnomeBookPopup : Popup
    {
        public AudioClip GnomebookSound;

        public Text pageNumberText;
        public RectTransform ItemContentRectTransform;
        public List<GnomBookItem> gnomBookItems;
        public GnomBookItem GnomBookItemPrefab;
        public GnomBookItem TempGnomBookItem;

        public Image LockerImage;

        [Header("Plus notification")]
        public RectTransform PlusNotificationRectTransform;

        [Header("Hummer update elements")]
        public GameObject HummerUpdateAnimGameObject;
        public Image NewHummerImage;
        public AnimationCurve HummerScaleAnimationCurve;
        public AnimationCurve HummerRotationAnimationCurve;
        public SkeletonGraphic ToolAnimation;

        private int _closeCount;
        /// <summary>
        /// Cleared in OnEnable and again each time the close counter reaches its threshold.
        /// </summary>
        public bool BoughtSomething;

        /// <summary>
        /// Zero-based index of the first level on the current page, moved only in steps of the slot
        /// count.
        /// </summary>
        private int startLevel;

        public GnomBookItem AdGnome { get; set; }

        private void OnEnable()
        {
            BoughtSomething = false;
        }

        public void SetSkinForToolAnimation(string level, int upgradeLevel)
        {
            // Tries "<level>H<upgrade>" first (level "3" with upgrade 2 gives "3H2"), then the
            // plain level skin, then skin "1".
            string key = level + "H" + upgradeLevel;

            // The skeleton is built on first use, seeded with the level as its initial skin.
            if (ToolAnimation.Skeleton == null)
            {
                ToolAnimation.initialSkinName = level;
                ToolAnimation.Initialize(true);
            }

            if (ToolAnimation.Skeleton.data.FindSkin(key) != null)
            {
                ToolAnimation.Skeleton.SetSkin(key);
            }
            else if (ToolAnimation.Skeleton.data.FindSkin(level) != null)
            {
                ToolAnimation.Skeleton.SetSkin(level);
            }
            else
            {
                ToolAnimation.Skeleton.SetSkin("1");
            }

            ToolAnimation.Skeleton.SetToSetupPose();
        }

        public void PageLeft()
        {
            if (startLevel == 0)
            {
                return;
            }
            else
            {
                // startLevel is nonzero here and only ever changes by the slot count, so it cannot
                // go negative.
                startLevel -= gnomBookItems.Count;
                InitGnoms();
            }
        }

        public void PageRight()
        {
            // Moves forward only when the next page would start at an existing animation index.
            if (startLevel + gnomBookItems.Count < GameController.instance.factory.GnomeAnimation.Count)
            {
                startLevel += gnomBookItems.Count;
                InitGnoms();
            }
            else
            {
                return;
            }
        }

        public void GnomebookTutorialSound()
        {
            SoundManager.Instance.LowMusicVolume();
            SoundManager.Instance.PlaySingle(GnomebookSound, 0.4f, true);
        }

        public void CheckForEnableButtons()
        {
            foreach (var item in gnomBookItems)
            {
                item.CheckToEnableBuyButton();
            }
        }

        private void InitGnoms()
        {
            int animationsCount = GameController.instance.factory.GnomeAnimation.Count;

            // When the list starts empty, one slot is created per animation, so a single page then
            // covers every gnome.
            if (gnomBookItems.Count == 0)
            {
                for (int i = 0; i < animationsCount; i++)
                {
                    var item = Instantiate(GnomBookItemPrefab, ItemContentRectTransform);
                    gnomBookItems.Add(item);
                }
                // One extra item is created at the same time, hidden along with its background
                // image.
                TempGnomBookItem = Instantiate(GnomBookItemPrefab, ItemContentRectTransform);
                TempGnomBookItem.gameObject.SetActive(false);
                TempGnomBookItem.BackgroundImage.gameObject.SetActive(false);
            }

            // The page number is 1-based: startLevel 0 gives page 1, and a startLevel equal to the
            // slot count gives page 2.
            pageNumberText.text = (startLevel / gnomBookItems.Count + 1).ToString();

            int unlockLevel = DataManager.instance.userData.unlockLevel;

            int index = 0;

            for (int i = 0; i < gnomBookItems.Count; i++)
            {
                index = startLevel + i;

                if (index < animationsCount)
                {
                    gnomBookItems[i].gameObject.SetActive(true);
                    // Items take 1-based levels, so slot 0 on the first page shows level 1.
                    gnomBookItems[i].SetGnomInfo(index + 1);

                    // A level is active when its zero-based index is below unlockLevel; with
                    // unlockLevel 3, levels 1 to 3 are active.
                    if (index < unlockLevel)
                    {
                        gnomBookItems[i].SetIsGnomActiv(true);
                    }
                    else
                    {
                        gnomBookItems[i].SetIsGnomActiv(false);
                    }
                }
                else
                {
                    // Slots past the last animation are hidden.
                    gnomBookItems[i].gameObject.SetActive(false);
                }
            }
            CheckForEnableButtons();
        }

        public void ActivateNotification()
        {
            PlusNotificationRectTransform.gameObject.SetActive(true);
        }

        public override void Show()
        {
            DevToDev.Analytics.CustomEvent("$Gnome_book_open");
            base.Show();
            // Every opening returns to the first page.
            startLevel = 0;
            InitGnoms();
            PlusNotificationRectTransform.gameObject.SetActive(false);
            EventManager.FireEvent("gnome_book_unlocked", true);
        }

        public override void Hide()
        {
            DevToDev.Analytics.CustomEvent("$Gnome_book_close");
            base.Hide();
            CalcShowInterstitialAds();
        }

        public void CalcShowInterstitialAds()
        {
            // The counter rises on every hide and resets to zero once it reaches the A/B-test
            // threshold. The ad then shows only if something was bought and PopupOpenTime meets
            // the A/B stay threshold. BoughtSomething is cleared at each threshold either way.
            _closeCount++;
            if (_closeCount >= GameController.instance.AbTestingManager.CurrentTestingData.InterstitialAdsPopupCloseCount)
            {
                _closeCount = 0;
                if (BoughtSomething && PopupOpenTime >= GameController.instance.AbTestingManager.CurrentTestingData.InterstitialAdsStayOnPopupTime)
                {
                    AdsManager.instance.ShowInterstititial();
                    UnityEngine.Debug.Log("ShowInterstititial: Gnomebook");
                }
                BoughtSomething = false;
            }
        }

        public void HummerAnimation(int gnomeIndex, int updateIndex, RectTransform gnomeRectTransform)
        {
            HummerUpdateAnimGameObject.gameObject.SetActive(true);
            
            var rectTransformHammer = NewHummerImage.GetComponent<RectTransform>();
            // The hammer starts invisible at scale zero, 21 units above its anchor and tilted 50
            // degrees.
            rectTransformHammer.localScale = Vector3.zero;
            rectTransformHammer.anchoredPosition = Vector2.up * 21;
            rectTransformHammer.rotation = Quaternion.Euler(Vector3.forward * 50);

            var seq = DOTween.Sequence();

            // Timeline: grow to 0.725 over 0.4 s; bob up to 60 units with three 0.5 s yoyo loops;
            // rotate to 70 degrees from 0.3 s over 1.5 s; then at 1.75 s shrink to zero while
            // flying toward the gnome for 0.3 s.
            seq.Insert(0, rectTransformHammer.DOScale(Vector3.one * 0.725f, 0.4f).SetEase(HummerScaleAnimationCurve));
            seq.Insert(0, rectTransformHammer.DOLocalMove(Vector3.up * 60, 0.5f).SetLoops(3,LoopType.Yoyo).SetEase(Ease.InOutSine));
            seq.Insert(0.3f, rectTransformHammer.DOLocalRotate(Vector3.forward * 70, 1.5f).SetEase(HummerRotationAnimationCurve));
            seq.Insert(1.75f, rectTransformHammer.DOScale(Vector3.zero, 0.3f));

            // Move hammer to gnome
            var originalParent = gnomeRectTransform.parent;
            // Reparents the gnome to this popup just long enough to read its anchored position in
            // the popup's space, then puts it back.
            gnomeRectTransform.SetParent(transform);
            var destination = gnomeRectTransform.anchoredPosition;
            gnomeRectTransform.SetParent(originalParent);

            // The flight ends 50 units above that position.
            seq.Insert(1.75f, NewHummerImage.GetComponent<RectTransform>().DOLocalMove(destination + Vector2.up * 50, 0.3f));

            seq.Play();
        }
    }
}

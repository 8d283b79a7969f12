/*
 * Shows one gnome level in the gnome book: its Spine animation, its upgrade level (1 to 4), the
 * price of the next upgrade and a buy button, and runs the paid or free upgrade. SetGnomInfo must
 * run first, because it sets indexNumber, the index text and UpgradeLevel, which the other methods
 * use as keys into DataManager's per-level dictionaries. SetIsGnomActiv chooses the locked, info
 * or upgrade view, and ViewUpdate draws the unlocked view. UpgradeGnome changes the stored data at
 * once, then plays a hammer animation and a tween sequence whose callbacks raise the visible level
 * partway through.
 */
using System;
using System.Collections.Generic;
using DevToDev;
using UnityEngine;
using UnityEngine.UI;
using Spine.Modules.SkeletonGraphic;
using Manager;
using Sequence = DG.Tweening.Sequence;
using Spine;
using DG.Tweening;
using I2.Loc;

namespace UI
{
    public class GnomBookItem : MonoBehaviour
    {
        [Header("Sounds")]
        public AudioClip GnomeUpgradeAudioClip;
        public AudioClip WaponUpgradeAudioClip;
        [Space]
        public Text index;
        public SkeletonGraphic GnomeAnima;

        [Header("BG colors")] public Color FirstLevelColor;
        public Color SecondLevelColor;
        public Color ThirdLevelColor;
        public Color MaxLevelColor;
        [Space]
        public Color GnomUpgradeOpenLevelColor;
        [Space]
        public Color BlusePlusColor;
        public Color YellowPlusColor;
        public Color PurplePlusColor;
        [Space]
        public Image BackgroundImage;
        public RectTransform GnomeBackgroundImage;
        public Image NumberBackgroundImage;
        [Space] 
        public RectTransform UpgradeBox;
        public RectTransform MaxLevelBox;
        public RectTransform LockedBox;
        public RectTransform ComingSoonBox;
        public RectTransform ComingSoonNoWaponBox;
        public RectTransform InfoBox;
        public RectTransform UnlockLevelInfoBox;
        [Space]
        public Text CurernLevelText;
        [Space]
        public Button InfoButton;
        public Button InfoGnomButton;
        [Space]
        public RectTransform FreButtonRectTransform;
        
        public Text CoinCountText;
        public Text PlusCountText;

        [Space]
        [Header("Animation elements")]
        public AnimationCurve GnomItemAnimationCurve;
        public AnimationCurve ShineAnimationCurve;
        public AnimationCurve BackgroundAnimationCurve;
        
        public RectTransform ShineRectTransform;
        public Image GlowImage;
        public ParticleSystem CuxParticleSystem;
        [Header("Interactble items")]

        public Text buttonText;
        public Sprite DisabledBtn;
        public Sprite EnabledBtn;
        public Color DisabledBtnColor;
        public Color EnabledBtnColor;
        public RectTransform DisabledLockImage;
        public RectTransform EnabledTextRectTransform;
        public Image CoinbackgroundImage;
        public Button BuyButton;
        
        [Space]
        public Image AdImage;
        public Sprite AdAndroidSprite;

        /// <summary>
        /// Upgrade level shown by this item, 1 to 4; SetGnomInfo loads it from gnomeUpgradeByLevel
        /// and the upgrade sequence raises it by one, stopping at 4.
        /// </summary>
        public int UpgradeLevel = 1;
        private decimal earnAmount;
        private int indexNumber;

        /// <summary>
        /// The first upgrade of the starting level is free.
        /// </summary>
        private bool IsFreeUpgrade
        {
            // True only for the item whose level equals PackageGenerator.initialLevel while it is
            // still at upgrade level 1; the price text, the buy check and the charge all treat
            // that upgrade as costing 0.
            get { return indexNumber == PackageGenerator.initialLevel && UpgradeLevel == 1; }
        }

        private void Awake()
        {
            AdImage.sprite = AdAndroidSprite;
        }

        /// <summary>
        /// Looks up the animation entry by LevelId and rebuilds the SkeletonGraphic at 0.35 scale.
        /// It then stores lvl as indexNumber and in the index text before calling Init, because
        /// Init and SetSkinByUpgradeLevel read those values as dictionary keys.
        /// </summary>
        public void SetGnomInfo(int lvl)
        {
            GnomeAnimationInfo animationInfo = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);
                    
            if (animationInfo == null)
            {
                print("FUCKIN gnome not found (Evlerix :D)" + lvl);
            }
            // If no entry has this LevelId, animationInfo is null, so the first member access
            // throws and the catch logs it; the level, upgrade level and price then stay unset,
            // while the shine and glow below are hidden either way.
            try
            {
                GnomeAnima.gameObject.SetActive(true);
                GnomeAnima.skeletonDataAsset = animationInfo.Data;
                GnomeAnima.initialSkinName = animationInfo.AnimationName;
                GnomeAnima.transform.localScale = 0.35f * Vector3.one;
                GnomeAnima.Initialize(true);
                index.text = lvl.ToString();
                indexNumber = lvl;
                UpgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[indexNumber.ToString()];
                Init(lvl.ToString());
            }
            catch (Exception e) { Debug.LogException(e); }
            ShineRectTransform.gameObject.SetActive(false);
            GlowImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Makes sure a stored next-upgrade price exists for this level, then shows it and
        /// refreshes the buy button and the skin. The seeded price is chosen by indexNumber, not by
        /// the level argument, so the two must already match, as SetGnomInfo ensures.
        /// </summary>
        public void Init(string level)
        {
            var shopPrices = DataManager.instance.userData.shopGnomeCosts;
            if (!shopPrices.ContainsKey(level))
            {
                // Seed prices: level 2 starts at SHOP_FIRST_COST, level 1 at 0 (shown as free),
                // and any other level at its gnomePriceInShopByLevel entry; a price that is
                // already stored is never overwritten here.
                if (indexNumber == 2)
                {
                    shopPrices.Add(level, DataManager.SHOP_FIRST_COST.ToString());
                }
                else if (indexNumber == 1)
                {
                    shopPrices.Add(level, "0");
                }
                else
                {
                    shopPrices.Add(level, DataManager.instance.gnomePriceInShopByLevel[indexNumber].ToString());
                }
            }

            // Prices are kept as strings and parsed as decimal, so a stored value that is not a
            // number throws here.
            var shopCost = decimal.Parse(shopPrices[level]);
            Debug.Log("coins = " + shopCost);
            SetBuyButtonText(shopCost); 
            CheckToEnableBuyButton();
            SetSkinByUpgradeLevel();
        }

        /// <summary>
        /// Applies the skin for the stored upgrade level. Level 1 keeps the initial skin; level n
        /// above 1 uses the initial skin name plus "H" and n-1, so an initial skin "A" at level 3
        /// asks for "AH2". If the skeleton data has no skin of that name, the current skin is left
        /// as it is.
        /// </summary>
        private void SetSkinByUpgradeLevel()
        {
            int upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[index.text];
            Debug.Log("DataManager.instance.userData.gnomeUpgradeByLevel = " +
                      DataManager.instance.userData.gnomeUpgradeByLevel.Count);
            Debug.Log("upgradeLevel = " + upgradeLevel);
            if (upgradeLevel > 1)
            {
                string animationName = GnomeAnima.initialSkinName + "H" + (upgradeLevel - 1);
                Debug.Log("animationname = " + animationName + " skin: " + GnomeAnima.Skeleton.data.FindSkin(animationName) + " :");
                if (GnomeAnima.Skeleton.data.FindSkin(animationName) != null)
                {
                     GnomeAnima.Skeleton.SetSkin(animationName);
                }
            }
            // Resets bones and slots to the setup pose so the attachments of the chosen skin are
            // shown.
            GnomeAnima.Skeleton.SetToSetupPose();
        }
        /// <summary>
        /// Acts only while UpgradeBox is active in the hierarchy, so max-level, coming-soon and
        /// locked items keep their earlier button look. An item is buyable if it is the free first
        /// upgrade or the user has enough coins for the stored price; the enabled text and the lock
        /// icon are always shown opposite each other.
        /// </summary>
        public void CheckToEnableBuyButton()
        {
            if (!UpgradeBox.gameObject.activeInHierarchy) 
                return;
            
            
            var isBuyable = IsFreeUpgrade
                || DataManager.instance.HasEnoughCoins(decimal.Parse(DataManager.instance.userData.shopGnomeCosts[indexNumber.ToString()]));
            if (isBuyable)
            {
                BuyButton.image.sprite = EnabledBtn;
                CoinbackgroundImage.color = EnabledBtnColor; 
            }
            else
            {
                BuyButton.image.sprite = DisabledBtn;
                CoinbackgroundImage.color = DisabledBtnColor; 
            }
            
            EnabledTextRectTransform.gameObject.SetActive(isBuyable);
            DisabledLockImage.gameObject.SetActive(!isBuyable);
            
        }

        /// <summary>
        /// First turns on the level label, the free button and the upgrade box; later checks may
        /// hide some of them again, so the order of the blocks matters.
        /// </summary>
        public void ViewUpdate()
        {
            CurernLevelText.transform.parent.gameObject.SetActive(true);
            FreButtonRectTransform.gameObject.SetActive(true);
            UpgradeBox.gameObject.SetActive(true);
            
            // Levels 1 to 3 each pick a background colour; level 4 swaps the upgrade box for the
            // max-level box; any other value falls back to the level 1 colour.
            if (UpgradeLevel == 1)
            {
                BackgroundImage.color = FirstLevelColor;
                NumberBackgroundImage.color = FirstLevelColor;
            }
            else if (UpgradeLevel == 2)
            {
                BackgroundImage.color = SecondLevelColor;
                NumberBackgroundImage.color = SecondLevelColor;
            }
            else if (UpgradeLevel == 3)
            {
                BackgroundImage.color = ThirdLevelColor;
                NumberBackgroundImage.color = ThirdLevelColor;
            }
            else if (UpgradeLevel == 4)
            {
                MaxLevelBox.gameObject.SetActive(true);
                UpgradeBox.gameObject.SetActive(false);
                BackgroundImage.color = MaxLevelColor;
                NumberBackgroundImage.color = MaxLevelColor;
            }
            else
            {
                BackgroundImage.color = FirstLevelColor;
                NumberBackgroundImage.color = FirstLevelColor;
            }
            // The plus text is the income bonus of the next upgrade, matching the percent
            // UpgradeGnome adds: level 1 shows +15% (for reaching 2), level 2 shows +30% and level
            // 3 shows +50%. Level 4 shows the localized max text, hides the free button and leaves
            // PlusCountText unchanged.
            switch (UpgradeLevel)
            {
                case 1:
                    PlusCountText.text = "+15%";
                    CurernLevelText.text = "Lvl 1";
                    PlusCountText.color = BlusePlusColor;
                    break;
                case 2:
                    PlusCountText.text = "+30%";
                    CurernLevelText.text = "Lvl 2";
                    PlusCountText.color = PurplePlusColor;
                    break;
                case 3:
                    PlusCountText.text = "+50%";
                    CurernLevelText.text = "Lvl 3";
                    PlusCountText.color = YellowPlusColor;
                    break;
                case 4:
                    CurernLevelText.text = LocalizationManager.GetTranslation("Sheet1/Max_level");
                    FreButtonRectTransform.gameObject.SetActive(false);
                    break;
            }

            // Means indexNumber >= unlockLevelInShop: such levels show coming soon instead of the
            // upgrade box, unless the user's unlockLevel equals the number of gnome animation
            // entries. With unlockLevelInShop 5, for example, level 5 shows coming soon until that
            // condition holds.
            if ((indexNumber > (DataManager.instance.unlockLevelInShop - 1)) && ((DataManager.instance.userData.unlockLevel) != GameController.instance.factory.GnomeAnimation.Count))
            {
                UpgradeBox.gameObject.SetActive(false);
                ComingSoonBox.gameObject.SetActive(true);
            }

            // Levels below the starting level are hidden entirely.
            if (PackageGenerator.initialLevel > indexNumber)
            {
                gameObject.SetActive(false);
            }
            
            // Runs last so it sees the final UpgradeBox state, and returns early if that box was
            // hidden above.
            CheckToEnableBuyButton();
        }

        /// <summary>
        /// Callers pass UpgradeLevel + 1 to preview the colour of the next level; from level 4 that
        /// gives 5, which falls back to the level 1 colour.
        /// </summary>
        public Color GetUpgradeLevelBackgroundColor(int upgradeLevelIndex)
        {
            switch (upgradeLevelIndex)
            {
                case 2: return SecondLevelColor;
                case 3: return ThirdLevelColor;
                case 4: return MaxLevelColor;
                default: return FirstLevelColor;
            }
        }

        /// <summary>
        /// Logs the tap and passes this level to the info popup, which loads the gnome and opens
        /// itself.
        /// </summary>
        public void OpenMoreInfoAboutGnom()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick("Gnome_info", GetType().Name);
            GameController.instance.gnomBookItemInfoPopup.SetActiveGnomeAnimation(indexNumber);
        }

        /// <summary>
        /// Resets the item with SetItemDefaultView, then picks its view. An active gnome turns
        /// white and gets the full upgrade view once the user's unlockLevel reaches
        /// GameController.GnomeBookUnlockLevel; before that it shows only InfoBox. An inactive
        /// gnome stays black: the item at exactly GnomeBookUnlockLevel is tinted with
        /// GnomUpgradeOpenLevelColor and shows the unlock info box, and any other item shows
        /// LockedBox.
        /// </summary>
        public void SetIsGnomActiv(bool isActive)
        {
            SetItemDefaultView();
            if (isActive)
            {
                GnomeAnima.color = Color.white;
                InfoGnomButton.interactable = true;
                InfoButton.interactable = true;
                InfoButton.gameObject.SetActive(true);
                int unlockLevel = DataManager.instance.userData.unlockLevel;
                
                if (unlockLevel > (GameController.GnomeBookUnlockLevel - 1))
                {
                    ViewUpdate();
                }
                else
                {
                    InfoButton.gameObject.SetActive(false);
                    InfoBox.gameObject.SetActive(true);
                }
            }
            else
            {
                if (indexNumber == GameController.GnomeBookUnlockLevel)
                {
                    BackgroundImage.color = GnomUpgradeOpenLevelColor;
                    NumberBackgroundImage.color = GnomUpgradeOpenLevelColor;
                    UnlockLevelInfoBox.gameObject.SetActive(true);
                }
                else
                {
                    LockedBox.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Stores this item as the popup's AdGnome before requesting the video ad with the
        /// free_gnome_upgrade placement, so the popup holds the item the ad was for.
        /// </summary>
        public void FreeButtonOn()
        {
            SettingsPopup.TapTicios();
            AnalyticsTracker.Instance.TrackPopupButtonClick("Free_button", GetType().Name, indexNumber);
            GameController.instance.gnomeBookPopup.AdGnome = this;
            AdsManager.instance.ShowVideoAd("free_gnome_upgrade");
        }
        /// <summary>
        /// Silhouette state used by both locked and active items: a black tint and a disabled gnome
        /// info button. If InfoButton is not assigned, it stops there and leaves colours and boxes
        /// untouched; otherwise it hides every box and the level label, so the caller turns on only
        /// what it needs.
        /// </summary>
        public void SetItemDefaultView()
        {
            GnomeAnima.color = Color.black;
            InfoGnomButton.interactable = false;
            
            if (InfoButton == null) return;
            
            InfoButton.interactable = false;
            InfoButton.gameObject.SetActive(false);
            BackgroundImage.color = FirstLevelColor;
            NumberBackgroundImage.color = FirstLevelColor;
            MaxLevelBox.gameObject.SetActive(false);
            UpgradeBox.gameObject.SetActive(false);
            ComingSoonBox.gameObject.SetActive(false);
            ComingSoonNoWaponBox.gameObject.SetActive(false);
            InfoBox.gameObject.SetActive(false);
            UnlockLevelInfoBox.gameObject.SetActive(false);
            LockedBox.gameObject.SetActive(false);
            CurernLevelText.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Checks coins against 0 for the free upgrade and against the stored price otherwise. It
        /// still passes the full stored price on, because UpgradeGnome derives the next price from
        /// it and skips the charge itself when the upgrade is free.
        /// </summary>
        public void UpgradeButtonOn()
        {
            AnalyticsTracker.Instance.TrackPopupButtonClick("Upgrade_button", GetType().Name, indexNumber);
            var dataManager = DataManager.instance;
            var shopCosts = dataManager.userData.shopGnomeCosts;
            var level = indexNumber.ToString();
            var shopCost = decimal.Parse(shopCosts[level]);
            var priceToBuy = shopCost;
            if (IsFreeUpgrade)
            {
                priceToBuy = 0;
            } 

            if (dataManager.HasEnoughCoins(priceToBuy))
            {
                UpgradeGnome(shopCost, dataManager,shopCosts, level);
                GameController.instance.gnomeBookPopup.BoughtSomething = true;
            }
        }

        /// <summary>
        /// Only records that this level was upgraded with the free button; no price or level
        /// changes here.
        /// </summary>
        public void UpgradeDataFreeButton()
        {
            DataManager.instance.userData.gnomeUpgradedByFreeButton[indexNumber.ToString()] = true;
        }
        
        
        /// <summary>
        /// Data changes (charge, next price, stored upgrade level, income) happen synchronously in
        /// this call. UpgradeLevel and the visible level change later, in the tween's 0.7 s
        /// callback, so code that reads UpgradeLevel right after this call still sees the old
        /// level.
        /// </summary>
        public void UpgradeGnome(decimal shopCost, DataManager dataManager, Dictionary<string, string> shopCosts, string level)
        {
            // The analytics call takes an int, so prices above int.MaxValue are sent as
            // int.MaxValue.
            var shopCostToInt = shopCost < int.MaxValue ? (int)shopCost : int.MaxValue;
            Analytics.InAppPurchase("upgrade_gnome", "upgrade", 1, shopCostToInt, "gold");
            // A free upgrade is not charged, as its button says.
            if (!IsFreeUpgrade)
                dataManager.Buy(shopCost);
            
            // After the first level or first upgrade, a price equal to SHOP_FIRST_COST is replaced
            // by the level's gnomePriceInShopByLevel entry, and any other price is multiplied by
            // SHOP_ITEM_COST_MULTIPLYER (100 with a multiplier of 2 becomes 200). Level 1 at
            // upgrade level 1 instead takes level 2's stored price divided by
            // SHOP_COST_MULTIPLYER, so a stored "2" entry must exist.
            if(indexNumber > 1 || UpgradeLevel > 1) {
                if (shopCost == DataManager.SHOP_FIRST_COST)
                {
                    
                    shopCosts[level] = DataManager.instance.gnomePriceInShopByLevel[indexNumber].ToString();
                }
                else
                {
                    shopCost *= DataManager.SHOP_ITEM_COST_MULTIPLYER;
                    shopCosts[level] = shopCost.ToString();
                }
            }
            else
            {
                shopCosts[level] = (decimal.Parse(shopCosts["2"]) / DataManager.SHOP_COST_MULTIPLYER).ToString();
            }
    
            // Receives the level before the increment, since UpgradeLevel rises only in the
            // sequence callback.
            GameController.instance.gnomeBookPopup.SetSkinForToolAnimation(level, UpgradeLevel);
            CheckToEnableBuyButton();
            DataManager.instance.UpdateAchievementProgress(AchievementData.TINY_SPENDER, 1); // 2-тип ачивки (прокачка гнома) | 1-значение ачивки
            SoundManager.Instance.PlaySingle(WaponUpgradeAudioClip, 0.4f, true);

            //Full upgrade animation
            RectTransform BackgroundImageRectTransform = BackgroundImage.GetComponent<RectTransform>();
            // Puts the background back at rest before the sequence is built, since the tweens
            // below rotate, move and scale it.
            BackgroundImageRectTransform.anchoredPosition = Vector2.zero;
            BackgroundImageRectTransform.localScale = Vector3.one;
            BackgroundImageRectTransform.localRotation = Quaternion.EulerAngles(Vector3.zero);

            // Timeline in seconds: from 0 to 1 the background tilts and grows to 1.3 while the
            // gnome grows to 0.65 and drops 150. At 1 both do a short yoyo shake, and the
            // background jolts left 50, right 20 and back to zero by 1.18.
            Sequence seq = DOTween.Sequence();
            seq.Insert(0, BackgroundImageRectTransform.DOLocalRotate(Vector3.forward * -6.85f, 1f).SetEase(BackgroundAnimationCurve));
            seq.Insert(1, BackgroundImageRectTransform.DOLocalRotate(Vector3.forward, 0.09f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo));
            seq.Insert(1, BackgroundImageRectTransform.DOLocalMove(Vector3.left * 50, 0.08f).SetEase(Ease.OutCubic));
            seq.Insert(1.08f, BackgroundImageRectTransform.DOLocalMove(Vector3.right * 20, 0.05f));
            seq.Insert(1.13f, BackgroundImageRectTransform.DOLocalMove(Vector3.zero, 0.05f));
            seq.Insert(0, BackgroundImageRectTransform.DOScale(Vector3.one * 1.3f, 1f).SetEase(BackgroundAnimationCurve));
            
            seq.Insert(0, GnomeBackgroundImage.DOLocalRotate(Vector3.forward * 8f, 1f).SetEase(GnomItemAnimationCurve));

            var gnomeRectTransform = GnomeAnima.GetComponent<RectTransform>();
            var baseGnomPosition = (Vector3) gnomeRectTransform.anchoredPosition;

            seq.Insert(0, gnomeRectTransform.DOScale(Vector3.one * 0.65f, 1f).SetEase(GnomItemAnimationCurve));
            seq.Insert(1, gnomeRectTransform.DOScale(Vector3.one * 0.325f, 0.1f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo));
            seq.Insert(0, gnomeRectTransform.DOLocalMove(Vector3.down * 150f, 1f).SetEase(GnomItemAnimationCurve));
            seq.Insert(1, gnomeRectTransform.DOLocalMove(baseGnomPosition + Vector3.left * 20, 0.1f).SetLoops(2, LoopType.Yoyo));

            // The shine starts 900 to the left and sweeps right from 0.2 s.
            ShineRectTransform.anchoredPosition = Vector2.left * 900;

            seq.Insert(0.2f, ShineRectTransform.DOLocalMove(Vector2.right * 50, 1).SetEase(ShineAnimationCurve));
            // At 0.7 s the visible level rises, capped at 4, and the view and price text are
            // redrawn; shopCosts already holds the new price from earlier in this method, so the
            // new price is shown.
            seq.InsertCallback(0.7f, () =>
            {
                if (UpgradeLevel < 4) UpgradeLevel++;
                ViewUpdate();
                SetBuyButtonText(decimal.Parse(shopCosts[level])); 
            });
            
            seq.Insert(0.2f, GlowImage.GetComponent<RectTransform>()
                .DOScale(Vector3.one * 25f, 0.3f).SetEase(BackgroundAnimationCurve));
            
            CuxParticleSystem.gameObject.SetActive(false);
            // At 0.2 s the upgrade sound plays, the glow appears and the particles restart; at 0.5
            // s the glow is hidden again.
            seq.InsertCallback(0.2f, () =>
            {
                SoundManager.Instance.PlaySingle(GnomeUpgradeAudioClip, 0.4f, true);
                GlowImage.gameObject.SetActive(true);
                CuxParticleSystem.gameObject.SetActive(true);
                CuxParticleSystem.DORestart(true);
            });
            seq.InsertCallback(0.5f, () =>
            {
                GlowImage.gameObject.SetActive(false);
            });
            // Uses UpgradeLevel + 1 because UpgradeLevel has not risen yet, so the shine takes the
            // colour of the next level.
            ShineRectTransform.GetComponent<Image>().color = GetUpgradeLevelBackgroundColor(UpgradeLevel + 1);
            ShineRectTransform.gameObject.SetActive(true);
            // At 0.25 s the number badge takes the next level's colour and the skin is reapplied.
            // SetSkinByUpgradeLevel reads gnomeUpgradeByLevel, which is incremented further down
            // before any tween step runs, so it already picks the new skin.
            seq.InsertCallback(0.25f, () =>
            {
                NumberBackgroundImage.color = GetUpgradeLevelBackgroundColor(UpgradeLevel + 1);
                SetSkinByUpgradeLevel();
            });

            // During the animation the item moves up to its grandparent, TempGnomBookItem takes
            // its sibling index to fill its slot, and LockerImage is shown. onComplete hides both,
            // sends the placeholder to the end and puts the item back under
            // ItemContentRectTransform at the same index.
            int indexOfList = transform.GetSiblingIndex();
            transform.SetParent(transform.parent.parent);
            GameController.instance.gnomeBookPopup.TempGnomBookItem.transform.SetSiblingIndex(indexOfList);
            GameController.instance.gnomeBookPopup.TempGnomBookItem.gameObject.SetActive(true);
            GameController.instance.gnomeBookPopup.LockerImage.gameObject.SetActive(true);

            seq.onComplete = () =>
            {
                ShineRectTransform.gameObject.SetActive(false);
                GlowImage.gameObject.SetActive(false);
                CuxParticleSystem.gameObject.SetActive(false);
                GameController.instance.gnomeBookPopup.TempGnomBookItem.gameObject.SetActive(false);
                GameController.instance.gnomeBookPopup.LockerImage.gameObject.SetActive(false);
                GameController.instance.gnomeBookPopup.TempGnomBookItem.transform.SetAsLastSibling();
                transform.SetParent(GameController.instance.gnomeBookPopup.ItemContentRectTransform);
                transform.SetSiblingIndex(indexOfList);
            };

            // The popup's hammer animation runs first; after 2 s this callback hides the hammer
            // object and plays the upgrade sequence.
            Sequence hammerSequence = DOTween.Sequence();
            GameController.instance.gnomeBookPopup.HummerAnimation(indexNumber, UpgradeLevel, gnomeRectTransform);
            hammerSequence.InsertCallback(2f,()=>
            {
                GameController.instance.gnomeBookPopup.HummerUpdateAnimGameObject.gameObject.SetActive(false);
                seq.Play();
            });
            hammerSequence.Play();


            
            // The stored level rises by one here with no cap, unlike UpgradeLevel.
            DataManager.instance.userData.gnomeUpgradeByLevel[indexNumber.ToString()] = DataManager.instance.userData.gnomeUpgradeByLevel[indexNumber.ToString()] + 1;
            // The bonus is compounded on the stored gain: 100 becomes 115 at level 2, 149.5 at
            // level 3 and 224.25 at level 4; any other new level adds 0.
            int percent = 0;
            switch (DataManager.instance.userData.gnomeUpgradeByLevel[indexNumber.ToString()])
            {
                case 2:
                    percent = 15;
                    break;
                case 3:
                    percent = 30;
                    break;
                case 4:
                    percent = 50;
                    break;
            }
            DataManager.instance.userData.gnomeGainAmountByLevel[indexNumber.ToString()] +=  DataManager.instance.userData.gnomeGainAmountByLevel[indexNumber.ToString()] * ((decimal)percent / 100); //incom % 
            
            // Gnomes of this level already on the board are upgraded to match.
            foreach (var item in GameController.instance.GnomesOnBoard)
            {
                if (item.level == indexNumber)
                {
                    item.Upgrade();
                }
            }
        
            // Saves locally and to Firebase after all the data changes above.
            DataManager.instance.SynchLocalProgress();
            DataManager.instance.SaveProgressToFirebase();

            // The event carries the new price and the value of UpgradeLevel before its increment.
            var eventParams = new CustomEventParams();
            eventParams.AddParam("Price", shopCosts[level]);
            eventParams.AddParam("Level", level);
            eventParams.AddParam("Upgrade Level", UpgradeLevel);
            Analytics.CustomEvent("$Gnome_upgrade", eventParams);
        }

        /// <summary>
        /// The free first upgrade, and any price of 0 or below, shows the localized free label
        /// instead of a coin amount; level 1's seeded price of 0 shows this way.
        /// </summary>
        public void SetBuyButtonText(decimal coins)
        {
            if (IsFreeUpgrade)
            {
                coins = 0;
            } 
            
            CoinCountText.text = coins > 0 ? GameController.GetCoinsText(coins) : LocalizationManager.GetTranslation("Sheet1/Free");
            
            Debug.Log("pricetext = " + CoinCountText.text, CoinCountText); 
        }
    }
}

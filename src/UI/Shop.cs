/*
 * A shop popup that lists one-time upgrade offers. Each time it is enabled it hides every offer,
 * then shows only those the player can still buy according to saved user data and generator state.
 * Each shown offer is labeled "$ " plus the purchaser's price for its product id. The Buy handlers
 * only show the loading overlay and hand the product to the purchaser. The Success methods apply a
 * bought product to user data, hide its button and call CheckToHideShopButton. That method
 * refreshes the remove-ads and buy-all views, keeps the main upgrade button visible only while an
 * offer remains, and closes an open shop when nothing is left.
 */
using DG.Tweening;
using Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace UI
{
    public class Shop : Popup
    {

        public RectTransform bgRectTransform;
        public RectTransform shopTextRectTransform;
        public RectTransform buttonsListRectrrRectTransform;


        [Header("Buttons")]
        public GameObject betterBarrels1;
        public GameObject betterBarrels2;
        public GameObject betterBarrels3;
        public GameObject betterBarrels4;
        public GameObject fasterBarrels;
        public GameObject tapToMerge;
        public GameObject autoFastForward;
        public GameObject moreChests;
        public GameObject permanent2x;
        public GameObject unlimtedEnargy;
        public GameObject getAllItems;
        public GameObject removeADS;

        [Space]
        [Header("Remove ADS bunners")]
        public List<RectTransform> ADsBunnersRectTransforms;

        [Space]
        public Text betterBarrels1Text;
        public Text betterBarrels2Text;
        public Text betterBarrels3Text;
        public Text betterBarrels4Text;
        public Text fasterBarrelsText;
        public Text tapToMergeText;
        public Text autoFastForwardText;
        public Text moreChestsText;
        public Text permanent2xText;
        public Text unlimtedEnargyText;
        public Text getAllItemsText;

        public Sprite disabledButton;

        private void OnEnable()
        {
            // Starting from everything hidden means an offer that was bought, or is no longer
            // available, cannot stay visible from an earlier opening.
            HideAll();

            ShowBarrell();

            // A progressCount of exactly 10 means the faster-barrel upgrade is still for sale.
            // TwoXBarrelSuccess sets it to 5, after which this offer stops appearing.
            if (PackageGenerator.progressCount == 10)
            {
                fasterBarrels.SetActive(true);         
                fasterBarrelsText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.FASTER_BARREL)}";
            }         

            // This offer appears only from unlock level 7 while the gift multiplier is still 1.
            if(GiftGenerator.giftXer == 1 && DataManager.instance.userData.unlockLevel >= 7)
            {
                moreChests.SetActive(true);                
                moreChestsText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.MORE_MYSTERY)}";               
            }

            // coinXer stays at 1 until Permanent2XSuccess sets it to 2, which ends this offer.
            if (DataManager.instance.userData.coinXer == 1)
            {
                permanent2x.SetActive(true);
                permanent2xText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.PERMANENT_2X)}";
            }

            if (!DataManager.instance.userData.HasUnlimitedEnergy && DataManager.instance.userData.unlockLevel >= 8)
            {
                unlimtedEnargy.SetActive(true);
                unlimtedEnargyText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.UNLIMITED_ENERGY)}";
            }

            // Tap-to-merge and auto fast forward are sold only after their free versions have been
            // unlocked and while they are not yet owned.
            if (!DataManager.instance.userData.HasTapToMerge && DataManager.instance.userData.isFreeTapToMergeUnlocked)
            {
                tapToMerge.SetActive(true);
                tapToMergeText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.TAP_TO_MERGE)}";
            }

            Debug.Log("auto fast forward = " + DataManager.instance.userData.HasAutoFastForward);
            Debug.Log("free fast forward = " + DataManager.instance.userData.isFreeFastForwardUnlocked);


            if (!DataManager.instance.userData.HasAutoFastForward && DataManager.instance.userData.isFreeFastForwardUnlocked)
            {
                Debug.Log("set fast forward active true");
                autoFastForward.SetActive(true);
                autoFastForwardText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.AUTO_FAST_FORWARD)}";
            }

            // The buy-all and remove-ads views run last because they depend on the flags and
            // offers set above.
            GameController.instance.HideUpgradeNotification();
            UpdateBuyAllItemsVisibility();
            CheckRemoveADsView();
        }

        void UpdateBuyAllItemsVisibility()
        {
            // This returns while the shop is not shown, so the call made by CheckToHideShopButton
            // after a purchase leaves a closed shop untouched.
            if (!gameObject.activeInHierarchy)
                return;

            // Once HasGetAllItem is true the button is not changed here; HideAll in OnEnable and
            // GetAllItemsSuccess both hide it.
            if (!DataManager.instance.userData.HasGetAllItem)
            {
                if (CanShowBuyAllButton())
                {
                    getAllItems.SetActive(true);
                    SetBuyAllItemText();
                }
                else
                {
                    getAllItems.SetActive(false);
                    
                }
            }
        }

        void SetBuyAllItemText()
        {
            // Paying users are quoted the second get-all product and others the first, and
            // CanShowBuyAllButton prices the same choice.
            getAllItemsText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(DataManager.instance.userData.IsUserPayer() ? Purchaser.GET_ALL_ITEMS_WITH_ADS_2 : Purchaser.GET_ALL_ITEMS_WITH_ADS)}";
        }


        /// <summary>
        /// The remove-ads button is not part of this reset; CheckRemoveADsView sets it separately.
        /// </summary>
        public void HideAll()
        {
            betterBarrels1.SetActive(false);
            betterBarrels2.SetActive(false);
            betterBarrels3.SetActive(false);
            betterBarrels4.SetActive(false);
            fasterBarrels.SetActive(false);
            moreChests.SetActive(false);
            permanent2x.SetActive(false);
            unlimtedEnargy.SetActive(false);
            getAllItems.SetActive(false);
            tapToMerge.SetActive(false);
            autoFastForward.SetActive(false);

            Debug.Log("hide all");
        }

        public void CheckRemoveADsView()
        {
            // The banners and the remove-ads button follow one rule: they are visible exactly
            // while blockAds is false. MoreChestsSuccess and Permanent2XSuccess also set blockAds,
            // so those purchases hide them as well.
            foreach (var item in ADsBunnersRectTransforms)
            {
                if (!DataManager.instance.userData.blockAds)
                {
                    item.gameObject.SetActive(true);
                   

                }
                else
                {
                    item.gameObject.SetActive(false);
                   
                }
            }

            if (!DataManager.instance.userData.blockAds)
            {
                removeADS.SetActive(true);
            }
            else
            {
                removeADS.SetActive(false);
            }
        }

        bool IsStoreFull()
        {
            var activeOffers = new[] { unlimtedEnargy.activeSelf, permanent2x.activeSelf, moreChests.activeSelf, fasterBarrels.activeSelf, tapToMerge.activeSelf, autoFastForward.activeSelf };

            print(activeOffers);

            return activeOffers.Count(x => x) == 4 && betterBarrels1.activeSelf;
            
        }

        private bool CanShowBuyAllButton()
        {
            var availablePrice = DataManager.instance.userData.AvailablePacksPrice();
            var allPacksPrice = GameController.instance.purchaser.GetProductPriceById(DataManager.instance.userData.IsUserPayer() ? Purchaser.GET_ALL_ITEMS_WITH_ADS_2 : Purchaser.GET_ALL_ITEMS_WITH_ADS);

         
            // The buy-all button needs the offers still for sale to cost more than 80% of the
            // bundle, at least 3 sessions since shop activation, and unlock level 8 or higher. For
            // example, with available packs at 10 and a bundle at 12, 10 > 9.6 passes; with
            // available packs at 9, it fails.
            if ((float)availablePrice > (float)allPacksPrice * 0.8f && DataManager.instance.userData.sessionCountAfterShopActivation >= 3 && DataManager.instance.userData.unlockLevel >= 8)
                return true;

            return false;
        }   

        public void CheckToHideShopButton()
        {         
            CheckRemoveADsView();
            UpdateBuyAllItemsVisibility();
            // The method starts by assuming nothing is left to sell and clears that assumption for
            // any offer still buyable. It also treats a userData.initialLevel below 5 as something
            // still to sell.
            var toHide = true;

            if (PackageGenerator.progressCount == 10)
                toHide = false;
            if (DataManager.instance.userData.giftXer == 1)
                toHide = false;
            if (DataManager.instance.userData.coinXer == 1)
                toHide = false;
            if (DataManager.instance.userData.initialLevel < 5)
                toHide = false;
            if (!DataManager.instance.userData.HasUnlimitedEnergy && DataManager.instance.userData.unlockLevel >= 8)
                toHide = false;
            if (DataManager.instance.userData.isFreeTapToMergeUnlocked && !DataManager.instance.userData.HasTapToMerge)
                toHide = false;
            if (DataManager.instance.userData.isFreeFastForwardUnlocked && !DataManager.instance.userData.HasAutoFastForward)
                toHide = false;


           // The main upgrade button is updated from this result even while the shop itself is
           // closed.
           GameController.instance.upgradeButton.SetActive(!toHide);

            // The shop closes only when it is open and nothing remains to sell.
            if(toHide && gameObject.activeInHierarchy)
                CloseButtonOn();
        }

        /// <summary>
        /// The offer buttons are hidden when the shop is disabled, and OnEnable rebuilds their
        /// visibility on the next opening.
        /// </summary>
        private void OnDisable()
        {
            betterBarrels1.SetActive(false);
            betterBarrels2.SetActive(false);
            betterBarrels3.SetActive(false);
            betterBarrels4.SetActive(false);
            fasterBarrels.SetActive(false);
            tapToMerge.SetActive(false);
            autoFastForward.SetActive(false);
            moreChests.SetActive(false);
        }

        /// <summary>
        /// At most one better-barrel button is shown, the one for the current initial level 1 to 4,
        /// and any other level shows none. For example, level 2 shows betterBarrels2 priced from
        /// BETTER_BARREL_2.
        /// </summary>
        private void ShowBarrell()
        {
            betterBarrels1.SetActive(false);
            betterBarrels2.SetActive(false);
            betterBarrels3.SetActive(false);
            betterBarrels4.SetActive(false);
            if (PackageGenerator.initialLevel == 1)
            {
                betterBarrels1.SetActive(true);
                betterBarrels1Text.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.BETTER_BARREL)}";
            }
            if (PackageGenerator.initialLevel == 2)
            {
                betterBarrels2.SetActive(true);
                betterBarrels2Text.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.BETTER_BARREL_2)}";
            }
            if (PackageGenerator.initialLevel == 3)
            {
                betterBarrels3.SetActive(true);
                betterBarrels3Text.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.BETTER_BARREL_3)}";
            }
            if (PackageGenerator.initialLevel == 4)
            {
                betterBarrels4.SetActive(true);
                betterBarrels4Text.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.BETTER_BARREL_4)}";
            }
        }

        public void Buy2XBarrel()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyFasterBarrels();
        }

        public void BuyTapToMerge()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyTapToMerge();
        }
        public void BuyAutoFastForward()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyAutoFastForward();
        }

        public void BuyMoreMistery()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyMoreChests();
        }

        public void BuyBetterBarrel()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            // The purchaser receives the same initial level that ShowBarrell used to choose which
            // barrel button to show.
            GameController.instance.purchaser.BuyBetterBarrels(PackageGenerator.initialLevel);
        }

        public void BuyPermanent2X()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyPermanent2X();
        }

        public void BuyUnlimtedEnergy()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyUnlimitedEnergy();
        }

        public void BuyExpensiveLimitedTimeOffer()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyLimitedTimeOffer();
        }

        public void BuyRemoveADS()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyRemoveADS();
        }

        /// <summary>
        /// Unlike the other Success methods this one has no already-owned guard, so running it
        /// again just reapplies the same state.
        /// </summary>
        public void RemoveADSSuccess()
        {
            removeADS.SetActive(false);
            DataManager.instance.userData.blockAds = true;
            DataManager.instance.SynchLocalProgress();
            CheckToHideShopButton();
            CheckRemoveADsView();
        }

        public void BuyAllITems()
        {
            SettingsPopup.TapTicios();
            GameController.instance.ShowLoading();
            GameController.instance.purchaser.BuyGetAllItems();
        }

        public void UnlimitedEnergySuccess()
        {
            // The owned-guard turns a repeated call, or a call from the bundle, into a no-op.
            if (DataManager.instance.userData.HasUnlimitedEnergy)
                return;

            // If the out-of-energy popup is open when energy becomes unlimited, it is closed and
            // the mini-game slider is shown.
            if (GameController.instance.OutOfEnergyPopup.gameObject.activeSelf)
            {
                GameController.instance.OutOfEnergyPopup.CloseButtonOn();
                GameController.instance.ShowMiniGameSlider();
            }                

            unlimtedEnargy.SetActive(false);
            DataManager.instance.userData.HasUnlimitedEnergy = true;
            DataManager.instance.SynchLocalProgress();         
            CheckToHideShopButton();
        }

        public void BetterBarrelsSuccess(int level)
        {
            // Levels 2, 3, 4 and 5 are paired with HasBetterBarrel, _2, _3 and _4 in turn, and a
            // set flag skips that level. For example, level 3 with HasBetterBarrel_2 true returns
            // without upgrading. Any level above 5 is always skipped, and level 1 or below passes
            // through.
            if (level == 2 && DataManager.instance.userData.HasBetterBarrel
                || level == 3 && DataManager.instance.userData.HasBetterBarrel_2
                || level == 4 && DataManager.instance.userData.HasBetterBarrel_3
                || level == 5 && DataManager.instance.userData.HasBetterBarrel_4
                || level > 5)
                return;

            GameController.instance.packageGenerator.UpgradeBarrel(level);
            // ShowBarrell re-reads PackageGenerator.initialLevel to decide which barrel button, if
            // any, stays visible.
            ShowBarrell();
            CheckToHideShopButton();
        }

        public void MoreChestsSuccess()
        {
            if (DataManager.instance.userData.HasMoreMystery)
                return;

            moreChests.SetActive(false);
            GameController.instance.giftGenerator.UpgradeChance();
            DataManager.instance.userData.HasMoreMystery = true;
            DataManager.instance.userData.blockAds = true;
            CheckToHideShopButton();
        }

        public void TwoXBarrelSuccess()
        {
            if (DataManager.instance.userData.HasFasterBarrel)
                return;

            fasterBarrels.SetActive(false);
            // Setting progressCount to 5 also removes this offer, because OnEnable and
            // CheckToHideShopButton test for exactly 10.
            PackageGenerator.progressCount = 5;
            DataManager.instance.userData.HasFasterBarrel = true;
            DataManager.instance.userData.progressCount = PackageGenerator.progressCount;
            CheckToHideShopButton();
        }

        public void TapToMergeSuccess()
        {
            if (DataManager.instance.userData.HasTapToMerge)
                return;
            Debug.Log("TapToMergeSuccess");

            tapToMerge.SetActive(false);
            DataManager.instance.userData.HasTapToMerge = true;
            CheckToHideShopButton();
        }
        public void AutoFastForwardSuccess()
        {
            if (DataManager.instance.userData.HasAutoFastForward)
                return;

            Debug.Log("AutoFastForwardSuccess");

            autoFastForward.SetActive(false);
            DataManager.instance.userData.HasAutoFastForward = true;
            CheckToHideShopButton();
        }

        public void Permanent2XSuccess()
        {
            if (DataManager.instance.userData.HasPermanent2x)
                return;

            permanent2x.SetActive(false);
            // Setting coinXer to 2 is what removes the permanent 2x offer from OnEnable and
            // CheckToHideShopButton.
            DataManager.instance.userData.coinXer = 2;
            DataManager.instance.userData.HasPermanent2x = true;
            DataManager.instance.userData.blockAds = true;
            GameController.instance.CoinPerSecondGold(true);
            CheckToHideShopButton();
            DataManager.instance.SynchLocalProgress();
        }

        /// <summary>
        /// The bundle is applied by calling each product's Success method, and their owned-guards
        /// skip whatever the player already has. Each of them runs CheckToHideShopButton, so the
        /// shop may close before this method finishes.
        /// </summary>
        public void GetAllItemsSuccess()
        {
            getAllItems.SetActive(false);
            UnlimitedEnergySuccess();
            MoreChestsSuccess();
            Permanent2XSuccess();       
            TwoXBarrelSuccess();
            // Barrel upgrades run one step at a time from the saved initial level through 5. For
            // example, an initialLevel of 3 calls BetterBarrelsSuccess(3), then (4) and (5).
            for (int i = DataManager.instance.userData.initialLevel, count = 5; i <= count; i++)
            {
                BetterBarrelsSuccess(i);
            }
            TapToMergeSuccess();
            AutoFastForwardSuccess();
            DataManager.instance.userData.HasGetAllItem = true;
            CheckToHideShopButton();

            RemoveStarterPack();
        }

        /// <summary>
        /// Both pack timers are set to zero once the bundle has been applied.
        /// </summary>
        private void RemoveStarterPack()
        {
            DataManager.instance.userData.starterPackTime = 0;
            DataManager.instance.userData.limitedOfferPackTime = 0;
        }


        public void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }
    }
}

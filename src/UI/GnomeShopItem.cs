/*
 * One gnome entry in the coin shop. Init parses the level, shows the Spine preview with its
 * upgrade skin, builds a two-line name, and seeds a saved price string when the level has none.
 * CheckToEnableBuyButton styles the buy button by affordability and decides whether the
 * free-by-video button and the "new" badge appear, based on the item's position among the market's
 * gnome items. Buy charges coins, raises the saved price, creates a chest package for the level
 * and flags the market purchase. VideoToGetGnome instead records this item on the market and
 * requests a rewarded video. Both paths require free frame space.
 */
using DG.Tweening;
using Manager;
using Spine.Modules.SkeletonGraphic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GnomeShopItem : MonoBehaviour
    {
        public SkeletonGraphic GnomeAnima;
        public Text name;
        public Text buttonText;
        public Button buyButton;
        public RectTransform rectTransform;
        public ParticleSystem particles;

        [Header("Interactble items")]
        public Sprite disabledBtn;
        public Sprite enabledBtn;
        public Color disabledBtnColor;
        public Color enabledBtnColor;
        public RectTransform disabledLockImage;
        public RectTransform enabledTextRectTransform;
        public Image coinbackgroundImage;
        public Image newImage;
        public Button freeButton;
        public AudioClip starSound;

        [Space]
        public RewardedButton RewardedButton;

        /// <summary>
        /// 1-based gnome level, parsed in Init and used as the key into saved prices and upgrades.
        /// </summary>
        public int level;

        [Space]
        public Image AdImage;
        public Sprite AdAndroidSprite;

        private void Awake()
        {
            if (AdImage != null)
            {
                AdImage.sprite = AdAndroidSprite;
            }
        }

        public void Init(string level)
        {
            this.level = int.Parse(level);

            SetActiveGnomeAnimation(this.level);

            // namesByLevel is zero-based, so level 1 reads entry 0. The name needs at least two
            // space-separated words; the first two go on separate lines.
            string[] names = GameController.instance.factory.namesByLevel[this.level - 1].Split(' ');
            name.text = string.Format("{0}\n{1}", names[0], names[1]);

            // Prices are decimal strings keyed by the level string, and entries added here go
            // straight into the user data.
            Dictionary<string, string> costs = DataManager.instance.userData.shopGnomeCosts;
            if (!costs.ContainsKey(level))
            {
                // Level 2 starts at SHOP_FIRST_COST; every other level starts at its
                // gnomePriceInShopByLevel value.
                if (this.level == 2)
                {
                    costs.Add(level, DataManager.SHOP_FIRST_COST.ToString());
                }
                else
                {
                    decimal cost = DataManager.instance.gnomePriceInShopByLevel[this.level];
                    costs.Add(level, cost.ToString());
                }
            }

            decimal coin = decimal.Parse(costs[level]);
            SetBuyButtonText(coin);
            CheckToEnableBuyButton();
        }

        public void CheckToEnableBuyButton()
        {
            DataManager dataManager = DataManager.instance;
            decimal cost = decimal.Parse(dataManager.userData.shopGnomeCosts[this.level.ToString()]);
            this.SetBuyButtonText(cost);
            bool hasEnoughCoins = dataManager.HasEnoughCoins(cost);
            if (hasEnoughCoins)
            {
                this.buyButton.image.sprite = this.enabledBtn;
                this.coinbackgroundImage.color = this.enabledBtnColor;
            }
            else
            {
                this.buyButton.image.sprite = this.disabledBtn;
                this.coinbackgroundImage.color = this.disabledBtnColor;
            }
            // Affordability toggles the price text against the lock icon.
            this.enabledTextRectTransform.gameObject.SetActive(hasEnoughCoins);
            this.disabledLockImage.gameObject.SetActive(!hasEnoughCoins);
            int count = GameController.instance.Market.gnomeItems.Count;
            // position is this item's 1-based sibling index, compared with the market's gnome item
            // count.
            int position = this.transform.GetSiblingIndex() + 1;
            if (count > 1)
            {
                // The free button is offered on the last item when there are 2 items, the last two
                // when there are 3, and the last three otherwise; with 5 items, positions 3 to 5
                // qualify. Outside those ranges, only the default case hides the button and the
                // badge; in cases 2 and 3 the button keeps its previous state.
                switch (count)
                {
                    case 2:
                        if (position == count)
                        {
                            this.freeButton.gameObject.SetActive(true);
                            break;
                        }
                        break;
                    case 3:
                        if (position >= count - 1 && position <= count)
                        {
                            this.freeButton.gameObject.SetActive(true);
                            break;
                        }
                        break;
                    default:
                        if (position >= count - 2 && position <= count)
                        {
                            this.freeButton.gameObject.SetActive(true);
                            break;
                        }

                        this.freeButton.gameObject.SetActive(false);
                        this.newImage.gameObject.SetActive(false);
                        break;
                }

                // Either market flag for this level can still hide a button enabled above: a zero
                // show count, or a false entry in CantShowFreeButtonList.
                if (GameController.instance.Market.FreeButoonShowCountList[this.level] == 0)
                    this.freeButton.gameObject.SetActive(false);
                if (!GameController.instance.Market.CantShowFreeButtonList[this.level])
                    this.freeButton.gameObject.SetActive(false);
            }
            else
            {
                this.freeButton.gameObject.SetActive(false);
            }
            // The "new" badge appears only on the last item, and only while the shop plus marker
            // is active in the hierarchy.
            if (position == count)
            {
                if (GameController.instance.shopPlus.activeInHierarchy)
                    this.newImage.gameObject.SetActive(true);
            }
            else
            {
                this.newImage.gameObject.SetActive(false);
            }
            // A visible free button checks whether a rewarded video is loaded.
            if (this.freeButton.gameObject.activeInHierarchy)
                this.RewardedButton.CheckIsRewardedVideoLoaded(false);
        }

        public void Buy()
        {
            DataManager data = DataManager.instance;
            Dictionary<string, string> shopGnomeCosts = data.userData.shopGnomeCosts;
            string key = level.ToString();
            decimal cost = decimal.Parse(shopGnomeCosts[key]);
            // Nothing happens when coins are short; with enough coins but full frames, the
            // not-enough-land notice appears instead.
            if (data.HasEnoughCoins(cost))
            {
                if (!GameController.instance.frameManager.IsFramesFull)
                {
                    DevToDev.CustomEventParams param = new DevToDev.CustomEventParams();
                    param.AddParam("Price", shopGnomeCosts[key]);
                    param.AddParam("Level", key);
                    DevToDev.Analytics.CustomEvent("$Gnome_shop_bought", param);

                    SoundManager.Instance.PlaySingle(starSound, 0.4f, true);
                    particles.Play();
                    var rect = buyButton.GetComponent<RectTransform>();
                    // Button punch: shrink to 0.8 in 0.1 s, then return to 1 in 0.2 s.
                    rect.DOScale(0.8f, 0.1f).OnComplete(delegate
                    {
                        rect.DOScale(1f, 0.2f).SetEase(Ease.InCubic);
                    });
                    // The analytics call takes an int, so the decimal cost is capped at
                    // int.MaxValue before being truncated.
                    int price = cost < int.MaxValue ? (int)cost : int.MaxValue;
                    DevToDev.Analytics.InAppPurchase("buy_gnome", "buy", 1, price, "gold");
                    data.Buy(cost);
                    // After the introductory price is paid, the level moves to its table price;
                    // any other purchase multiplies the current price, so a cost of 100 with a
                    // multiplier of 2 would become 200.
                    if (cost == DataManager.SHOP_FIRST_COST)
                    {
                        shopGnomeCosts[key] = DataManager.instance.gnomePriceInShopByLevel[level].ToString();
                    }
                    else
                    {
                        cost = cost * DataManager.SHOP_ITEM_COST_MULTIPLYER;
                        shopGnomeCosts[key] = cost.ToString();
                    }
                    SetBuyButtonText(decimal.Parse(shopGnomeCosts[key]));
                    CheckToEnableBuyButton();
                    // The purchase is delivered as a chest package for this level.
                    GameController.instance.packageGenerator.CreatePackage(Items.PackageType.CHEST, this.level, -1);
                    DataManager.instance.UpdateAchievementProgress(AchievementId.GnomeBought, 1);
                    GameController.instance.Market.BoughtSomething = true;
                }
                else
                {
                    GameController.instance.ShowNotEnoughLand();
                }
            }
        }

        public void SetBuyButtonText(decimal coins)
        {
            buttonText.text = GameController.GetCoinsText(coins);
        }

        public void SetActiveGnomeAnimation(int lvl)
        {
            var gnome = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);

            if (gnome == null)
                print("FUCKIN gnome not found " + lvl);
            try
            {
                GnomeAnima.gameObject.SetActive(true);

                // The data asset and initial skin have to be set before Initialize(true) rebuilds
                // the skeleton, and SetSkinByUpgradeLevel works on that rebuilt skeleton.
                GnomeAnima.skeletonDataAsset = gnome.Data;
                GnomeAnima.initialSkinName = gnome.AnimationName;
                GnomeAnima.transform.localScale = Vector3.one * 0.3f;

                GnomeAnima.Initialize(true);

                SetSkinByUpgradeLevel();
            }
            catch (Exception e) { }

        }

        public void VideoToGetGnome()
        {
            if (!GameController.instance.frameManager.IsFramesFull)
            {
                // Stores the level and this item on the market before requesting the video with
                // placement "free_gnome".
                GameController.instance.Market.rewardLevel = this.level;
                GameController.instance.Market.RewardItem = this;
                AdsManager.instance.ShowVideoAd("free_gnome");
            }
            else
            {
                GameController.instance.ShowNotEnoughLand();
            }
        }

        public void SetSkinByUpgradeLevel()
        {
            // Upgrade 1 keeps the base skin; upgrade n above 1 tries "<base>H<n-1>" and keeps the
            // base skin if that skin is absent.
            int upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[level.ToString()];
            if (upgradeLevel > 1)
            {
                var skinName = GnomeAnima.initialSkinName + "H" + (upgradeLevel - 1);
                if (GnomeAnima.Skeleton.data.FindSkin(skinName) != null)
                {
                    GnomeAnima.Skeleton.SetSkin(skinName);
                }
            }
            GnomeAnima.Skeleton.SetToSetupPose();
        }
    }
}

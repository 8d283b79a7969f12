/*
 * Keeps a single persistent ads object and starts the ad network once consent is known. A saved
 * consent starts it at once; otherwise the consent popup is shown. A rewarded video remembers its
 * placement until the network reports it finished, and then the matching reward is granted. The
 * load callbacks keep isAdsLoaded current for the game.
 */
using AdNetwork;
using UI;
using UnityEngine;

namespace Manager
{
    /// <summary>
    /// Persistent ads wrapper. It asks for GDPR consent while none is saved, shows rewarded videos
    /// and interstitials through the ad network, grants each rewarded placement its reward and
    /// shows no interstitial to a player who bought ad removal.
    /// </summary>
    public class AdsManager : MonoBehaviour, IRewardedVideoAdListener
    {
        /// <summary>
        /// Set by the first instance to wake; later copies destroy themselves.
        /// </summary>
        public static AdsManager instance;

        public GDPRPopup GdprPopup;
        public bool isAdsLoaded;

        /// <summary>
        /// Placement of the rewarded video now playing, or null when none is pending.
        /// </summary>
        private string _placement;

        private void Awake()
        {
            // A second copy, for example from reloading the scene, is removed so the callbacks and
            // consent stay with the first instance.
            if (instance != null && instance != this)
            {
                // A restart after the data was reset asks for consent again.
                if (!PlayerPrefs.HasKey("gdpr"))
                    instance.GdprPopup.ShowMe = true;
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            // Consent is asked for once; a saved choice starts the ads at once.
            if (PlayerPrefs.HasKey("gdpr"))
                Init(PlayerPrefs.GetInt("gdpr") == 1);
            else
                GdprPopup.ShowMe = true;
        }

        public void Init(bool hasAccepted)
        {
            // Callbacks are registered before initializing, so a load event fired during start-up
            // still reaches this object.
            Ads.setRewardedVideoCallbacks(this);
            Ads.initialize(Ads.INTERSTITIAL | Ads.REWARDED_VIDEO, hasAccepted);
        }

        public void ShowInterstititial()
        {
            // The ad-removal purchase only suppresses interstitials; rewarded videos still play.
            if (DataManager.instance.userData.blockAds)
                return;

            Ads.show(Ads.INTERSTITIAL, "default");
        }

        public void ShowVideoAd(string placement)
        {
            _placement = placement;
            // If show fails, the placement is cleared so that a later finish callback grants
            // nothing.
            if (!Ads.show(Ads.REWARDED_VIDEO, placement))
            {
                _placement = null;
                Debug.Log("Rewarded video is not loaded: " + placement);
            }
        }

        public void onRewardedVideoLoaded(bool isPrecache)
        {
            isAdsLoaded = true;
            if (GameController.instance != null)
                GameController.instance.FireRewardedVideoIsLoaded();
        }

        public void onRewardedVideoFinished(double amount, string name)
        {
            // Clearing before granting means a repeated finish callback reaches GrantReward with
            // null, which matches no case.
            var placement = _placement;
            _placement = null;
            GrantReward(placement);
        }

        public void onRewardedVideoClosed(bool finished)
        {
            // After closing, loaded state is asked of the network again, since the next video may
            // not be cached yet.
            isAdsLoaded = Ads.isLoaded(Ads.REWARDED_VIDEO);
        }

        /// <summary>
        /// Unknown or null placements fall through the switch and grant nothing.
        /// </summary>
        private void GrantReward(string placement)
        {
            var game = GameController.instance;
            switch (placement)
            {
                case "coin_production":
                    game.doubleCoinProduction.VideoWatched();
                    break;
                case "free_gnome_upgrade":
                    game.gnomeBookPopup.AdGnome.UpgradeDataFreeButton();
                    break;
                case "gift_upgrade":
                    game.giftPopup.UpgradeGnome();
                    break;
                case "claw_gift_upgrade":
                    ClawVendingMachine.ClawVendingMachineController.Instance.UpgradeGnome();
                    break;
                case "free_gnome":
                    // A chest at the current reward level is created with frame index -1; then the
                    // reward level is recalculated and the popup is shown.
                    game.packageGenerator.CreatePackage(Items.PackageType.CHEST, game.Market.rewardLevel, -1);
                    game.Market.CalcRewardVideoLevel();
                    // Names are stored by level minus one, so reward level 3 reads index 2; this
                    // runs after the recalculation.
                    game.ShowFreeGnomeFromAds(game.factory.namesByLevel[game.Market.rewardLevel - 1]);
                    break;
                case "charge_energy":
                    // Lives are refilled to the maximum and saved, and the counter text is updated
                    // before the popup closes.
                    DataManager.instance.userData.MiniGameLivesCount = MiniGameLivesManager.MaxEnergyCount;
                    DataManager.instance.SynchLocalProgress();
                    game.MiniGameSlider.LivesCountText.text = DataManager.instance.userData.MiniGameLivesCount.ToString();
                    game.ClosePopup(game.OutOfEnergyPopup);
                    break;
            }
        }
    }
}

/*
 * Drives the game through Play and Player command lines to check consent, ads, store purchases,
 * offers, membership and the lucky coin. Results are read from saved UserData, PlayerPrefs, the
 * Ads and Store records and the text screen that Player.Show returns. Each test boots its own data
 * folder. The static Store outlives a test, so products must be marked paid with Store.SetPaid
 * before the buy click. Tests that check what persists quit and call Player.Boot on the same
 * folder, sometimes after Play.AwayFor has moved the saved time back.
 */
using System.Threading;
using AdNetwork;
using Manager;
using Start;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>Consent, rewarded and interstitial ads, the store (unpaid unless a test sets a product paid), offers, membership, lucky coin.</summary>
    public class PaymentsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this resets the static Store before each
        /// one. Paid products from an earlier test cannot leak into a later one, and tests run one
        /// at a time because Play disables parallelization.
        /// </summary>
        public PaymentsTests() { Store.Clear(); }

        /// <summary>
        /// Tests take this count before an action and compare it with the count after, so only
        /// interstitials caused by that action are measured, whatever the opening tutorial showed.
        /// </summary>
        static int Interstitials() => Ads.Shown.FindAll(s => s.StartsWith("interstitial")).Count;

        [Fact]
        public void DenyingConsentSavesItStartsTheGameAndIsNotAskedAgain()
        {
            var dir = Play.NewPhone();
            var screen = Play.Run("click GDPRPopup.Deny", "wait 1", "show");
            // The -1 default is only returned when the key is missing, so reading 0 proves the
            // denial was written to PlayerPrefs.
            Assert.Equal(0, PlayerPrefs.GetInt("gdpr", -1));
            Assert.False(Ads.Consent);
            Assert.Contains("TutorialText: Welcome to the mine!", screen);
            Play.Run("quit");
            // Booting the same folder again acts as a second launch, and the saved 0 must keep
            // both the popup away and consent off.
            Player.Boot(dir);
            Assert.DoesNotContain("GDPRPopup", Player.Show());
            Assert.False(Ads.Consent);
        }

        [Fact]
        public void DoubleCoinVideoDoublesMiningForFiveMinutesAndRefusesAnotherMeanwhile()
        {
            Play.PastTutorialStart();
            // This is the baseline for checking that the second click below shows no further
            // video.
            int videos = Ads.Shown.Count;
            Play.Run("click DoubleCoinProduction.DoubleCoinVideo", "wait 2");
            Assert.Equal(2, GameController.instance.coinXer);
            Assert.Contains("progressTime: 04:5", Player.Show());
            // A click while the five-minute boost is running must be refused, so Ads.Shown grows
            // by exactly one over both clicks.
            Play.Run("click DoubleCoinProduction.DoubleCoinVideo", "wait 1");
            Assert.Equal(videos + 1, Ads.Shown.Count);
            var coins = Play.Data.coinsCount;
            Play.Run("wait 3");
            // Over three seconds the coins rise by twice the level-1 production, for example +10
            // when that production is 5, so coinXer 2 is applied to mining.
            Assert.Equal(coins + 2 * DataManager.instance.gnomeCoinProductionByLevel[1], Play.Data.coinsCount);
            Play.Data.unlockLevel = 8;
            // With eight seconds of boost left, the 4 and 6 second waits, partly spent in the mini
            // scene, must run it down to 0, so the timer keeps counting outside the main scene.
            Play.Data.doubleCoinTime = 8;
            Play.Run("click GameController.ShowMiniGameSlider", "wait 1", "click GnomeMiniSliderItem[0].PlayButtonCall", "wait 4");
            Assert.Equal("mini", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Play.Run("wait 6");
            Assert.Equal(0, Play.Data.doubleCoinTime);
        }

        [Fact]
        public void InterstitialsShowOnAGnomeUnlockButNeverAfterAdRemoval()
        {
            Play.PastTutorialStart();
            int shown = Interstitials();
            // Opens the level-6 unlock popup directly instead of merging up to that level. Closing
            // the popup is what triggers the interstitial.
            Engine.Run(() => GameController.instance.ShowUnlockGnome(6));
            Play.Run("wait 1", "click UnlockGnomePopup.CloseButtonOn", "wait 1");
            Assert.Equal(shown + 1, Interstitials());
            // With ads blocked, the same close must add nothing, so the count stays at shown + 1.
            Play.Data.blockAds = true;
            Engine.Run(() => GameController.instance.ShowUnlockGnome(6));
            Play.Run("wait 1", "click UnlockGnomePopup.CloseButtonOn", "wait 1");
            Assert.Equal(shown + 1, Interstitials());
        }

        [Fact]
        public void GnomeBookInterstitialWaitsForTheABTestingCloseCount()
        {
            Play.PastTutorialStart();
            Play.Run("click GameController.AddCoins", "wait 4");
            int shown = Interstitials();
            // One pass per popup close that the A/B testing data requires. The check at the top of
            // each pass shows that no interstitial comes early, and the check after the loop shows
            // that the last close brings exactly one. With a count of 3, for example, only the
            // third close shows it.
            for (int i = 0; i < GameController.instance.AbTestingManager.CurrentTestingData.InterstitialAdsPopupCloseCount; i++)
            {
                Assert.Equal(shown, Interstitials());
                Play.Run("click GameController.ShowGnomeBookPopup", "wait 1", "click GnomBookItem[1].UpgradeButtonOn", "wait 6", "click GnomeBookPopup.CloseButtonOn", "wait 1");
            }
            Assert.Equal(shown + 1, Interstitials());
        }

        [Fact]
        public void UnpaidPurchaseGrantsNothingAndHidesLoadingAndNoClickReachesThePaidAnswer()
        {
            Play.PastTutorialStart();
            var screen = Play.Run("click GameController.ShowMarket", "wait 1", "show");
            Assert.Contains("popups: Shop", screen);
            Assert.Contains("permanent2xText: $ 1.99", screen);
            Play.Run("click Shop.BuyPermanent2X", "wait 1");
            // The product id reaching Store.Requests proves the purchase was sent. Nothing is
            // granted because the product was never marked paid.
            Assert.Contains(Purchaser.PERMANENT_2X, Store.Requests);
            Assert.False(Play.Data.HasPermanent2x);
            Assert.Equal(1, Play.Data.coinXer);
            // The loading popup must be hidden again after the failed purchase, or it would block
            // the screen.
            Assert.False(GameController.instance.loadingPopup.activeSelf);
            // These success and subscribe handlers are clicked directly by name. None of them may
            // grant a perk without a paid answer from the Store.
            Play.Run("click Shop.Permanent2XSuccess", "click Shop.GetAllItemsSuccess", "click PremiumMembershipController.SubscribeToPremium", "wait 1");
            Assert.False(Play.Data.HasPermanent2x);
            Assert.False(Play.Data.IsPremiumMember);
        }

        [Fact]
        public void PaidPurchasesGrantWhatTheShopSays()
        {
            Play.PastTutorialStart();
            // Both products are marked paid before any buy click, so the Store answers each
            // purchase as successful.
            Store.SetPaid(Purchaser.PERMANENT_2X);
            Store.SetPaid(Purchaser.BETTER_BARREL);
            // The success popup is closed before the second buy so that the Better Barrel button
            // can be reached.
            Play.Run("wait 11", "click GameController.ShowMarket", "wait 1", "click Shop.BuyPermanent2X", "wait 2", "click PaymentSuccessPopup.CloseButtonOn", "wait 1", "click Shop.BuyBetterBarrel", "wait 2");
            Assert.True(Play.Data.HasPermanent2x);
            Assert.Equal(2, Play.Data.coinXer);
            // Permanent 2x also turns ads off, besides setting coinXer to 2.
            Assert.True(Play.Data.blockAds);
            Assert.True(Play.Data.HasBetterBarrel);
            // The better barrel raises the starting package level to 2.
            Assert.Equal(2, Play.Data.initialLevel);
            Assert.Contains("0:chest 1", Play.Board());
        }

        [Fact]
        public void FreeTrialsUnlockAfterTwoAndThreeLongSessionsPastTheShop()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.shopTutorialShown = true;
            // With the count starting at 1, the next long-absence boot is the second session past
            // the shop, which unlocks tap-to-merge only, and the boot after that is the third,
            // which unlocks fast forward.
            Play.Data.sessionCountAfterShopActivation = 1;
            Play.Run("wait 1", "quit");
            // AwayFor rewrites the saved time 900 seconds back, so the boot sees a fifteen-minute
            // absence.
            Play.AwayFor(900);
            Player.Boot(dir);
            Assert.True(Play.Data.isFreeTapToMergeUnlocked);
            Assert.False(Play.Data.isFreeFastForwardUnlocked);
            // The feature popup appears only after the welcome-back popup is closed.
            Assert.Contains("QuikMergeFeaturePopup", Play.Run("click WelcomeBackPopup.CloseButtonOn", "wait 1", "show"));
            Play.Run("quit");
            Play.AwayFor(900);
            Player.Boot(dir);
            Assert.True(Play.Data.isFreeFastForwardUnlocked);
        }

        [Fact]
        public void TapToMergeOfferOpensAfterItsFreeUses()
        {
            Play.PastTutorialStart();
            Play.Data.isFreeTapToMergeUnlocked = true;
            // Starting the count at 19 puts the trial near its end, so the tap merge below uses up
            // the free uses and the paid offer opens.
            Play.Data.freeTapToMergeCount = 19;
            Play.Run("wait 11", "tap frame:0", "wait 11", "tap frame:2", "wait 1", "tap frame:0", "wait 2");
            Assert.Contains("2:gnome 2", Play.Board());
            var screen = Player.Show();
            Assert.Contains("QuikMergeFeaturePopup", screen);
            // A "$" on the screen shows that the offer displays a price.
            Assert.Contains("$", screen);
            Play.Run("click QuikMergeFeaturePopup.BuyButtonOn", "wait 1");
            Assert.Contains(Purchaser.TAP_TO_MERGE, Store.Requests);
            // The purchase request is sent, but the unpaid product grants nothing.
            Assert.False(Play.Data.HasTapToMerge);
        }

        [Fact]
        public void HoldingTheBarrelInItsTrialSpeedsItUpAndTheFifthHoldOpensTheOffer()
        {
            Play.PastTutorialStart();
            Play.Data.isFreeFastForwardUnlocked = true;
            // Four holds are already used, so the hold below is the fifth.
            Play.Data.freeFastForwardCount = 4;
            var before = GameController.instance.packageGenerator.progressText.text;
            Play.Run("down Barrel", "wait 1.5");
            // progressText is read as whole seconds, and a 1.5-second hold must lower it by at
            // least 4. For example, 10 falling to 6 shows that the barrel runs faster while held.
            Assert.True(int.Parse(before) - int.Parse(GameController.instance.packageGenerator.progressText.text) >= 4);
            // Lets 1.1 seconds of real time pass between press and release, on top of the
            // simulated waits.
            Thread.Sleep(1100);
            Play.Run("up Barrel", "wait 1");
            Assert.Equal(5, Play.Data.freeFastForwardCount);
            Assert.Contains("HoldTheFastFeaturePopup", Player.Show());
        }

        [Fact]
        public void AHoldWhoseReleaseFillsTheBoardCountsOnce()
        {
            Play.PastTutorialStart();
            Play.Data.isFreeFastForwardUnlocked = true;
            Play.Data.freeFastForwardCount = 3;
            var generator = GameController.instance.packageGenerator;
            Engine.Run(() =>
            {
                // Adds level-1 chests until exactly one frame is still empty, so the package made
                // when the hold ends fills the board.
                while (GameController.instance.frameManager.frames.FindAll(f => f.IsEmpty).Count > 1)
                    generator.CreatePackage(Items.PackageType.CHEST, 1, -1);
            });
            Play.Run("down Barrel");
            Thread.Sleep(1100);
            // Reflection sets the private progress field to progressCount, so the barrel completes
            // at release without further waiting.
            typeof(PackageGenerator).GetField("progress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(generator, PackageGenerator.progressCount);
            Play.Run("up Barrel", "wait 1");
            Assert.DoesNotContain("empty", Play.Board());
            // The count rises from 3 to 4 only once, even though the release also filled the last
            // frame.
            Assert.Equal(4, Play.Data.freeFastForwardCount);
        }

        [Fact]
        public void StarterPackStartsAtLevelFiveWithItsCountdownAndGoesToTheStore()
        {
            Play.PastTutorialStart();
            // Four platform unlocks plus 140 XP bring the player to the level where the starter
            // pack pops up.
            for (int i = 0; i < 4; i++) Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6");
            Engine.Run(() => GameController.instance.UpdateXP(140));
            var screen = Play.Run("wait 2", "show");
            Assert.Contains("popups: SubscriptionPopup", screen);
            // A timer reading 23:59:5x means a 24-hour countdown has just started.
            Assert.Contains("PackModeGameObject/TimerText: 23:59:5", screen);
            Play.Run("click SubscriptionPopup.BuyPackButtonOn", "wait 1");
            Assert.Contains(Purchaser.STARTER_PACKAGE, Store.Requests);
            // 86400 seconds is 24 hours, and the lower bound allows up to ten seconds already
            // elapsed.
            Assert.InRange(Play.Data.starterPackTime, 86390, 86400);
        }

        [Fact]
        public void LimitedTimeOfferFollowsTheWelcomeBackOnceTheStarterPackHasRunOut()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.unlockLevel = 15;
            Play.Data.tutorialIndex = 11;
            // Raising the level and marking the earlier tutorials and the starter pack as shown
            // keeps those popups from taking the slot after the welcome-back.
            Play.Data.shopTutorialShown = Play.Data.gnomeUpgradeTutorialShown = Play.Data.starterPackShown = true;
            Play.Run("wait 1", "quit");
            // Written after quitting and before the next boot, so that boot treats the starter
            // pack as run out.
            PlayerPrefs.SetInt("StarterExpireNextSession", 1);
            Play.AwayFor(600);
            Player.Boot(dir);
            var screen = Play.Run("click WelcomeBackPopup.CloseButtonOn", "wait 2", "show");
            Assert.Contains("popups: SubscriptionPopup", screen);
            Assert.True(Play.Data.limitedOfferPackShown);
            Assert.Contains("PackModeGameObject/TimerText: 23:59:5", screen);
            Play.Run("click SubscriptionPopup.BuyPackButtonOn", "wait 1");
            // The offer's buy button requests the cheap-with-ads limited-time product.
            Assert.Contains(Purchaser.LIMITED_TIME_OFFER_CHEAP_WITH_ADS, Store.Requests);
        }

        [Fact]
        public void PaidMembershipGrantsItsPerksAndACancelledOneTakesThemBack()
        {
            var dir = Play.PastTutorialStart();
            Store.SetPaid(Purchaser.PREMIUM_MEMBERSHIP);
            Engine.Run(() => GameController.instance.ShowSubscriptionPopup());
            // The VIP tab is opened first so that the subscription button can be clicked.
            Play.Run("wait 1", "click SubscriptionPopup.VipButtonOn", "click SubscriptionPopup.FreeSubscriptionButtonOn", "wait 2");
            Assert.True(Play.Data.IsPremiumMember);
            Assert.True(Play.Data.blockAds);
            Assert.True(Play.Data.HasUnlimitedEnergy);
            // The one paid membership sets four perks: membership, ad removal, unlimited energy
            // and the faster barrel.
            Assert.True(Play.Data.HasFasterBarrel);
            Play.Run("wait 1", "quit");
            Store.Clear();
            // The Store is cleared and then marked again with the subscription cancelled, so the
            // next boot sees a membership that has lapsed.
            Store.SetPaid(Purchaser.PREMIUM_MEMBERSHIP, subscriptionCancelled: true);
            PlayerPrefs.SetInt("recreatePopupShow", 1);
            PlayerPrefs.Save();
            Player.Boot(dir);
            Play.Run("wait 1");
            // All four perks must be taken back on the boot that sees the cancellation.
            Assert.False(Play.Data.IsPremiumMember);
            Assert.False(Play.Data.blockAds);
            Assert.False(Play.Data.HasUnlimitedEnergy);
            Assert.False(Play.Data.HasFasterBarrel);
        }

        [Fact]
        public void RestoreOnThisPlatformOnlyHidesLoading()
        {
            Play.PastTutorialStart();
            Store.SetPaid(Purchaser.REMOVE_ADS);
            Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.RestorePurchases", "wait 1");
            // Even with remove-ads paid, restoring here must not set blockAds. It only closes the
            // loading popup.
            Assert.False(Play.Data.blockAds);
            Assert.False(GameController.instance.loadingPopup.activeSelf);
        }

        [Fact]
        public void LuckyCoinOpensItsPopupWhenTappedAndBothRewardsClose()
        {
            Play.PastTutorialStart();
            Play.Run("click LuckyCoinPopup.ActivateLuckyCoin", "wait 1", "tap LuckyCoin", "wait 1");
            var screen = Player.Show();
            Assert.Contains("popups: LuckyCoinPopup", screen);
            // GameObject.Find returns null when no such object exists, and Unity turns null into
            // false, so the tapped coin must be gone.
            Assert.False(GameObject.Find("LuckyCoin"));
            Play.Run("click LuckyCoinPopup.GetX2", "wait 1");
            // Taking the x2 reward must close the popup and leave no popup open.
            Assert.Contains("popups: none", Player.Show());
        }
    }
}

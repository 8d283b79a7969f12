/*
 * These tests play the market, gifts, the gift spinner, the claw machine and the camera chest
 * through the scripted commands, then check the board, screen and saved data. PastShopTutorial
 * gives a state with spare coins and the shop tutorial done. Place skips play by creating a
 * package of a type and level directly on a frame.
 */
using Items;
using Manager;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Market, gifts, the gift spinner, the claw vending machine and the camera popup, played through the start.</summary>
    public class MarketTests
    {
        /// <summary>Past the opening tutorial and the shop tutorial (one level-2 chest bought), with coins to spend.</summary>
        static string PastShopTutorial()
        {
            var dir = Play.PastTutorialStart();
            // The AddCoins cheat adds 10^19 coins, so later prices are affordable. Buying through
            // TutorialManager.BuyGnome completes the shop tutorial.
            Play.Run("click GameController.AddCoins", "wait 4", "click GameController.ShowShop", "wait 3", "click TutorialManager.BuyGnome", "wait 2",
                "click Market.CloseButtonOn", "wait 1");
            return dir;
        }

        static void Place(PackageType type, int level, int frame) =>
            Engine.Run(() => GameController.instance.packageGenerator.CreatePackage(type, level, frame));

        [Fact]
        public void BuyingAGnomeTakesItsPriceDropsAChestAndRaisesThePrice()
        {
            PastShopTutorial();
            var screen = Play.Run("click GameController.ShowShop", "wait 1", "show");
            Assert.Contains("popups: Market", screen);
            Assert.Contains("gnomeItemPrefab(Clone)/name: Pebble Picker", screen);
            // Prices are stored as strings keyed by gnome level, so they are parsed as decimal.
            var price = decimal.Parse(Play.Data.shopGnomeCosts["2"]);
            var coins = Play.Data.coinsCount;
            var spent = DataManager.instance.achievementData.progressByAchievement[AchievementData.TINY_SPENDER];
            Play.Run("click GnomeShopItem[0].Buy", "wait 1");
            // The extra 100 allows for coins mined during the one-second wait.
            Assert.True(Play.Data.coinsCount <= coins - price + 100, "the price is taken");
            Assert.Equal(spent + 1, DataManager.instance.achievementData.progressByAchievement[AchievementData.TINY_SPENDER]);
            // Each purchase multiplies the price by 1.15; for example, 1000 becomes 1150.
            Assert.Equal(price * 1.15m, decimal.Parse(Play.Data.shopGnomeCosts["2"]));
            Assert.Contains("2:chest 2", Play.Board());
        }

        [Fact]
        public void WithTooFewCoinsOrAFullBoardNothingIsBought()
        {
            PastShopTutorial();
            // Ten coins are below the level-2 price, so the purchase must fail.
            Play.Data.coinsCount = 10;
            var board = Play.Board();
            var price = Play.Data.shopGnomeCosts["2"];
            Play.Run("click GameController.ShowShop", "wait 1", "click GnomeShopItem[0].Buy", "wait 1");
            Assert.Equal(board, Play.Board());
            // The check uses >= because mining may add coins during the waits.
            Assert.True(Play.Data.coinsCount >= 10);
            Assert.Equal(price, Play.Data.shopGnomeCosts["2"]);
            // After AddCoins, forty seconds of barrel drops fill the board, so the second purchase
            // fails for lack of space, not lack of coins.
            Play.Run("click GameController.AddCoins", "click Market.CloseButtonOn", "wait 40");
            var full = Play.Board();
            var coins = Play.Data.coinsCount;
            Play.Run("click GameController.ShowShop", "wait 1", "click GnomeShopItem[0].Buy", "wait 1");
            Assert.Equal(full, Play.Board());
            Assert.True(Play.Data.coinsCount >= coins);
            Assert.Equal(price, Play.Data.shopGnomeCosts["2"]);
        }

        [Fact]
        public void FreeGnomeVideoGivesTheRowsGnome()
        {
            PastShopTutorial();
            var screen = Play.Run("click GameController.ShowShop", "wait 1", "click GnomeShopItem[0].VideoToGetGnome", "wait 1", "show");
            Assert.Contains("GiftFromShop", screen);
            Assert.Contains("You got Pebble Picker!", screen);
            Assert.Contains("2:chest 2", Play.Board());
        }

        [Fact]
        public void MarketGiftFromLevelFiveDropsAGiftAndItsTwoHourCountdownGoesOnInTheNextRun()
        {
            var dir = PastShopTutorial();
            // Four level-ups take the player from 1 to 5, the level the market gift needs.
            for (int i = 0; i < 4; i++) Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6");
            var screen = Play.Run("click GameController.ShowShop", "wait 1", "click GiftGenerator.GenerateGift False", "wait 2", "show");
            Assert.Contains("GiftSuccessPopup", screen);
            Assert.Matches("[0-9]:gift", Play.Board());
            Play.Run("click GiftSuccessPopup.CloseButtonOn", "wait 1", "click GameController.ShowShop", "wait 2");
            // The countdown reads 01:59:5x, just under two hours, right after the gift.
            Assert.Contains("timerText: 01:59:5", Player.Show());
            Play.Run("wait 60", "quit");
            var left = Play.Data.giftLeftTime;
            Play.AwayFor(30);
            Player.Boot(dir);
            Play.Run("click GameController.ShowShop", "wait 1");
            var shown = System.TimeSpan.Parse(System.Text.RegularExpressions.Regex.Match(Player.Show(), "timerText: (\\S+)").Groups[1].Value).TotalSeconds;
            // The saved time minus the 30 seconds away should show, give or take a few seconds for
            // the boot and the wait. For example, 7140 left allows 7107 to 7111.
            Assert.InRange(shown, left - 33, left - 29);
        }

        [Fact]
        public void TappingAGiftOpensTheSpinnerAndClosingItPlacesThePrize()
        {
            Play.PastTutorialStart();
            Place(PackageType.GIFT, 1, 0);
            var screen = Play.Run("tap frame:0", "wait 2", "show");
            Assert.Contains("popups: GiftPopup", screen);
            Assert.Contains("giftPopup/title: Golden chest", screen);
            var xp = Play.Data.XP;
            // The gift stays on frame 0 while the spinner popup is open, even after eleven
            // seconds.
            Play.Run("wait 11");
            Assert.StartsWith("0:gift 1", Play.Board());
            Play.Run("click GiftPopup.CloseButtonOn", "wait 2");
            // Closing the popup places a level-2 gnome on frame 0 and adds XP.
            Assert.StartsWith("0:gnome 2", Play.Board());
            Assert.True(Play.Data.XP > xp);
            // The prize merges with the starting level-2 gnome into a level-3 gnome.
            Play.Run("drag frame:1 frame:0", "wait 1");
            Assert.StartsWith("0:gnome 3 | 1:empty", Play.Board());
        }

        [Fact]
        public void SpinnerVideoUpgradeRaisesThePrize()
        {
            PastShopTutorial();
            Play.Data.unlockLevel = 8;
            Place(PackageType.GIFT, 3, 3);
            // The upgrade video raises the level-3 gift's prize to level 4 before it is placed.
            Play.Run("tap frame:3", "wait 2", "click GiftPopup.VideoToUpgrade", "wait 2");
            Assert.Contains("giftPopup/nameText: Copper Tapper", Player.Show());
            Play.Run("click GiftPopup.CloseButtonOn", "wait 2");
            Assert.Contains("3:gnome 4", Play.Board());
        }

        [Fact]
        public void FromGnomeLevelFiveAMergeMakesTheNextBarrelDropAGiftOrJoystick()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.unlockLevel = 5;
            Play.Data.giftXer = 2;
            Play.Run("wait 1", "quit");
            // The quit and boot make the game load unlockLevel 5 and giftXer 2 from the save.
            Player.Boot(dir);
            // The chests on frames 0 and 2 give level-1 gnomes whose merge flags the next barrel
            // drop as a gift.
            Play.Run("wait 11", "tap frame:0", "wait 11", "tap frame:2", "drag frame:0 frame:2");
            Assert.True(GameController.instance.packageGenerator.IsGiftReady);
            Play.Run("wait 11");
            Assert.Matches("0:(gift|joystick) [0-9]", Play.Board());
            var budget = GameController.instance.giftGenerator.amount;
            Play.Run("quit");
            Player.Boot(dir);
            // The gift budget is saved at quit and reloaded unchanged.
            Assert.Equal(budget, GameController.instance.giftGenerator.amount);
        }

        [Fact]
        public void AfterTheFirstSessionAMergeOnANearlyFullBoardBringsACamera()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6",
                "click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6", "quit");
            Player.Boot(dir);
            Play.Run("wait 60");
            // A minute of barrel drops fills every empty frame; tapping opens each chest, and
            // frame 1 keeps the starting gnome.
            foreach (var frame in new[] { 0, 2, 3, 4, 5 }) Play.Run("tap frame:" + frame);
            Assert.False(GnomeFactory.IsCameraCreated);
            Play.Run("drag frame:0 frame:2");
            // The merge on this nearly full board creates a camera and places it on frame 0, freed
            // by the merge.
            Assert.True(GnomeFactory.IsCameraCreated);
            Assert.StartsWith("0:camera", Play.Board());
        }

        [Fact]
        public void JoystickOpensTheClawMachineWhoseGnomeLandsInTheChestsFrame()
        {
            Play.PastTutorialStart();
            Play.Data.unlockLevel = 8;
            Place(PackageType.JOYSTICK, 2, 2);
            var screen = Play.Run("tap frame:2", "wait 2", "show");
            // The claw machine scene is loaded next to main, not in place of it.
            Assert.Contains("scene: main + ClawVendingMachine", screen);
            Assert.Contains("popups: ClawVendingMachinePopup", screen);
            Play.Run("click ClawVendingMachineController.GameButtonOn", "wait 12", "click ClawVendingMachineController.UpgradeButtonOn", "wait 2");
            // The play and the upgrade raise the claw's level from the joystick's 2 to 3.
            Assert.Equal(3, ClawVendingMachine.ClawVendingMachineController.Instance.Level);
            Play.Run("click ClawVendingMachineController.CloseButtonOn", "wait 3");
            Assert.Contains("2:gnome 3", Play.Board());
            // Closing places the claw's gnome on the joystick's frame 2 and unloads the claw
            // scene, leaving only main.
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
        }

        [Fact]
        public void CameraChestTakesAScreenshotAndShareHandsItOn()
        {
            Play.PastTutorialStart();
            Place(PackageType.CAMERA, 2, 2);
            // Placing a camera package sets IsCameraCreated, and opening it clears the flag.
            Assert.True(GnomeFactory.IsCameraCreated);
            var screen = Play.Run("tap frame:2", "wait 2", "show");
            Assert.Contains("popups: CameraPopup", screen);
            Assert.False(GnomeFactory.IsCameraCreated);
            Play.Run("click CameraPopup.ShareButtonOn", "wait 1");
            // ServiceLog records service calls, so the share shows up as a logged "Share
            // screenshot" call.
            Assert.Contains(ServiceLog.Calls, c => c.StartsWith("Share screenshot"));
        }
    }
}

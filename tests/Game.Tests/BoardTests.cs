/*
 * These tests play board jobs through scripted commands (wait, tap, drag, click, focus, quit) and
 * then check the text dumps of the board (Play.Board), the screen (Player.Show) and the saved data
 * (Play.Data). Every test starts from Play.PastTutorialStart, which returns the run's save folder.
 * A "quit" followed by Player.Boot on that folder restarts from the save, which is how persistence
 * and offline time are tested. Some setups skip play by calling game objects inside
 * UnityEngine.Engine.Run.
 */
using System.Text.RegularExpressions;
using Manager;
using Start;
using Xunit;

namespace Game.Tests
{
    /// <summary>Board jobs played through the start: loading, barrel, merging, coins, levels, offline earnings, cheats.</summary>
    public class BoardTests
    {
        /// <summary>
        /// Reads the number after PackageGenerator/progressText in the screen dump. The tests below
        /// treat it as what is left before the barrel fills, falling by one per tap and one per
        /// second. The pattern accepts a minus sign.
        /// </summary>
        static int BarrelCount() => int.Parse(Regex.Match(Player.Show(), "PackageGenerator/progressText: (-?\\d+)").Groups[1].Value);

        [Fact]
        public void LoadingWaitsThreeSecondsOnFirstLaunchAndHalfASecondWithASave()
        {
            var dir = Play.PastTutorialStart();
            // On a first launch the main scene must report loaded between 3 and 3.5 seconds in;
            // the upper bound leaves room beyond the three-second wait.
            Assert.InRange(Player.MainLoadedAfter, 3f, 3.5f);
            Play.Run("quit");
            // Booting the same folder finds the save written at quit, so only the short
            // half-second wait is expected.
            Player.Boot(dir);
            Assert.InRange(Player.MainLoadedAfter, 0.5f, 1f);
        }

        [Fact]
        public void BarrelFillsEverySecondTapsAddProgressAndAFullBarrelDropsAChest()
        {
            Play.PastTutorialStart();
            int before = BarrelCount();
            Play.Run("down Barrel", "up Barrel");
            // One tap (pointer down then up on the barrel) takes exactly one off the count.
            Assert.Equal(before - 1, BarrelCount());
            Play.Run("wait 2");
            // Two more seconds take two more off, so the count is before - 3 after the tap and the
            // wait.
            Assert.Equal(before - 3, BarrelCount());
            // Waiting before - 1 seconds is more than the before - 3 still left, so the barrel
            // fills and drops a level-1 chest on frame 0; the starting level-2 gnome stays on
            // frame 1.
            Play.Run("wait " + (before - 1));
            Assert.StartsWith("0:chest 1 | 1:gnome 2 | 2:empty", Play.Board());
        }

        [Fact]
        public void BarrelStopsWhileTheBoardIsFull()
        {
            Play.PastTutorialStart();
            Play.Run("wait 40");
            // Forty seconds fill every open frame (0 to 3, with 4 locked). After that the barrel
            // shows its full text instead of counting on.
            Assert.StartsWith("0:chest 1 | 1:gnome 2 | 2:chest 1 | 3:chest 1 | 4:locked", Play.Board());
            Assert.Contains("PackageGenerator/fullText", string.Join(",", Player.Active(typeof(UnityEngine.Transform)).ConvertAll(t => ((UnityEngine.Transform)t).Path)));
        }

        [Fact]
        public void DragMovesToAnEmptyFrameSwapsDifferentGnomesAndMergesEqualOnes()
        {
            Play.PastTutorialStart();
            Play.Run("drag frame:1 frame:3");
            Assert.StartsWith("0:empty | 1:empty | 2:empty | 3:gnome 2", Play.Board());
            // Frame 7 lies past the open frames on this four-frame board, so the drop is refused
            // and the gnome stays on frame 3.
            Play.Run("drag frame:3 frame:7");
            Assert.Contains("3:gnome 2", Play.Board());
            // Ten seconds drop a chest on frame 0, and tapping it yields a level-1 gnome. Dragging
            // that gnome onto the level-2 gnome swaps the two, because their levels differ.
            Play.Run("wait 10", "tap frame:0");
            Play.Run("drag frame:0 frame:3");
            Assert.StartsWith("0:gnome 2 | 1:empty | 2:empty | 3:gnome 1", Play.Board());
            // The next chest lands on frame 1, the first empty frame. Merging its level-1 gnome
            // into the level-1 gnome on frame 3 leaves a level-2 gnome there.
            Play.Run("wait 11", "tap frame:1", "drag frame:1 frame:3");
            Assert.StartsWith("0:gnome 2 | 1:empty | 2:empty | 3:gnome 2", Play.Board());
            Assert.Equal(2, Play.Data.XP);
        }

        [Fact]
        public void OnATwoRowBoardADropLandsOnTheNamedFrame()
        {
            Play.PastTutorialStart();
            UnityEngine.Engine.Run(() =>
            {
                // Four extra frames give eight open frames (0 to 7, with 8 locked), which makes
                // two rows. Level-2 gnomes are added on frames 2, 3 and 7, next to the starting
                // one on frame 1.
                for (int i = 0; i < 4; i++) GameController.instance.frameManager.AddFrame();
                foreach (var frame in new[] { 2, 3, 7 }) GameController.instance.factory.CreateGnome(2, frame);
            });
            Play.Run("drag frame:2 frame:3");
            // The merge result must be on frame 3, the named target, and not on a frame in the
            // other row.
            Assert.StartsWith("0:empty | 1:gnome 2 | 2:empty | 3:gnome 3 | 4:empty | 5:empty | 6:empty | 7:gnome 2 | 8:locked", Play.Board());
        }

        [Fact]
        public void MergingIntoANewLevelOpensTheUnlockPopupWithItsNameAndDescription()
        {
            Play.PastTutorialStart();
            // Two chests opened on frames 0 and 2 give level-1 gnomes, which merge into a level-2
            // gnome on frame 2; its popup is closed before the next merge.
            Play.Run("wait 10", "tap frame:0", "wait 11", "tap frame:2", "drag frame:0 frame:2", "click UnlockGnomePopup.CloseButtonOn", "wait 1");
            // Merging the two level-2 gnomes makes the first level-3 gnome. That raises
            // unlockLevel to 3 and opens the unlock popup for it.
            var screen = Play.Run("drag frame:2 frame:1", "wait 1", "show");
            Assert.Contains("popups: UnlockGnomePopup", screen);
            Assert.Contains("unlockGnomePopup/name: Dusty Shoveler", screen);
            Assert.Contains("Level 3 miner", screen);
            Assert.Contains("1:gnome 3", Play.Board());
            Assert.Equal(3, Play.Data.unlockLevel);
        }

        [Fact]
        public void EachMiningSwingPaysTheGnomesLevelCoins()
        {
            Play.PastTutorialStart();
            var before = Play.Data.coinsCount;
            Play.Run("wait 3");
            // Index 1 is read for the starting level-2 gnome, so the table is indexed by level
            // minus one. The assertion expects exactly one swing in three seconds.
            var gain = DataManager.instance.gnomeCoinProductionByLevel[1];
            Assert.Equal(before + gain, Play.Data.coinsCount);
            Assert.Contains("coinText: " + GameController.GetCoinsText(Play.Data.coinsCount), Player.Show());
        }

        [Fact]
        public void FullXpBarRaisesTheLevelAndClosingThePlatformPopupPaysAndAddsAFrame()
        {
            Play.PastTutorialStart();
            // The PrintNextY cheat fills the XP bar, and the first level-up raises the level to 2.
            // Closing the popup opens frame 4, leaving 5 locked.
            Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6");
            Assert.StartsWith("0:empty | 1:gnome 2 | 2:empty | 3:empty | 4:empty | 5:locked", Play.Board());
            var cps = GameController.instance.GetCoinsPerSecond();
            var before = Play.Data.coinsCount;
            var screen = Play.Run("click GameController.PrintNextY", "wait 1", "show");
            Assert.Contains("popups: PlatformUnlocPopup", screen);
            Assert.Contains("PlatformUnlocPopup/CurrentLevelText: 3", screen);
            // The coin count is sampled 0.2 seconds after the close. The reward, at least 30
            // seconds of production, must arrive within the next five seconds.
            Play.Run("click PlatformUnlocPopup.CloseButtonOn", "wait 0.2");
            var paidFrom = Play.Data.coinsCount;
            Play.Run("wait 5");
            Assert.Equal(3, Play.Data.level);
            Assert.True(Play.Data.coinsCount - paidFrom >= cps * 30, "level 3 pays 30 seconds of production");
            Assert.Contains("5:empty | 6:locked", Play.Board());
        }

        [Fact]
        public void OfflineEarningsOverTwoMinutesComeThroughTheWelcomePopup()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("quit");
            var cps = GameController.instance.GetCoinsPerSecond();
            // Ten minutes away pay 600 / 10 = 60 seconds of production, the same seconds / 10 rule
            // the next test checks.
            Play.AwayFor(600);
            Player.Boot(dir);
            var coins = Play.Data.coinsCount;
            var screen = Player.Show();
            Assert.Contains("popups: WelcomeBackPopup", screen);
            Assert.Contains("welcomePopup/amountText: " + GameController.GetCoinsText(60 * cps), screen);
            Play.Run("click WelcomeBackPopup.CloseButtonOn");
            Assert.Equal(coins + 60 * cps, Play.Data.coinsCount);
            Assert.Contains("0:chest 1", Play.Board());
        }

        [Fact]
        public void OfflineEarningsUnderTwoMinutesOrWithATutorialPendingAreAddedDirectly()
        {
            var dir = Play.PastTutorialStart();
            foreach (var seconds in new[] { 100, 600 })
            {
                Play.Run("wait 3", "quit");
                var coins = Play.Data.coinsCount;
                var cps = GameController.instance.GetCoinsPerSecond();
                Play.AwayFor(seconds);
                Player.Boot(dir);
                Assert.DoesNotContain("WelcomeBackPopup", Player.Show());
                // Integer division makes 100 seconds pay at least 10 * cps, and 600 seconds at
                // least 60 * cps.
                Assert.True(Play.Data.coinsCount >= coins + seconds / 10 * cps);
                // Raising unlockLevel to the mini-game threshold leaves that tutorial pending. The
                // next loop's "wait 3" and "quit" save it, so the 600-second boot also skips the
                // popup.
                Play.Data.unlockLevel = GameController.MiniGameUnlockLevel;
            }
        }

        [Fact]
        public void ARewardChestKeepsItsFlagWhenTheBoardIsRebuilt()
        {
            var dir = Play.PastTutorialStart();
            // A level-1 chest is placed on frame 2 with the last flag set. The test expects
            // isGiftsInFrames, keyed by the frame number as a string, to stay true.
            UnityEngine.Engine.Run(() => GameController.instance.packageGenerator.CreatePackage(Items.PackageType.CHEST, 1, 2, false, true));
            // Losing and regaining focus rebuilds the board from the data, the first of the two
            // rebuilds checked.
            Play.Run("focus off", "focus on", "wait 1");
            Assert.True(Play.Data.isGiftsInFrames["2"]);
            Play.Run("quit");
            Player.Boot(dir);
            Assert.True(Play.Data.isGiftsInFrames["2"]);
        }

        [Fact]
        public void QuitAndRestartKeepTheBoardCoinsXpAndLevel()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 6", "quit");
            var (coins, xp, board) = (Play.Data.coinsCount, Play.Data.XP, Play.Board());
            Player.Boot(dir);
            Assert.Equal(board, Play.Board());
            Assert.Equal(2, Play.Data.level);
            Assert.Equal(xp, Play.Data.XP);
            // The check uses >= because coins can only grow during the boot, for example through
            // offline pay.
            Assert.True(Play.Data.coinsCount >= coins);
        }

        [Fact]
        public void CheatsDoWhatTheirCodeSays()
        {
            Play.PastTutorialStart();
            var coins = Play.Data.coinsCount;
            Play.Run("click GameController.AddCoins");
            // AddCoins adds 10^19 coins, kept exact by decimal arithmetic.
            Assert.Equal(coins + 10000000000000000000m, Play.Data.coinsCount);
            Play.Run("click GameController.Add10000Coins");
            // Add10000Coins adds a further 10^15: 10001000000000000000 - 10000000000000000000 =
            // 1000000000000000.
            Assert.Equal(coins + 10001000000000000000m, Play.Data.coinsCount);
            Play.Data.MiniGameLivesCount = 0;
            // AddEnergy refills the lives from 0 to 3.
            Play.Run("click GameController.AddEnergy");
            Assert.Equal(3, Play.Data.MiniGameLivesCount);
            Play.Run("click GameController.PrintNextY", "wait 1");
            Assert.Equal(2, Play.Data.level);
        }
    }
}

/*
 * Plays past the opening tutorial, then drives achievements, the gnome book, settings,
 * notifications and the later tutorial steps through Play.Run commands. Results are checked
 * against DataManager's achievement arrays, UserData, PlayerPrefs and the screen text. Several
 * tests write data directly, such as achievement progress, unlock level, coins or initial level,
 * to jump straight to a threshold instead of playing up to it. What persists is checked by
 * quitting and booting the same folder. Static records such as NotificationManager.Scheduled and
 * Application.OpenedUrls are cleared inside a test before the action it measures.
 */
using System.Linq;
using Assets.SimpleAndroidNotifications;
using Manager;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Achievements, the gnome book, settings, notifications and the tutorial, played through the start.</summary>
    public class ProgressTests
    {
        [Fact]
        public void AchievementsListTheirProgressAndAReachedTargetPaysCoinsAndAStar()
        {
            Play.PastTutorialStart();
            var screen = Play.Run("click GameController.ShowAchievements", "wait 1", "show");
            // Counts the screen lines for achievement item names, one per listed achievement, and
            // expects seven.
            Assert.Equal(7, screen.Split('\n').Count(l => l.Contains("itemPrefab(Clone)/nameTxt")));
            Assert.Contains("nameTxt: Gotta Tap Fast", screen);
            Assert.Contains("progressTxt: 1/700", screen);
            Play.Run("click Achievements.CloseButtonOn", "wait 1");
            // Setting progress to 299 puts the achievement one chest short, so the single chest
            // tap below reaches the target. The reward still stays unclaimed until its button is
            // pressed.
            DataManager.instance.achievementData.progressByAchievement[AchievementData.UNPACKER_BRONZE] = 299;
            Play.Run("wait 11", "tap frame:0", "wait 1");
            Assert.False(DataManager.instance.achievementData.isClaimedByAchievment[AchievementData.UNPACKER_BRONZE]);
            var coins = Play.Data.coinsCount;
            // The sixth listed item's reward button claims the reached achievement.
            Play.Run("click GameController.ShowAchievements", "wait 1", "click AchievementItem[5].RewardButton");
            Assert.Equal(1, DataManager.instance.achievementData.starByAchievment[AchievementData.UNPACKER_BRONZE]);
            Assert.True(Play.Data.coinsCount > coins);
            // After the claim the item shows its next tier, which needs 3000 chests.
            Assert.Contains("description: Open 3000 chests", Player.Show());
        }

        [Fact]
        public void MergesBarrelTapsAndPurchasesAdvanceTheirAchievements()
        {
            Play.PastTutorialStart();
            var progress = DataManager.instance.achievementData.progressByAchievement;
            // ToArray takes a copy, because progress is the live collection that the actions below
            // change.
            var before = progress.ToArray();
            Play.Run("down Barrel", "up Barrel", "wait 10", "tap frame:0", "wait 11", "tap frame:2", "drag frame:0 frame:2");
            Assert.Equal(before[AchievementData.GOTTA_TAP_FAST] + 1, progress[AchievementData.GOTTA_TAP_FAST]);
            Assert.Equal(before[AchievementData.NOVICE_MERGER] + 1, progress[AchievementData.NOVICE_MERGER]);
            Assert.Equal(before[AchievementData.LITTLE_MAYOR] + 1, progress[AchievementData.LITTLE_MAYOR]);
            // Two chest taps count twice, while the one barrel press and the one merge each count
            // once.
            Assert.Equal(before[AchievementData.UNPACKER_BRONZE] + 2, progress[AchievementData.UNPACKER_BRONZE]);
        }

        [Fact]
        public void GnomeBookUpgradeTakesThePriceAndRaisesMiningOfThatLevelOnTheBoard()
        {
            Play.PastTutorialStart();
            var gnome = GameController.instance.frameManager.frames[1].Gnome;
            // This is the tutorial's level-2 gnome on frame 1, and its gain is read before any
            // upgrade.
            var gain = gnome.gainAmount;
            Play.Run("click GameController.ShowGnomeBookPopup", "wait 1", "click GnomBookItem[1].UpgradeButtonOn", "wait 1");
            // Without coins added, the first upgrade click must leave gainAmount unchanged.
            Assert.Equal(gain, gnome.gainAmount);
            var spent = DataManager.instance.achievementData.progressByAchievement[AchievementData.TINY_SPENDER];
            Play.Run("click GameController.AddCoins", "click GnomBookItem[1].UpgradeButtonOn", "wait 2");
            // A paid upgrade multiplies the gain by 1.15, so 10 becomes 11.5. Using a decimal
            // keeps the equality exact.
            Assert.Equal(gain * 1.15m, gnome.gainAmount);
            Assert.Equal(spent + 1, DataManager.instance.achievementData.progressByAchievement[AchievementData.TINY_SPENDER]);
            // The upgrade level is stored under the gnome level as a string key, here "2", and is
            // now 2.
            Assert.Equal(2, Play.Data.gnomeUpgradeByLevel["2"]);
            Assert.True(Play.Data.coinsCount < 10000000000000000000m);
            var screen = Play.Run("click GnomeBookPopup.PageRight", "click GnomBookItem[1].OpenMoreInfoAboutGnom", "wait 1", "show");
            Assert.Contains("gnomBookItemInfoPopup/nameText: Pebble Picker", screen);
        }

        [Fact]
        public void GnomeBookFirstUpgradeOfTheStartingLevelIsFree()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.initialLevel = 2;
            Play.Run("wait 1", "quit");
            Player.Boot(dir);
            // Coins are set after the reboot, so any payment would show as a drop from 5000.
            Play.Data.coinsCount = 5000;
            Play.Run("click GameController.ShowGnomeBookPopup", "wait 1", "click GnomBookItem[1].UpgradeButtonOn", "wait 2");
            Assert.Equal(2, Play.Data.gnomeUpgradeByLevel["2"]);
            // The level rises to 2 while the coins stay at 5000, so the first upgrade of the
            // starting level costs nothing.
            Assert.Equal(5000, Play.Data.coinsCount);
        }

        [Fact]
        public void GnomeBookFreeUpgradeComesThroughTheRewardedVideo()
        {
            Play.PastTutorialStart();
            Play.Run("click GameController.ShowGnomeBookPopup", "wait 1", "click GnomBookItem[1].FreeButtonOn", "wait 1");
            // The free button records the upgrade under the level key once the rewarded video has
            // run.
            Assert.True(Play.Data.gnomeUpgradedByFreeButton["2"]);
        }

        [Fact]
        public void SettingsSwitchesAreKeptAcrossRuns()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.SoundToggle", "click SettingsPopup.MusicToggle",
                "click SettingsPopup.VibrationToggle", "click SettingsPopup.NotificationsToggle", "wait 1", "quit");
            Player.Boot(dir);
            var screen = Play.Run("click GameController.ShowSettingsPopup", "wait 1", "show");
            Assert.Contains("soundTxt: Sound off", screen);
            Assert.Contains("musicTxt: Music off", screen);
            Assert.Contains("vibrationTxt: Vibration off", screen);
            // The notifications switch is read from PlayerPrefs rather than from screen text.
            Assert.Equal(1, PlayerPrefs.GetInt("NotificationsOff"));
        }

        [Fact]
        public void ChoosingALanguageRestartsTheGameInIt()
        {
            Play.PastTutorialStart();
            var screen = Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.LanguagesDropdownOpen", "wait 1", "show");
            Assert.Contains("LanguageText: Spanish", screen);
            // Picking a language restarts the game, and the three-second wait covers that restart.
            Play.Run("click LanguageButtonItem[1].LanguageButtonOn", "wait 3");
            screen = Play.Run("click GameController.ShowSettingsPopup", "wait 1", "show");
            Assert.Contains("soundTxt: Sonido sí", screen);
            // The level-2 gnome on frame 1 survives the language restart.
            Assert.Contains("1:gnome 2", screen);
        }

        [Fact]
        public void SettingsLinksOpenTheirAddresses()
        {
            Play.PastTutorialStart();
            // Clearing the list makes indexes 0 to 2 the three clicks below, in click order.
            Application.OpenedUrls.Clear();
            Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.RateUs", "click SettingsPopup.OpenFacebook", "click SettingsPopup.MailToSupport");
            Assert.Equal("https://store.example/gnomes", Application.OpenedUrls[0]);
            Assert.Equal("https://facebook.example/studio", Application.OpenedUrls[1]);
            Assert.StartsWith("mailto:support@studio.example?subject=", Application.OpenedUrls[2]);
        }

        [Fact]
        public void ResetAllDataStartsOverAsAFirstLaunch()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.ResetAllData", "wait 5");
            // After the reset, the consent popup returns as on a first launch.
            Assert.Contains("popups: GDPRPopup", Player.Show());
            var screen = Play.Run("click GDPRPopup.Accept", "wait 1", "show");
            Assert.Contains("TutorialText: Welcome to the mine!", screen);
            Assert.Contains("board: 0:empty | 1:empty", screen);
            Play.Run("wait 2", "quit");
            Player.Boot(dir);
            // The empty board is still there after a reboot, so the reset was saved.
            Assert.Contains("0:empty | 1:empty", Play.Board());
        }

        [Fact]
        public void LosingFocusAfterTheTutorialSchedulesTheReminders()
        {
            Play.PastTutorialStart();
            // Cleared so that only reminders scheduled by this loss of focus are checked.
            NotificationManager.Scheduled.Clear();
            Play.Run("focus off", "focus on");
            Assert.Contains(NotificationManager.Scheduled, n => n.Message == "Your gnomes are waiting for you!" && n.Delay.TotalHours == 3);
            // Losing focus schedules two reminders, one after 3 hours and one after 24 hours.
            Assert.Contains(NotificationManager.Scheduled, n => n.Message == "Come back, the mine misses you!" && n.Delay.TotalHours == 24);
        }

        [Fact]
        public void SwitchingNotificationsOffCancelsTheScheduledAndSchedulesNoMore()
        {
            Play.PastTutorialStart();
            NotificationManager.Scheduled.Clear();
            Play.Run("focus off", "focus on");
            Assert.NotEmpty(NotificationManager.Scheduled);
            Play.Run("click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.NotificationsToggle", "click SettingsPopup.CloseButtonOn", "wait 1");
            // Switching notifications off and closing settings empties the scheduled list.
            Assert.Empty(NotificationManager.Scheduled);
            Play.Run("focus off", "focus on");
            // Later focus losses schedule nothing while notifications are off.
            Assert.Empty(NotificationManager.Scheduled);
        }

        [Fact]
        public void TutorialWalksTheProgressBarShopMiniGameAndGnomeBookSteps()
        {
            Play.PastTutorialStart();
            // The opening tutorial covered steps 0 to 4, so index 5 is next.
            Assert.Equal(5, Play.Data.tutorialIndex);
            var screen = Play.Run("wait 1", "drag frame:1 frame:3", "show");
            // Moving the gnome at this step shows no tutorial text.
            Assert.DoesNotContain("TutorialText", screen);
            Assert.Contains("3:gnome 2", screen);
            Play.Run("click GameController.PrintNextY", "wait 1");
            Assert.Contains("TutorialText: Fill the bar", Player.Show());
            Play.Run("click PlatformUnlocPopup.CloseButtonOn", "wait 6", "click TutorialManager.TapOnProgressBar", "wait 1");
            Assert.Equal(6, Play.Data.tutorialIndex);
            Play.Run("click GameController.AddCoins", "wait 4");
            Assert.Contains("TutorialText: Open the shop", Player.Show());
            Play.Run("click GameController.ShowShop", "wait 3");
            Assert.Contains("TutorialText: Buy your first gnome", Player.Show());
            Play.Run("click TutorialManager.BuyGnome", "wait 2", "click Market.CloseButtonOn", "wait 1");
            // Opening the shop and buying the gnome take the index from 6 to 8.
            Assert.Equal(8, Play.Data.tutorialIndex);
            // The unlock level is raised so that levelling the gnome up by six unlocks the
            // mini-game.
            Play.Data.unlockLevel = 7;
            Play.Run("wait 11", "tap frame:0", "wait 1");
            Engine.Run(() => GameController.instance.frameManager.frames[0].Gnome.LevelUp(6));
            Play.Run("wait 1", "click UnlockGnomePopup.CloseButtonOn", "wait 2");
            Assert.Contains("TutorialBannerYellow/TutorialTextYellow: Mini-game unlocked!", Player.Show());
            Assert.Contains("TutorialBannerYellow/TutorialTextWhite: Whack the hamsters", Player.Show());
            Play.Run("click GameController.ShowMiniGameSlider", "wait 2");
            // Opening the slider completes the mini-game step.
            Assert.Equal(9, Play.Data.tutorialIndex);
            Play.Run("click MiniGameSlider.CloseButtonOn", "wait 1");
            // Two more levels unlock the gnome book, which is the next step.
            Engine.Run(() => GameController.instance.frameManager.frames[0].Gnome.LevelUp(2));
            Play.Run("wait 1", "click UnlockGnomePopup.CloseButtonOn", "wait 2");
            Assert.Contains("TutorialTextYellow: Gnome book unlocked!", Player.Show());
            Play.Run("click GameController.ShowGnomeBookPopup", "wait 3");
            Assert.Equal(10, Play.Data.tutorialIndex);
            Assert.Contains("TutorialText: Upgrade this gnome to mine more.", Player.Show());
            Play.Run("click TutorialManager.UpgradeGnome", "wait 2");
            // Upgrading the gnome in the book ends at index 11.
            Assert.Equal(11, Play.Data.tutorialIndex);
        }
    }
}

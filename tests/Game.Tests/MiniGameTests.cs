/*
 * These tests play the mini-game, reached from the slider popup, through the scripted commands.
 * InMiniGame unlocks gnome level 8, plays the first slider item and waits out the countdown. A
 * "type" command sets a tuning entry, which is stored as a PlayerPrefs string and read again when
 * the next game starts. Lives are in Play.Data, and the tests set them and their timers directly.
 */
using System;
using System.Linq;
using Manager;
using MiniGame;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The mini-game: slider, lives, play, results, pause and tuning, played through the start.</summary>
    public class MiniGameTests
    {
        /// <summary>Past the opening tutorial with gnome level 8 unlocked, in the mini-game after its countdown.</summary>
        static string InMiniGame()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.unlockLevel = 8;
            Play.Run("click GameController.ShowMiniGameSlider", "wait 1", "click GnomeMiniSliderItem[0].PlayButtonCall", "wait 4");
            return dir;
        }

        static void TapHoles(int taps)
        {
            // The taps cycle over frames 0 to 8; for example, 90 taps hit each of the nine holes
            // ten times.
            for (int i = 0; i < taps; i++) Play.Run("tap frame:" + i % 9);
        }

        [Fact]
        public void SliderOpensFromGnomeLevelEightAndAPlayLoadsTheMiniGame()
        {
            Play.PastTutorialStart();
            // Below gnome level 8 the slider opens the coming-soon popup instead.
            Assert.Contains("popups: CommingSoonMiniGamePopup", Play.Run("click GameController.ShowMiniGameSlider", "wait 1", "show"));
            Play.Run("click CommingSoonMiniGamePopup.CloseButtonOn", "wait 1");
            Play.Data.unlockLevel = 8;
            var screen = Play.Run("click GameController.ShowMiniGameSlider", "wait 1", "show");
            Assert.Contains("popups: MiniGameSlider", screen);
            Assert.Contains("LevelnameText: Level 39", screen);
            Assert.Contains("MiniGameSlider/LivesCountText: 3", screen);
            Assert.Contains("scene: mini", Play.Run("click GnomeMiniSliderItem[0].PlayButtonCall", "wait 1", "show"));
            // Starting a play spends one of the three lives.
            Assert.Equal(2, Play.Data.MiniGameLivesCount);
        }

        [Fact]
        public void WithNoLivesTheOutOfEnergyVideoRefillsThem()
        {
            Play.PastTutorialStart();
            Play.Data.unlockLevel = 8;
            Play.Data.MiniGameLivesCount = 0;
            var screen = Play.Run("click GameController.ShowMiniGameSlider", "wait 1", "click GnomeMiniSliderItem[0].PlayButtonCall", "wait 1", "show");
            Assert.Contains("popups: OutOfEnergyPopup", screen);
            Assert.Contains("scene: main", screen);
            Play.Run("click OutOfEnergyPopup.ShowVideoAd", "wait 1");
            Assert.Equal(MiniGameLivesManager.MaxEnergyCount, Play.Data.MiniGameLivesCount);
        }

        [Fact]
        public void LivesComeBackOneAnHourAlsoWhileAway()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.MiniGameLivesCount = 0;
            Play.Data.MiniGameLivesTimeCounter = 3600;
            Play.Data.MiniGameLivesSaveTime = DateTime.Now.AddSeconds(-3700).ToBinary();
            Play.Run("focus off", "focus on");
            // At one life per 3600 seconds, 3700 seconds away restore one life (3700 is under
            // 7200). Regaining focus applies the restore.
            Assert.Equal(1, Play.Data.MiniGameLivesCount);
            Play.Data.HasUnlimitedEnergy = true;
            // With unlimited energy, SpendLife succeeds without lowering the count.
            Assert.True(MiniGameLivesManager.Instance.SpendLife());
            Assert.Equal(1, Play.Data.MiniGameLivesCount);
        }

        [Fact]
        public void ResultsPayCoinsRaiseTheLevelOnAFirstStarAndContinueReturnsToMain()
        {
            InMiniGame();
            // Tuning each hamster type to 1000 points lets the taps score enough for a first star.
            Play.Run("type HamsterScore 1000", "type ArmoredHamsterScore 1000");
            TapHoles(90);
            var coins = Play.Data.coinsCount;
            // The round is over after 65 seconds, when the results pay coins and raise the
            // mini-game level from 1 to 2.
            Assert.Contains("popups: ResultsPopup", Play.Run("wait 65", "show"));
            Assert.True(Play.Data.coinsCount > coins);
            Assert.Equal(2, Play.Data.MiniGameLevel);
            var screen = Play.Run("click ResultsPopup.ContinueButtonOn", "wait 4", "show");
            Assert.Contains("scene: main", screen);
            Assert.Contains("popups: MiniGameSlider", screen);
        }

        [Fact]
        public void ATapDuringAFallNeitherScoresNorReturnsTheHamsterTwice()
        {
            InMiniGame();
            Play.Run("wait 1");
            var hamster = Player.Active(typeof(MiniGnome)).Cast<MiniGnome>().First(g => g.Type == GnomeType.Hamster);
            var score = MiniGameController.Instance.ScoreController;
            int hits = score.ItemsHitCount, misses = score.ItemsMissCount;
            // The fall starts before the tap, so the tap must not count as a hit. The hamster is
            // counted as one miss and returned to the pool exactly once.
            Engine.Run(() => hamster.PlayFallAnimation());
            Play.Run("tap frame:" + hamster.Frame.Index, "wait 1");
            Assert.Equal(hits, score.ItemsHitCount);
            Assert.Equal(misses + 1, score.ItemsMissCount);
            Assert.Single(MiniGameController.Instance.Generator.GnomesPool, g => g == hamster);
        }

        [Fact]
        public void TuningValuesReadTheSameUnderACommaDecimalLanguage()
        {
            InMiniGame();
            // German writes 1.5 as 1,5. The restart re-reads tuning under that culture, yet the
            // stored string stays "1.5" and each gnome reads 1.5f.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Play.Run("click MiniGameController.PauseGame True", "wait 1", "click PausePopup.RestartButtonOn", "wait 5");
            Assert.Equal("1.5", PlayerPrefs.GetString("HamsterMaxLifeTime"));
            Assert.All(Player.Active(typeof(MiniGnome)).Cast<MiniGnome>(), g => Assert.Equal(1.5f, g.HamsterMaxLifeTime));
        }

        [Fact]
        public void PauseStopsTheClockPlayResumesRestartSpendsALifeAndHomeReturns()
        {
            InMiniGame();
            Play.Run("click MiniGameController.PauseGame True", "wait 1");
            var time = Player.Show();
            Assert.Contains("popups: PausePopup", time);
            Play.Run("wait 3");
            // The TimeText line must not change during the three paused seconds.
            Assert.Equal(System.Text.RegularExpressions.Regex.Match(time, "TimeText: .*").Value, System.Text.RegularExpressions.Regex.Match(Player.Show(), "TimeText: .*").Value);
            Play.Run("click PausePopup.PlayButtonOn", "wait 3");
            Assert.DoesNotContain("PausePopup", Player.Show());
            var lives = Play.Data.MiniGameLivesCount;
            Play.Run("click MiniGameController.PauseGame True", "wait 1", "click PausePopup.RestartButtonOn", "wait 3");
            Assert.Equal("mini", SceneManager.GetActiveScene().name);
            // The restart reloads the mini scene and spends one life.
            Assert.Equal(lives - 1, Play.Data.MiniGameLivesCount);
            Play.Run("wait 3", "click MiniGameController.PauseGame True", "wait 1", "click PausePopup.HomeButtonOn", "wait 4");
            Assert.Equal("main", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TuningSavesParsableEntriesForTheNextGame()
        {
            InMiniGame();
            // The values 77 and 20 parse and are stored as typed. "oops" and the empty entry fall
            // back to their defaults.
            Play.Run("type HamsterScore 77", "type GnomeTime 20", "type TimerProb oops", "type GnomeProb ");
            Assert.Equal("77", PlayerPrefs.GetString("HamsterScore"));
            Assert.Equal("20", PlayerPrefs.GetString("GnomeTime"));
            Assert.Equal(MiniGame.MiniGameSettings.DefaultTimerProb, PlayerPrefs.GetString("TimerProb"));
            Assert.Equal(MiniGame.MiniGameSettings.DefaultGnomeProb, PlayerPrefs.GetString("GnomeProb"));
        }
    }
}

/*
 * These tests check sign-in progress in the cloud by reading cloud.json in the run's folder, under
 * Users/android/LocalPlayer. SavedInTheCloud builds progress and quits so that it is written.
 * NewPhoneOfAPlayerInTheCloud edits that record, deletes the local prefs file and boots again
 * through the tutorial, so the game meets cloud progress with no local save.
 */
using System.IO;
using Manager;
using Newtonsoft.Json.Linq;
using Start;
using Xunit;

namespace Game.Tests
{
    /// <summary>Sign-in, cloud save, restore on a new phone and reset, on the sign-in and database stand-ins.</summary>
    public class CloudTests
    {
        /// <summary>
        /// The null-conditional indexers give null once the player's record is gone, which the
        /// reset test asserts.
        /// </summary>
        static JToken Cloud(string dir) => JObject.Parse(File.ReadAllText(Path.Combine(dir, "cloud.json")))["Users"]?["android"]?["LocalPlayer"];

        /// <summary>A phone whose progress (gnome level 6, player level 2, a gift on frame 3) is in the cloud.</summary>
        static string SavedInTheCloud()
        {
            var dir = Play.PastTutorialStart();
            Play.Data.unlockLevel = 6;
            UnityEngine.Engine.Run(() => GameController.instance.packageGenerator.CreatePackage(Items.PackageType.GIFT, 5, 3));
            // One level-up (to level 2) and the popup close open frame 4; the quit then writes the
            // record.
            Play.Run("click GameController.PrintNextY", "wait 1", "click PlatformUnlocPopup.CloseButtonOn", "wait 8", "quit");
            return dir;
        }

        /// <summary>The same player on a new phone (no local save), through the opening tutorial; the record is
        /// an older one, without the starter pack's coins.</summary>
        static void NewPhoneOfAPlayerInTheCloud()
        {
            var dir = SavedInTheCloud();
            var cloud = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cloud.json")));
            ((JObject)cloud["Users"]["android"]["LocalPlayer"]).Remove("starterPackCoinsCount");
            File.WriteAllText(Path.Combine(dir, "cloud.json"), cloud.ToString());
            // Without playerprefs.json the boot behaves as a first launch on a new phone.
            File.Delete(Path.Combine(dir, "playerprefs.json"));
            Player.Boot(dir);
            Play.OpeningTutorial();
        }

        [Fact]
        public void AfterTheTutorialProgressIsWrittenUnderTheSignedInPlayer()
        {
            var dir = SavedInTheCloud();
            var saved = Cloud(dir);
            Assert.Equal(6, (int)saved["unlockLevel"]);
            Assert.Equal(2, (int)saved["level"]);
            // gnomesInFrames is stored as a JSON string mapping frame "1" to level 2. The gift
            // placed on frame 3 does not appear in it.
            Assert.Equal("{\"1\":2}", (string)saved["gnomesInFrames"]);
        }

        [Fact]
        public void ANewPhoneOffersTheCloudProgressAndRestoringRestartsWithIt()
        {
            NewPhoneOfAPlayerInTheCloud();
            Play.Run("wait 1");
            var screen = Player.Show();
            Assert.Contains("popups: RestorePopup", screen);
            Assert.Contains("gnome <color=#E07949>level 6</color>", screen);
            Play.Run("click RestorePopup.RestoreProgressButton", "wait 3");
            Assert.Equal(6, Play.Data.unlockLevel);
            Assert.Equal(2, Play.Data.level);
            // The restore brings back the cloud board: the gift on frame 3 and frame 4 opened by
            // level 2.
            Assert.StartsWith("0:empty | 1:gnome 2 | 2:empty | 3:gift 5 | 4:empty | 5:locked", Play.Board());
        }

        [Fact]
        public void KeepingTheCurrentGameLeavesTheNewProgress()
        {
            NewPhoneOfAPlayerInTheCloud();
            Play.Run("wait 1", "click RestorePopup.KeepCurrentButton", "wait 1");
            // The values checked here are the fresh game's: unlockLevel 2 and level 1, not the
            // cloud's 6 and 2.
            Assert.Equal(2, Play.Data.unlockLevel);
            Assert.Equal(1, Play.Data.level);
            Assert.DoesNotContain("RestorePopup", Player.Show());
        }

        [Fact]
        public void ResetAllDataAlsoRemovesTheCloudProgress()
        {
            var dir = SavedInTheCloud();
            Player.Boot(dir);
            Play.Run("wait 3", "click GameController.ShowSettingsPopup", "wait 1", "click SettingsPopup.ResetAllData", "wait 1");
            Assert.Null(Cloud(dir));
        }
    }
}

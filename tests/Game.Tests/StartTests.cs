/*
 * Checks a first launch from a new data folder: the consent popup comes first, then after Accept
 * the main scene shows tutorial step zero, zero coins and an empty board. A save whose bytes
 * cannot be deserialized must be dropped without logging an exception, and the game then starts as
 * on a first launch.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchAsksConsentThenShowsTutorialStepZero()
        {
            Play.NewPhone();
            Assert.Contains("popups: GDPRPopup", Play.Run("show"));
            var screen = Play.Run("click GDPRPopup.Accept", "wait 1", "show");
            Assert.Contains("scene: main", screen);
            Assert.Contains("TutorialText: Welcome to the mine!", screen);
            Assert.Contains("coins: 0 ", screen);
            Assert.Contains("board: 0:empty", screen);
        }

        [Fact]
        public void AnUnreadableSaveStartsAsAFirstLaunch()
        {
            var dir = Play.PastTutorialStart();
            Play.Run("quit");
            UnityEngine.PlayerPrefs.SetString("UserData", System.Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            UnityEngine.PlayerPrefs.Save();
            // Exceptions are counted around Player.Boot, since Play.Run's own check covers only
            // the commands it runs.
            int logged = UnityEngine.Debug.Exceptions.Count;
            Start.Player.Boot(dir);
            Assert.Equal(logged, UnityEngine.Debug.Exceptions.Count);
            var screen = Play.Run("wait 1", "show");
            Assert.Contains("TutorialText: Welcome to the mine!", screen);
            Assert.Contains("board: 0:empty | 1:empty", screen);
        }
    }
}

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
    }
}

using System;
using System.IO;
using Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A phone for one test: a fresh data folder, booted through the start as a player would.</summary>
    public static class Play
    {
        public static string NewPhone()
        {
            var dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Player.Boot(dir);
            return dir;
        }

        /// <summary>Runs command lines through the start; returns the last output.</summary>
        public static string Run(params string[] lines)
        {
            string last = "";
            foreach (var l in lines) last = Player.Execute(l);
            return last;
        }

        /// <summary>A first launch past the consent popup and the opening tutorial, with two gnomes merged.</summary>
        public static string PastTutorialStart()
        {
            var dir = NewPhone();
            Run("click GDPRPopup.Accept", "wait 1", "click TutorialManager.NextButtonCall", "wait 2",
                "tap frame:0", "wait 2", "tap frame:1", "wait 2", "drag frame:0 frame:1", "wait 2",
                "click UnlockGnomePopup.CloseButtonOn", "wait 2");
            return dir;
        }
    }
}

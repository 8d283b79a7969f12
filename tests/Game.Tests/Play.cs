using System;
using System.IO;
using System.Text.RegularExpressions;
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
            int logged = UnityEngine.Debug.Exceptions.Count;
            foreach (var l in lines) last = Player.Execute(l);
            Assert.True(UnityEngine.Debug.Exceptions.Count == logged, string.Join("\n", UnityEngine.Debug.Exceptions.GetRange(logged, UnityEngine.Debug.Exceptions.Count - logged)));
            return last;
        }

        /// <summary>A first launch past the consent popup and the opening tutorial (steps 0-4): a level-2 gnome on frame 1.</summary>
        public static string PastTutorialStart()
        {
            var dir = NewPhone();
            OpeningTutorial();
            return dir;
        }

        /// <summary>Consent, then tutorial steps 0-4 as the player does them.</summary>
        public static void OpeningTutorial() =>
            Run("click GDPRPopup.Accept", "wait 1", "click TutorialManager.NextButtonCall", "wait 2",
                "tap frame:0", "wait 2", "tap frame:1", "wait 2", "drag frame:0 frame:1", "wait 2",
                "click UnlockGnomePopup.CloseButtonOn", "wait 2", "click TutorialManager.TapOnBarrel", "wait 1");

        /// <summary>The board line of the screen.</summary>
        public static string Board() => Regex.Match(Player.Show(), "board: (.*)").Groups[1].Value;

        public static UserData Data => Manager.DataManager.instance.userData;

        /// <summary>The phone's clock moves on between two runs: the saved time is set back by that many seconds.</summary>
        public static void AwayFor(int seconds)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var bytes = Convert.FromBase64String(UnityEngine.PlayerPrefs.GetString("UserData"));
            UserData data;
            using (var ms = new MemoryStream(bytes)) data = (UserData)formatter.Deserialize(ms);
            data.saveTime = DateTime.Now.AddSeconds(-seconds).ToBinary().ToString();
            if (long.TryParse(data.giftTime, out long giftTime)) data.giftTime = DateTime.FromBinary(giftTime).AddSeconds(-seconds).ToBinary().ToString();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, data);
                UnityEngine.PlayerPrefs.SetString("UserData", Convert.ToBase64String(ms.ToArray()));
            }
            UnityEngine.PlayerPrefs.Save();
        }
    }
}

using UnityEngine;

namespace Manager
{
    /// <summary>
    /// Hands the camera screenshot or an unlocked gnome to the phone's share sheet.
    /// </summary>
    public class ShareManager : MonoBehaviour
    {
        public static ShareManager instance;

        private void Awake()
        {
            instance = this;
        }

        public void ShareScreenshot()
        {
            ServiceLog.Record("Share screenshot " + System.IO.Path.Combine(Application.persistentDataPath, "ScreenshotCamera.png"));
        }

        public void ShareUnlockedGnome(int level)
        {
            ServiceLog.Record("Share unlocked gnome " + GameController.instance.factory.namesByLevel[level - 1]);
        }
    }
}

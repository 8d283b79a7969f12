/*
 * Keeps this object across scene loads and, in Awake, starts Soomla Traceback with a game key and
 * the device's unique identifier, then applies the stored "gdpr" PlayerPrefs value.
 */
using Soomla;
using Soomla.Traceback;
using UnityEngine;
using UnityEngine.Events;

namespace Manager
{
    public class SoomlaManager : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            var gameKey = "YOUR_SOOMLA_GAME_KEY";
            var deviceId = SystemInfo.deviceUniqueIdentifier;
            SoomlaTraceback.Initialize(gameKey, deviceId);
            UpdateGDPRConsent();
        }

        public void UpdateGDPRConsent()
        {
            // The value is -1 when never stored; only a stored 0 changes the consent setting.
            var gdprConsent = PlayerPrefs.GetInt("gdpr", -1);
            var haveConsent = gdprConsent == 0;
            if (haveConsent)
            {
                SoomlaTraceback.SetUserConsent(false);
            }
        }
    }
}

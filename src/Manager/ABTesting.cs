using UnityEngine;

namespace Manager
{
    /// <summary>
    /// Values under A/B test: how many popup closes between interstitials, how long a popup must
    /// stay open before its close may show one, and which subscription popup layout to show.
    /// </summary>
    [System.Serializable]
    public class ABTestingData
    {
        public int InterstitialAdsPopupCloseCount = 3;
        public float InterstitialAdsStayOnPopupTime = 5f;
        public int SubscriptionPopupVersion = 1;
    }

    public class ABTesting : MonoBehaviour
    {
        public ABTestingData CurrentTestingData;

        public void Init()
        {
            Load();
        }

        /// <summary>
        /// Takes the values under test: with no test running, the defaults.
        /// </summary>
        public void Load()
        {
            CurrentTestingData = new ABTestingData();
        }
    }
}

/*
 * On start, sets up the AppsFlyer SDK with its key and app ID, reports an app launch, asks for
 * conversion data and keeps this object alive across scene loads.
 */
using UnityEngine;

public class AppsFlyerManager : MonoBehaviour
{
    bool tokenSent = false;

    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");

        AppsFlyer.trackAppLaunch ();
        AppsFlyer.getConversionData();

        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
    }

}

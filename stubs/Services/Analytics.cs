// Stand-ins for analytics, attribution and notifications (DevToDev, Facebook.Unity, AppsFlyer, Soomla,
// Assets.SimpleAndroidNotifications): each call is recorded with its parameters and written to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ServiceLog
{
    public static readonly List<string> Calls = new List<string>();
    public static void Record(string call)
    {
        Calls.Add(call);
        Debug.Log("[service] " + call);
    }
}

namespace DevToDev
{
    public enum AccrualType { Earned = 0, Purchased = 1 }
    public class CustomEventParams
    {
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        public void AddParam(string key, int value) => Params[key] = value;
        public void AddParam(string key, string value) => Params[key] = value;
        public void AddParam(string key, long value) => Params[key] = value;
        public void AddParam(string key, double value) => Params[key] = value;
        public override string ToString() => string.Join(", ", Params.Select(p => p.Key + "=" + p.Value));
    }
    public class LocationEventParams
    {
        readonly List<string> parts = new List<string>();
        public void SetDuration(long duration) => parts.Add("duration=" + duration);
        public void SetEarned(Dictionary<string, int> r) => parts.Add("earned=" + string.Join(",", r.Select(x => x.Key + ":" + x.Value)));
        public void SetSpent(Dictionary<string, int> r) => parts.Add("spent=" + string.Join(",", r.Select(x => x.Key + ":" + x.Value)));
        public void SetSource(string source) => parts.Add("source=" + source);
        public void SetSuccessfulCompletion(bool ok) => parts.Add("success=" + ok);
        public override string ToString() => string.Join(", ", parts);
    }
    public static class Analytics
    {
        static void R(string s) => ServiceLog.Record("DevToDev." + s);
        public static string ApplicationVersion { set => R("ApplicationVersion " + value); }
        public static void Initialize(string appKey, string secretKey) => R("Initialize");
        public static void CustomEvent(string eventName) => R("CustomEvent " + eventName);
        public static void CustomEvent(string eventName, CustomEventParams p) => R($"CustomEvent {eventName} {p}");
        public static void CurrencyAccrual(int amount, string currencyName, AccrualType t) => R($"CurrencyAccrual {amount} {currencyName} {t}");
        public static void StartProgressionEvent(string location, LocationEventParams p) => R($"StartProgressionEvent {location} {p}");
        public static void EndProgressionEvent(string location, LocationEventParams p) => R($"EndProgressionEvent {location} {p}");
        public static void InAppPurchase(string id, string type, int amount, int price, string currency) => R($"InAppPurchase {id} {type} {amount} {price} {currency}");
        public static void LevelUp(int level) => R("LevelUp " + level);
        public static void RealPayment(string id, float price, string name, string currency) => R($"RealPayment {id} {price} {name} {currency}");
        public static void Tutorial(int step) => R("Tutorial " + step);
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Init finishes at once and calls onInitComplete before it returns, where the Facebook SDK
        /// reports completion later. onHideUnity is never called, since no Facebook screen is ever
        /// shown.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            ServiceLog.Record("FB.Init");
            onInitComplete?.Invoke();
        }
        public static void ActivateApp() => ServiceLog.Record("FB.ActivateApp");
    }
}

public class AppsFlyer : MonoBehaviour
{
    public static void setAppsFlyerKey(string key) => ServiceLog.Record("AppsFlyer.setAppsFlyerKey");
    public static void setAppID(string id) => ServiceLog.Record("AppsFlyer.setAppID");
    public static void init(string devKey, string callbackObject) => ServiceLog.Record("AppsFlyer.init " + callbackObject);
    public static void trackAppLaunch() => ServiceLog.Record("AppsFlyer.trackAppLaunch");
    public static void getConversionData() => ServiceLog.Record("AppsFlyer.getConversionData");
    public static void trackRichEvent(string eventName, Dictionary<string, string> values) =>
        ServiceLog.Record($"AppsFlyer.trackRichEvent {eventName} {string.Join(",", (values ?? new Dictionary<string, string>()).Select(v => v.Key + "=" + v.Value))}");
}

namespace Soomla { public static class SoomlaInfo { } }
namespace Soomla.Traceback
{
    public static class SoomlaTraceback
    {
        public static void Initialize(string appKey, string userId) => ServiceLog.Record("Soomla.Initialize " + userId);
        public static void SetUserConsent(bool consent) => ServiceLog.Record("Soomla.SetUserConsent " + consent);
    }
}

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Bell = 0, Clock, Heart, Message, Star }
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title, Message, Ticker, LargeIcon;
        public bool Sound, Vibrate, Light;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
    }
    /// <summary>The phone's notification centre: scheduled notifications are recorded and logged.</summary>
    public static class NotificationManager
    {
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();
        public static int SendCustom(NotificationParams p)
        {
            Scheduled.Add(p);
            ServiceLog.Record($"Notification scheduled in {p.Delay.TotalSeconds}s: {p.Title} / {p.Message}");
            return p.Id;
        }
        public static void CancelAll()
        {
            Scheduled.Clear();
            ServiceLog.Record("Notifications cancelled");
        }
    }
}

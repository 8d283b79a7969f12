// Stand-in for the ad network SDK (rewarded video and interstitial). A rewarded video is loaded a second
// after initialisation; showing it reports it watched to the callbacks on the next frame, then the next
// video loads. An interstitial is recorded and logged.
using System.Collections.Generic;
using UnityEngine;

namespace AdNetwork
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool isPrecache);
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }

    public static class Ads
    {
        public const int INTERSTITIAL = 3, REWARDED_VIDEO = 128;
        public static readonly List<string> Shown = new List<string>();
        static IRewardedVideoAdListener listener;
        static bool videoLoaded;
        public static bool Consent { get; private set; }

        public static void initialize(int adTypes, bool consent)
        {
            Consent = consent;
            ServiceLog.Record("Ads.initialize consent=" + consent);
            LoadVideo(60);
        }
        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener l) => listener = l;
        public static bool isLoaded(int adType) => adType != REWARDED_VIDEO || videoLoaded;

        static void LoadVideo(int frames) => Engine.After(frames, () =>
        {
            videoLoaded = true;
            listener?.onRewardedVideoLoaded(false);
        });

        public static bool show(int adType, string placement)
        {
            Shown.Add((adType == REWARDED_VIDEO ? "rewarded:" : "interstitial:") + placement);
            ServiceLog.Record($"Ads.show {(adType == REWARDED_VIDEO ? "rewarded video" : "interstitial")} {placement}");
            if (adType != REWARDED_VIDEO) return true;
            if (!videoLoaded) return false;
            videoLoaded = false;
            Engine.EarlyTickers.Add(() =>
            {
                listener?.onRewardedVideoFinished(1, placement);
                listener?.onRewardedVideoClosed(true);
                LoadVideo(60);
            });
            return true;
        }
    }
}

// Stand-in for the Supersonic ads SDK (namespace Supersonic, global SupersonicEvents,
// SupersonicError, SupersonicPlacement): the rewarded video is ready once initialised, and showing
// it plays to the end at once: opened, rewarded, closed.
using System;
using UnityEngine;

namespace Supersonic
{
    public static class Agent
    {
        private static bool s_rewardedVideoReady;

        public static void start() { }

        public static void initRewardedVideo(string appKey, string userId)
        {
            s_rewardedVideoReady = true;
            SupersonicEvents.RaiseRewardedVideoInitSuccess();
        }

        public static bool isRewardedVideoAvailable()
        {
            return s_rewardedVideoReady;
        }

        public static void showRewardedVideo()
        {
            if (!s_rewardedVideoReady)
            {
                EngineHost.Record("ad", "rewarded video not ready");
                return;
            }
            EngineHost.Record("ad", "rewarded video shown");
            SupersonicEvents.RaiseRewardedVideoAdOpened();
            SupersonicEvents.RaiseRewardedVideoAdRewarded(new SupersonicPlacement());
            SupersonicEvents.RaiseRewardedVideoAdClosed();
        }

        public static void onPause() { }

        public static void onResume() { }

        internal static void ResetStatics()
        {
            s_rewardedVideoReady = false;
        }
    }
}

public static class SupersonicEvents
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;

    internal static void RaiseRewardedVideoInitSuccess() { if (onRewardedVideoInitSuccessEvent != null) onRewardedVideoInitSuccessEvent(); }
    internal static void RaiseRewardedVideoAdOpened() { if (onRewardedVideoAdOpenedEvent != null) onRewardedVideoAdOpenedEvent(); }
    internal static void RaiseRewardedVideoAdRewarded(SupersonicPlacement placement) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(placement); }
    internal static void RaiseRewardedVideoAdClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }

    internal static void ResetStatics()
    {
        onRewardedVideoInitSuccessEvent = null;
        onRewardedVideoInitFailEvent = null;
        onRewardedVideoAdOpenedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdClosedEvent = null;
    }
}

public class SupersonicError
{
    private readonly string m_description;

    public string getDescription() { return m_description; }
}

public class SupersonicPlacement { }

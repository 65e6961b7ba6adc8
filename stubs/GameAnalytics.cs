// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): design events are recorded for the host
// ("event: ...") instead of being sent.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            UnityEngine.EngineHost.Record("event", eventName);
        }
    }
}

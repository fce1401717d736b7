// Stand-in for the GameAnalytics Unity SDK (namespace GameAnalyticsSDK): records nothing, one Debug.Log line per call.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Debug.Log(string.Format("[GameAnalytics] business event {0} {1} {2}:{3} cart {4}", currency, amount, itemType, itemId, cartType));
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            // The receipt and signature are ignored here; the real SDK sends them for validation.
            Debug.Log(string.Format("[GameAnalytics] business event (Google Play) {0} {1} {2}:{3} cart {4}", currency, amount, itemType, itemId, cartType));
        }
    }
}

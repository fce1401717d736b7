// Stand-in for the GameAnalytics Unity SDK wrapper (namespace GameAnalyticsSDK.Wrapper): records nothing, one Debug.Log line per call.
using UnityEngine;

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static void AddDesignEvent(string eventId)
        {
            Debug.Log("[GameAnalytics] design event " + eventId);
        }

        public static void AddDesignEvent(string eventId, float eventValue)
        {
            Debug.Log("[GameAnalytics] design event " + eventId + " = " + eventValue);
        }

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log(string.Format("[GameAnalytics] resource event {0} {1} {2} {3}:{4}", flowType, currency, amount, itemType, itemId));
        }
    }
}

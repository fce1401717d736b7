// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): never initialized, never logged in; records nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized
        {
            get { return false; }
        }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("[Facebook] purchase " + logPurchase + " " + currency + " not logged: not initialized");
        }
    }
}

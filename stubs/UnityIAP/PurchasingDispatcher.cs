// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): a small MonoBehaviour that delivers the
// store's answers to the game on the main thread, one frame after they were asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    internal sealed class PurchasingDispatcher : MonoBehaviour
    {
        private static PurchasingDispatcher s_instance;
        private static readonly List<Action> s_pending = new List<Action>();

        public static void NextFrame(Action action)
        {
            if (s_instance == null)
            {
                var go = new GameObject("UnityPurchasing");
                s_instance = go.AddComponent<PurchasingDispatcher>();
                Object.DontDestroyOnLoad(go);
            }
            s_pending.Add(action);
        }

        // Runs what was asked for before this frame; an exception from the game's listener goes to
        // the frame loop, which logs it, and the rest run on the next frames.
        private void Update()
        {
            int due = s_pending.Count;
            for (int i = 0; i < due && s_pending.Count > 0; i++)
            {
                Action action = s_pending[0];
                s_pending.RemoveAt(0);
                action();
            }
        }
    }
}

// Stand-in for the BestHTTP library: the MonoBehaviour whose Update runs the callbacks of finished
// requests on the game's main thread.
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        public static HTTPUpdateDelegator Instance { get; private set; }

        /// <summary>Makes the GameObject that carries the delegator, once.</summary>
        public static void CheckInstance()
        {
            if (Instance != null)
            {
                return;
            }
            var go = new GameObject("HTTP Update Delegator");
            Instance = go.AddComponent<HTTPUpdateDelegator>();
            Object.DontDestroyOnLoad(go);
        }

        private void Update()
        {
            HTTPManager.OnUpdate();
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
    }
}

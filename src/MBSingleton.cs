using UnityEngine;

/// <summary>
/// A MonoBehaviour with one instance: Instance finds it, or creates it on a GameObject of its own
/// that survives scene loads.
/// </summary>
public class MBSingleton<T> : MonoBehaviour where T : MBSingleton<T>
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = Object.FindObjectOfType<T>();
                if (s_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<T>();
                }
            }
            return s_instance;
        }
    }
}

// Stand-in for the ClockStone Audio Toolkit's SingletonMonoBehaviour<T>: the base of AudioController that holds its one Instance.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    // The component made in Awake; if the game asks before one exists, one is found in the scene
    // or made on a GameObject of its own, so that callers never get null.
    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = Object.FindObjectOfType<T>();
            }
            if (s_instance == null)
            {
                new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return s_instance;
        }
    }

    // Called from the subclass's Awake: the first live component stays the Instance.
    protected bool RegisterInstance()
    {
        if (s_instance != null && s_instance != this)
        {
            return false;
        }
        s_instance = (T)(MonoBehaviour)this;
        return true;
    }

    protected void UnregisterInstance()
    {
        if (ReferenceEquals(s_instance, this))
        {
            s_instance = null;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates, keeps and updates the windows. A window's view is loaded from UIPerfab/&lt;name&gt; and
/// placed under an anchor of the UI root (NGUIRootUI) or, for game-camera windows, of the game
/// area's root (NGUIRootGameArea).
/// </summary>
public class UIWindowManager
{
    public enum Anchor
    {
        Top,
        Center,
        Bottom,
    }

    private static readonly string[] s_anchorNames = { "TopAnchor", "CenterAnchor", "BottomAnchor" };

    public static UIWindowManager Singleton { get; private set; }

    /// <summary>The anchors of the UI root, indexed by Anchor.</summary>
    public GameObject[] UIAnchorObject = new GameObject[3];
    /// <summary>The anchors of the game area's root, indexed by Anchor.</summary>
    public GameObject[] GameAnchorObject = new GameObject[3];

    private readonly Dictionary<string, UIWindow> m_windows = new Dictionary<string, UIWindow>();
    private readonly List<UIWindow> m_allWindows = new List<UIWindow>();
    private readonly List<KeyValuePair<UIWindow, Action>> m_effects = new List<KeyValuePair<UIWindow, Action>>();
    private Camera m_uiCamera;
    private Camera m_gameCamera;

    public UIWindowManager()
    {
        Singleton = this;
        for (int i = 0; i < s_anchorNames.Length; i++)
        {
            UIAnchorObject[i] = GameObject.Find("NGUIRootUI/" + s_anchorNames[i]);
            GameAnchorObject[i] = GameObject.Find("NGUIRootGameArea/" + s_anchorNames[i]);
        }
        var uiCamera = GameObject.Find("NGUIRootUI/CameraUI");
        m_uiCamera = uiCamera != null ? uiCamera.GetComponent<Camera>() : null;
        var gameCamera = GameObject.Find("NGUIRootGameArea/Camera");
        m_gameCamera = gameCamera != null ? gameCamera.GetComponent<Camera>() : null;
    }

    /// <summary>The window of that type, created (hidden) on first use.</summary>
    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(typeof(T).Name, out window))
        {
            return (T)window;
        }
        return CreateWindow<T>();
    }

    public UIWindow GetUIWindow(string windowName)
    {
        UIWindow window;
        return m_windows.TryGetValue(windowName, out window) ? window : null;
    }

    public T CreateWindow<T>() where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(typeof(T).Name, out window))
        {
            return (T)window;
        }
        var created = new T();
        return (T)Setup(created, typeof(T).Name, created.GetDefaultAnchor(), false, false);
    }

    /// <summary>
    /// Creates a window of type T on the named view. With multiple, it is not kept under its name,
    /// so several plain windows can exist at once.
    /// </summary>
    public T CreateWindow<T>(string prefabName, Anchor anchor, bool show, bool multiple) where T : UIWindow, new()
    {
        return (T)Setup(new T(), prefabName, anchor, show, multiple);
    }

    public UIWindow CreateWindow(string prefabName, Anchor anchor, bool show, bool multiple)
    {
        return CreateWindow<UIWindow>(prefabName, anchor, show, multiple);
    }

    private UIWindow Setup(UIWindow window, string prefabName, Anchor anchor, bool show, bool multiple)
    {
        var prefab = Resources.Load("UIPerfab/" + prefabName) as GameObject;
        if (prefab == null)
        {
            throw new InvalidOperationException("No view UIPerfab/" + prefabName);
        }
        bool onGameCamera = window.GetDefaultCamera() == UIWindow.WindowCamera.GameCamera;
        var parent = (onGameCamera ? GameAnchorObject : UIAnchorObject)[(int)anchor];
        var uiObject = UnityEngine.Object.Instantiate(prefab, parent != null ? parent.transform : null);
        uiObject.name = prefabName;
        uiObject.transform.localPosition = Vector3.zero;
        uiObject.transform.localScale = Vector3.one;
        uiObject.SetActive(false);
        window.prefabName = prefabName;
        window.mUIObject = uiObject;
        window.CurCamera = onGameCamera ? m_gameCamera : m_uiCamera;
        if (!multiple)
        {
            m_windows[prefabName] = window;
        }
        m_allWindows.Add(window);
        window.OnCreate();
        if (show)
        {
            window.ShowWindow();
        }
        return window;
    }

    public bool IsVisible<T>() where T : UIWindow
    {
        UIWindow window;
        return m_windows.TryGetValue(typeof(T).Name, out window) && window.Visible;
    }

    public void DestroyWindow(UIWindow window)
    {
        if (window == null)
        {
            return;
        }
        if (window.Visible)
        {
            window.HideWindow(true);
        }
        m_windows.Remove(window.prefabName);
        m_allWindows.Remove(window);
        UnityEngine.Object.Destroy(window.mUIObject);
    }

    /// <summary>Runs the end of a show or hide effect on the next frame.</summary>
    public void AfterEffect(UIWindow window, Action action)
    {
        m_effects.Add(new KeyValuePair<UIWindow, Action>(window, action));
    }

    /// <summary>Ends the pending effects and calls OnUpdate of every visible window.</summary>
    public void Update()
    {
        var effects = m_effects.ToArray();
        m_effects.Clear();
        foreach (var effect in effects)
        {
            Run(effect.Value);
        }
        foreach (var window in m_allWindows.ToArray())
        {
            if (window.Visible)
            {
                Run(window.OnUpdate);
            }
        }
    }

    private static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}

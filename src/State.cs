using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One state of the application (the login/map screen or a level). It owns the stack of pop-up
/// windows: PopUpWindow opens a pop-up in place of the open ones, PopUpSubWindow stacks one on top
/// of the open pop-up, ClosePopUpWindow closes the top one.
/// </summary>
public abstract class State
{
    protected readonly List<UIWindow> m_popUpWindows = new List<UIWindow>();

    /// <summary>How many pop-ups are stacked on top of the first one.</summary>
    public int SubWindowCount
    {
        get { return Mathf.Max(0, m_popUpWindows.Count - 1); }
    }

    public virtual void DoEnter()
    {
    }

    public virtual void DoExit()
    {
        while (m_popUpWindows.Count > 0)
        {
            ClosePopUpWindow(true, false);
        }
    }

    public virtual void DoUpdate()
    {
    }

    /// <summary>Called when a scene load started by Match3Application.LoadLevel has finished.</summary>
    public virtual void OnLoadLevel()
    {
    }

    /// <summary>The top pop-up, or null when none is open.</summary>
    public UIWindow GetPopUpWindow()
    {
        return m_popUpWindows.Count == 0 ? null : m_popUpWindows[m_popUpWindows.Count - 1];
    }

    /// <summary>Closes every open pop-up and shows the given window as the only one.</summary>
    public virtual void PopUpWindow(UIWindow window)
    {
        if (window == null)
        {
            return;
        }
        while (m_popUpWindows.Count > 0 && GetPopUpWindow() != window)
        {
            ClosePopUpWindow(true, false);
        }
        if (m_popUpWindows.Count == 0)
        {
            m_popUpWindows.Add(window);
        }
        window.ShowWindow();
    }

    /// <summary>Shows the window on top of the open pop-up, which stays open beneath it.</summary>
    public virtual void PopUpSubWindow(UIWindow window)
    {
        if (window == null)
        {
            return;
        }
        m_popUpWindows.Remove(window);
        m_popUpWindows.Add(window);
        window.ShowWindow();
    }

    public void ClosePopUpWindow()
    {
        ClosePopUpWindow(false, true);
    }

    public void ClosePopUpWindow(bool justClose)
    {
        ClosePopUpWindow(justClose, true);
    }

    /// <summary>
    /// Closes the top pop-up, at once or after its hide effect. With showPrevious, the pop-up
    /// beneath it is shown again if it was hidden.
    /// </summary>
    public virtual void ClosePopUpWindow(bool immediately, bool showPrevious)
    {
        var window = GetPopUpWindow();
        if (window == null)
        {
            return;
        }
        m_popUpWindows.RemoveAt(m_popUpWindows.Count - 1);
        window.OnCloseWindow();
        window.HideWindow(immediately);
        var previous = GetPopUpWindow();
        if (showPrevious && previous != null && !previous.Visible)
        {
            previous.ShowWindow();
        }
    }

    /// <summary>Opens the store on the given tab.</summary>
    public void PopUpStoreUI(UIStore.StoreTab tab = UIStore.StoreTab.COIN, bool asSubWindow = false)
    {
        var store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        if (asSubWindow && GetPopUpWindow() != null)
        {
            PopUpSubWindow(store);
        }
        else
        {
            PopUpWindow(store);
        }
        store.SetTab(tab);
    }
}

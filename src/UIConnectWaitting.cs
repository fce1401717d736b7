/*
 * Shows a waiting popup with a loading indicator while cloud login runs. Once login succeeds, it
 * runs a stored callback and hides itself. Closing or hiding the window drops the callback, so it
 * runs at most once per ShowConnecting.
 */
using System;
using UnityEngine;

public class UIConnectWaitting : UIWindow
{
    private System.Action m_callback;

    public UIConnectWaitting()
    { }
    public override void OnCreate()
    {
        base.OnCreate();
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            HideWindow(true);
        });
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        // Events that arrive while the window is hidden are ignored, and only LoginSuccess is
        // handled.
        if (!Visible)
            return;

        if (state == KiiLoginState.LoginSuccess)
        {
            WindowHelper.LoadingData(this, false, null);
            if (m_callback != null)
            {
                m_callback();
            }
            m_callback = null;
            HideWindow(true);
        }
    }

    public void ShowConnecting(System.Action callback)
    {
        m_callback = callback;
        ShowWindow();
        WindowHelper.LoadingData(this, true, null);
    }
    public override void OnHide()
    {
        base.OnHide();
        m_callback = null;
    }
}

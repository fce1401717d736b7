using System;
using UnityEngine;

/// <summary>
/// The full-screen loading cover shown while the game changes screens. ShowLoading calls back once
/// the cover is up; with a time limit it takes itself down when the limit passes.
/// </summary>
public class UILoading : UIWindow
{
    private float m_hideTime;
    private Action m_onTimeOut;

    public static void ShowLoading(Action onShown, float timeLimit = 0f, Action onTimeOut = null)
    {
        var window = UIWindowManager.Singleton.GetUIWindow<UILoading>();
        window.m_hideTime = timeLimit > 0 ? Timer.GetSysTimeSinceStartUp() + timeLimit : 0f;
        window.m_onTimeOut = onTimeOut;
        window.ShowWindow(onShown);
    }

    public static void HideLoading(Action onHidden = null)
    {
        UIWindowManager.Singleton.GetUIWindow<UILoading>().HideWindow(onHidden);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_hideTime > 0 && Timer.GetSysTimeSinceStartUp() >= m_hideTime)
        {
            m_hideTime = 0;
            HideWindow(m_onTimeOut);
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// The show and hide effect of one board of a window. Each time the board comes on, its show effect
/// plays and, when it ends, the window that holds the board is told through
/// OnShowEffectPlayOver(board name). HideEffect plays the hide effect, then runs its callback.
/// </summary>
public class ShowSimpleUIEffect : MonoBehaviour
{
    public float ShowTime = 0.3f;
    public float HideTime = 0.3f;

    int m_showCount;

    void OnEnable()
    {
        // Counting the showings lets a late callback of an earlier showing be ignored.
        int showing = ++m_showCount;
        Timer.AddDelayFunc(ShowTime, () =>
        {
            if (showing != m_showCount || this == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            UIWindow window = FindWindow();
            if (window != null)
            {
                window.OnShowEffectPlayOver(gameObject.name);
            }
        });
    }

    public void HideEffect(Action callback)
    {
        Timer.AddDelayFunc(HideTime, () =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>The window whose view holds this board: a window's view root is named after it.</summary>
    UIWindow FindWindow()
    {
        if (UIWindowManager.Singleton == null)
        {
            return null;
        }
        for (Transform t = transform; t != null; t = t.parent)
        {
            UIWindow window = UIWindowManager.Singleton.GetUIWindow(t.name);
            if (window != null && window.mUIObject == t.gameObject)
            {
                return window;
            }
        }
        return null;
    }
}

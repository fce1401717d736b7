using System;
using UnityEngine;

public enum UIWindowStateEnum
{
    Hide,
    Showing,
    Show,
    Hiding,
}

/// <summary>
/// A window: a view loaded from UIPerfab/&lt;name&gt; under one of the window manager's anchors, and
/// the code that binds it. The manager creates it (OnCreate), ShowWindow and HideWindow switch it
/// on and off (OnShow, OnHide), and while it is visible the manager calls OnUpdate every frame.
/// The show and hide effects end one frame later (OnShowEffectPlayOver, OnHideEffectPlayOver).
/// </summary>
public class UIWindow : UnityEngine.Object
{
    public enum WindowCamera
    {
        UICamera,
        GameCamera,
    }

    public GameObject mUIObject;
    public string prefabName;
    public UIWindowStateEnum uiWindowState = UIWindowStateEnum.Hide;
    public Camera CurCamera;

    public override string name
    {
        get { return prefabName; }
        set { prefabName = value; }
    }

    /// <summary>True while the window's view is switched on.</summary>
    public bool Visible
    {
        get { return mUIObject != null && mUIObject.activeSelf; }
    }

    public virtual void OnCreate()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    public virtual void OnShowEffectPlayOver(string effectName)
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    /// <summary>Called when the state closes this window as a pop-up.</summary>
    public virtual void OnCloseWindow()
    {
    }

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public void ShowWindow()
    {
        ShowWindow(null);
    }

    public void ShowWindow(Action onShown)
    {
        mUIObject.SetActive(true);
        uiWindowState = UIWindowStateEnum.Showing;
        OnShow();
        UIWindowManager.Singleton.AfterEffect(this, () =>
        {
            if (uiWindowState != UIWindowStateEnum.Showing)
            {
                return;
            }
            uiWindowState = UIWindowStateEnum.Show;
            OnShowEffectPlayOver();
            // The parts that animate in (the root's children with a tween) report their names.
            foreach (Transform part in mUIObject.transform)
            {
                if (part.gameObject.activeSelf && part.GetComponent<UITweener>() != null)
                {
                    OnShowEffectPlayOver(part.name);
                }
            }
            if (onShown != null)
            {
                onShown();
            }
        });
    }

    public void HideWindow()
    {
        HideWindow(false, null);
    }

    public void HideWindow(bool immediately)
    {
        HideWindow(immediately, null);
    }

    public void HideWindow(Action onHidden)
    {
        HideWindow(false, onHidden);
    }

    /// <summary>Hides the window at once, or after its hide effect.</summary>
    public void HideWindow(bool immediately, Action onHidden)
    {
        if (!Visible)
        {
            if (onHidden != null)
            {
                onHidden();
            }
            return;
        }
        uiWindowState = UIWindowStateEnum.Hiding;
        OnHide();
        Action finish = () =>
        {
            if (uiWindowState != UIWindowStateEnum.Hiding)
            {
                return;
            }
            uiWindowState = UIWindowStateEnum.Hide;
            mUIObject.SetActive(false);
            OnHideEffectPlayOver();
            if (onHidden != null)
            {
                onHidden();
            }
        };
        if (immediately)
        {
            finish();
        }
        else
        {
            UIWindowManager.Singleton.AfterEffect(this, finish);
        }
    }

    /// <summary>The component of a descendant with the given name, inactive ones included.</summary>
    public T GetChildComponent<T>(string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
    }

    public T FindComponent<T>(Transform parent, string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(parent, componentName);
    }

    /// <summary>Adds a click handler to the named descendant, beside any it has.</summary>
    public bool AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        return UIToolkits.AddChildComponentMouseClick(mUIObject.transform, componentName, callback);
    }

    /// <summary>Adds a click handler to the named descendant, as AddChildComponentMouseClick.</summary>
    public bool AddButtonClick(string componentName, Action callback)
    {
        return AddChildComponentMouseClick(componentName, () => callback());
    }

    public void EnableColliders(bool enable)
    {
        foreach (var collider in mUIObject.GetComponentsInChildren<BoxCollider>(true))
        {
            collider.enabled = enable;
        }
    }
}

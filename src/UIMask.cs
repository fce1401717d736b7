using UnityEngine;

/// <summary>
/// A screen-wide cover that takes every touch, so nothing beneath it can be pressed while an
/// effect plays. ShowMask puts it at the given panel depth; HideWindow takes it away.
/// </summary>
public class UIMask : UIWindow
{
    private UIPanel m_panel;

    public override void OnCreate()
    {
        base.OnCreate();
        m_panel = mUIObject.GetComponent<UIPanel>();
        // The cover is one pixel wider than the screen, as the boards of the other windows are.
        GetChildComponent<UISprite>("Mask").width = BaseApplication.BaseSingleton.Width + 1;
        GetChildComponent<UISprite>("Mask").height = BaseApplication.BaseSingleton.Height + 1;
    }

    /// <summary>Shows the cover at the given panel depth, above the windows drawn below it.</summary>
    public void ShowMask(int depth)
    {
        m_panel.depth = depth;
        ShowWindow();
    }
}

/*
 * Popup with close and back buttons that both close the current popup through the login state.
 */
using SolroRix;
using UnityEngine;

public class UIHeartFull : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("BackBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}

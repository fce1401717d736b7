/*
 * Help popup whose close button closes the current popup through GameState.
 */
using UnityEngine;

public class UITargetHelp : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        //关闭
        AddChildComponentMouseClick("CloseBtn", delegate
        {
            GameState.Instance.ClosePopUpWindow(true, false);
        });
    }
}

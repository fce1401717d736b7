/*
 * Popup whose OK button closes it through the login state's popup handling.
 */
using BaseDefine;
public class UIComeingSoon : UIWindow
{
    public UIComeingSoon()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }
}

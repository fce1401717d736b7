/// <summary>
/// Asks a player who has run out of hearts to sign in with Facebook, where friends can send hearts.
/// ConnectBtn starts the sign-in and closes the window; CloseBtn only closes it.
/// </summary>
public class UIFacebookPop : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("ConnectBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
            SocialLoginManager.Instance.Login(null, null, -1);
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }
}

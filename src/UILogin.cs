using UnityEngine;

/// <summary>
/// The login screen shown after loading to a returning player. Its start button enters the game:
/// the HUD is built and the map is shown.
/// </summary>
public class UILogin : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("StartBtn", () =>
        {
            HideWindow(true);
            GlobalVars.InitFinished = true;
            EnterGame();
        });
    }

    /// <summary>Builds the HUD and enters the map.</summary>
    public static void EnterGame()
    {
        Match3Application.Singleton.EnterLoading();
        new CookyHudManager();
        LoginState.Instance.EnterMap();
    }
}

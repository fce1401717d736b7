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

    /// <summary>
    /// Enters the game: a new player's first start opens the intro comic, which starts stage 1;
    /// any other start builds the HUD and enters the map.
    /// </summary>
    public static void EnterGame()
    {
        if (GameEnviroment.Instance.useComic && LocalUser.Current.FinishedStageCount == 0 && DB.GetInt("StarterStep_" + StarterStep.FinishComic) == 0)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
            return;
        }
        Match3Application.Singleton.EnterLoading();
        LoginState.Instance.EnterMap();
    }
}

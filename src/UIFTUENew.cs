using UnityEngine;

/// <summary>
/// First-time guidance on one page: the picture and text of a new feature of the stage. OK ends the
/// guidance.
/// </summary>
public class UIFTUENew : UIWindow
{
    private UISprite m_image;
    private UILabel m_content;

    public override void OnCreate()
    {
        base.OnCreate();
        m_image = GetChildComponent<UISprite>("FTUEImage");
        m_content = GetChildComponent<UILabel>("FTUEContent");
        AddChildComponentMouseClick("OKBtn", EndFTUE);
    }

    public override void OnShow()
    {
        base.OnShow();
        if (FtueManager.Instance == null)
        {
            return;
        }
        var ftue = FtueManager.Instance.CurrentFtue;
        m_image.spriteName = "FTUE" + ftue.Stage;
        m_content.text = ftue.Steps.Count > 0 ? Localization.Get(ftue.Steps[0]) : string.Empty;
    }

    /// <summary>Closes the page and finishes the guidance.</summary>
    public void EndFTUE()
    {
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }
        else
        {
            HideWindow(true);
        }
        if (FtueManager.Instance != null)
        {
            FtueManager.Instance.FinishFtue();
        }
    }
}

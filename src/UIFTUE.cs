using UnityEngine;

/// <summary>
/// First-time guidance in steps: a mask with a pointer and a line of text for each step of the
/// stage's guidance. A tap ends the step shown; after the last one the guidance is finished.
/// </summary>
public class UIFTUE : UIWindow
{
    private UILabel m_content;
    private int m_step;

    public override void OnCreate()
    {
        base.OnCreate();
        m_content = GetChildComponent<UILabel>("DialogContent");
        AddChildComponentMouseClick("Mask", EndFTUEStep);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_step = 0;
        GlobalVars.InMapFTUE = GlobalVars.CurAppFlow == TAppFlow.Map;
        ShowStep();
    }

    private void ShowStep()
    {
        if (FtueManager.Instance == null)
        {
            return;
        }
        var steps = FtueManager.Instance.CurrentFtue.Steps;
        if (m_step < steps.Count)
        {
            m_content.text = Localization.Get(steps[m_step]);
        }
    }

    /// <summary>Ends the step shown and goes on to the next; after the last step the guidance ends.</summary>
    public void EndFTUEStep()
    {
        m_step++;
        if (FtueManager.Instance != null && m_step < FtueManager.Instance.CurrentFtue.Steps.Count)
        {
            ShowStep();
            return;
        }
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
        GlobalVars.InMapFTUE = false;
    }
}

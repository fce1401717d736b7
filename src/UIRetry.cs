using UnityEngine;

/// <summary>
/// The window at the end of a normal or riddle level, won or lost. Refresh works out the result as
/// the level ends: a win keeps the stars and score and opens the next stage, a loss is counted.
/// Retry plays the stage again (through the stage info window, or the no-hearts window when no
/// heart is left); Map goes back to the map. After a win on the first stages the gift guide shows
/// beneath it; while its box effect plays the buttons wait (HideEffect) until ActivieButtons.
/// </summary>
public class UIRetry : UIWindow
{
    private UIButton m_retryBtn;
    private UIButton m_mapBtn;
    private UILabel m_levelLabel;
    private UILabel m_resultLabel;
    private UILabel m_scoreLabel;
    private UISprite[] m_stars = new UISprite[3];
    private UIWindow m_popBottom;

    private bool m_win;
    private int m_score;
    private int m_starCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_retryBtn = GetChildComponent<UIButton>("RetryBtn");
        m_mapBtn = GetChildComponent<UIButton>("MapBtn");
        m_levelLabel = GetChildComponent<UILabel>("LevelLabel");
        m_resultLabel = GetChildComponent<UILabel>("ResultLabel");
        m_scoreLabel = GetChildComponent<UILabel>("ScoreLabel");
        for (int i = 0; i < 3; i++)
        {
            m_stars[i] = GetChildComponent<UISprite>("Star" + (i + 1));
        }
        AddChildComponentMouseClick("RetryBtn", OnRetryClicked);
        AddChildComponentMouseClick("MapBtn", OnMapClicked);
        UIWindowManager.Singleton.CreateWindow<UIGiftGuide>();
    }

    /// <summary>
    /// Works out how the level that has just ended went, and keeps a win: the stage's best stars
    /// and score, the stages finished, and the next stage opened (the map walks the head to it).
    /// </summary>
    public void Refresh()
    {
        m_win = GameLogic.Singleton.GetFailReason() == TGameFailReason.Success;
        m_score = GameLogic.Singleton.GetProgress();
        m_starCount = m_win ? GetStarCount(m_score) : 0;

        var stageStatistics = LocalUser.Current.GameStatistics.GetStageStatistics();
        if (!m_win)
        {
            stageStatistics.FaileCount++;
            GlobalVars.TotalFailedCount++;
            DB.SetInt("TotalFailedCount", GlobalVars.TotalFailedCount);
            return;
        }
        stageStatistics.WinCount++;

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            RiddleManager.Singleton.PassCurrentSubLevel(m_starCount, m_score);
            return;
        }

        var user = LocalUser.Current;
        int index = GlobalVars.CurStageNum - 1;
        if (m_starCount > user.StageStars[index])
        {
            user.StageStars[index] = m_starCount;
            DB.SetIntArray("StageStars", user.StageStars);
            user.SumStars();
        }
        if (m_score > user.StageScores[index])
        {
            user.StageScores[index] = m_score;
            DB.SetIntArray("StageScores", user.StageScores);
        }
        if (GlobalVars.CurStageNum > user.FinishedStageCount)
        {
            user.FinishedStageCount = GlobalVars.CurStageNum;
            DB.SetInt(DbKeys.FINISHED_STAGE_COUNT, user.FinishedStageCount);
        }
        // Passing the last open stage opens the next one.
        if (GlobalVars.CurStageNum >= user.StageAvailableCount && user.StageAvailableCount < CapsConfig.TotalStageCount)
        {
            user.StageAvailableCount = GlobalVars.CurStageNum + 1;
            DB.SetInt(DbKeys.STAGE_AVAILABLE_COUNT, user.StageAvailableCount);
            user.NeedMoveHeadToNextStage = 1;
            DB.SetInt("NeedMoveHeadToNextStage", 1);
            if (GlobalVars.TDAccount != null)
            {
                GlobalVars.TDAccount.SetLevel(user.StageAvailableCount);
            }
        }
        DB.Save();
    }

    /// <summary>The stars a won level earns: one for each of the stage's star scores reached, at least one.</summary>
    private static int GetStarCount(int score)
    {
        int stars = 0;
        foreach (int starScore in GlobalVars.CurStageData.StarScore)
        {
            if (score >= starScore)
            {
                stars++;
            }
        }
        return Mathf.Clamp(stars, 1, 3);
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_levelLabel.text = Localization.Get("RiddleLevel" + RiddleManager.Singleton.CurSubLevel);
        }
        else
        {
            m_levelLabel.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        }
        m_resultLabel.text = Localization.Get(m_win ? "UIStageWin" : "UIStageFailed");
        m_scoreLabel.text = string.Format(Localization.Get("UIRetryScore"), m_score);
        for (int i = 0; i < 3; i++)
        {
            m_stars[i].gameObject.SetActive(i < m_starCount);
        }
        ActivieButtons();

        // The gift guide counts the stages passed on the first stages of normal play.
        m_popBottom = null;
        if (m_win && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GameEnviroment.Instance.OpenGiftGuide && GlobalVars.CurStageNum <= 12)
        {
            m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
            m_popBottom.ShowWindow();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        if (m_popBottom != null)
        {
            m_popBottom.HideWindow(true);
            m_popBottom = null;
        }
    }

    /// <summary>Lets the buttons be pressed again once an effect over the window has ended.</summary>
    public void ActivieButtons()
    {
        m_retryBtn.isEnabled = true;
        m_mapBtn.isEnabled = true;
    }

    /// <summary>Brings the window back after HideEffect; the buttons wait for ActivieButtons.</summary>
    public void ShowEffect()
    {
        mUIObject.SetActive(true);
    }

    /// <summary>Takes the window off the screen while an effect plays over it, its buttons held.</summary>
    public void HideEffect()
    {
        m_retryBtn.isEnabled = false;
        m_mapBtn.isEnabled = false;
        mUIObject.SetActive(false);
    }

    private void OnRetryClicked()
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        GameLogic.Singleton.ClearGame();
        if (HeartManager.HeartCount > 0)
        {
            GameState.Instance.PopUpStageInfo();
        }
        else
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
        }
    }

    private void OnMapClicked()
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        GameLogic.Singleton.ClearGame();
        UILoading.ShowLoading(() =>
        {
            GameState.Instance.BackToMap();
            UILoading.HideLoading();
        });
    }
}

using UnityEngine;

/// <summary>
/// The state of a level being played. Entering it hides the map, brings up the game area and
/// starts the stage in GlobalVars.CurStageData (after the stage's opening talk) with the level's
/// windows; it opens the level's pop-ups (quit, out of moves, result, stage info, store);
/// BackToMap leaves it for the Login state, which brings the map back.
/// </summary>
public class GameState : State
{
    public static GameState Instance { get; private set; }

    private GameObject m_gameArea;
    /// <summary>The level's flow seen at the last frame, to see a level start again.</summary>
    private TGameFlow m_lastFlow = TGameFlow.EGameState_StartGameAnim;
    /// <summary>Set once the state is being left, so a window closed on the way out does not leave twice.</summary>
    private bool m_leaving;

    public GameState()
    {
        Instance = this;
    }

    public override void DoEnter()
    {
        base.DoEnter();
        // The stage is normally loaded by the window that started it; a start without one loads
        // the current stage here.
        if (GlobalVars.CurStageData == null)
        {
            GlobalVars.CurStageData = StageData.CreateStageData();
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GlobalVars.CurStageData.LoadCurrentRiddleStage();
            }
            else
            {
                GlobalVars.CurStageData.LoadCurrentStage();
            }
        }

        if (MapController.Instance != null)
        {
            MapController.Instance.HideMapObj();
        }
        // The level's windows fly their rewards even when no map was built before (the intro comic's level).
        FlyEffectManager.CheckInit();
        m_gameArea = Match3Application.Singleton.LoadGameArea();
        m_gameArea.SetActive(true);
        if (HudManager.Instance != null)
        {
            HudManager.Instance.JustShowMainMenu();
        }
        UILoading.HideLoading();

        // Riddles have no opening talk; the other levels start once theirs is over. The first
        // level after a blocker opened a new area tells that area's story before.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            StartLevel();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GlobalVars.NeedPlayArearTip == 1)
        {
            var story = UIWindowManager.Singleton.GetUIWindow<UIStory>();
            story.ShowWindow();
            story.ShowAreaText(() =>
            {
                story.HideWindow(true);
                GlobalVars.NeedPlayArearTip = 0;
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
                TriggerStartDialog();
            });
        }
        else
        {
            TriggerStartDialog();
        }
    }

    /// <summary>Starts the level once the stage's opening talk is over.</summary>
    private void TriggerStartDialog()
    {
        UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum, DialogTriggerPos.StageStart, StartLevel);
    }

    public override void DoExit()
    {
        m_leaving = true;
        base.DoExit();
        HideWindow<UIGameHead>();
        HideWindow<UIGameChallengeHead>();
        HideWindow<UIGameBottom>();
        HideWindow<UIStageTarget>();
        HideWindow<UIMask>();
        if (m_gameArea != null)
        {
            m_gameArea.SetActive(false);
        }
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        // A level started again in place (Play on the stage info window after a result, or the
        // next round of a challenge) brings the level's windows back with its new goals.
        TGameFlow flow = GameLogic.Singleton.GetGameFlow();
        if (flow == TGameFlow.EGameState_StartGameAnim && m_lastFlow == TGameFlow.EGameState_End)
        {
            ShowLevelWindows();
        }
        m_lastFlow = flow;
    }

    /// <summary>Starts the board on the loaded stage, with the level's windows and goals.</summary>
    private void StartLevel()
    {
        GlobalVars.UsingItem = PurchasedItem.None;
        GameLogic.Singleton.Init(-1);
        GameLogic.Singleton.PlayMusic();
        GameLogic.Singleton.PlayStartEffect();
        ShowLevelWindows();
    }

    /// <summary>
    /// Shows the head of the flow (a challenge has its own) and the bottom window, both drawn anew
    /// for the level just started, and the level's goals for a moment.
    /// </summary>
    private void ShowLevelWindows()
    {
        m_lastFlow = TGameFlow.EGameState_StartGameAnim;
        UIWindow head;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            var challengeHead = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
            challengeHead.Reset();
            head = challengeHead;
        }
        else
        {
            var gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
            gameHead.Reset();
            head = gameHead;
        }
        head.HideWindow(true);
        head.ShowWindow();
        var bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
        bottom.HideWindow(true);
        bottom.ShowWindow();

        var target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        target.Mode = UIStageTarget.TargetMode.GameStart;
        target.ShowWindow();

        // A stage's first-time guidance shows over it until the player has finished it once.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && FtueManager.Instance != null && FtueManager.Instance.HasFtue())
        {
            if (FtueManager.Instance.CurrentFtue.ftueType == FTUEFlow.FTUEFlow_Step)
            {
                PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIFTUE>());
            }
            else
            {
                PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIFTUENew>());
            }
        }
    }

    /// <summary>Leaves the level for the map (the Login state) at once.</summary>
    public void BackToMap()
    {
        if (m_leaving)
        {
            return;
        }
        m_leaving = true;
        BaseApplication.BaseSingleton.ChangeState((int)StateEnum.Login);
    }

    /// <summary>
    /// Gives the level up from the quit window: the window closes (which lets the game run on),
    /// the board plays its lost ending and the lost banner flashes. The caller opens the result
    /// window after it.
    /// </summary>
    public void QuitGame()
    {
        ClosePopUpWindow(true, false);
        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI();
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1f);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2f, () => { AudioController.UnpauseMusic(2f); });
        }
        var target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        target.Mode = UIStageTarget.TargetMode.GameFailed;
        target.ShowWindow(() =>
        {
            Timer.AddDelayFunc(0.3f, () => { target.HideWindow(true); });
        });
    }

    /// <summary>
    /// Asks whether to quit the level (UIQuitGame), the level paused meanwhile. Without ask (a
    /// challenge whose time is up) the level is left for the map at once.
    /// </summary>
    public void PopUpQuitGameUI(bool ask)
    {
        if (!ask)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                RankManager.Singleton.QuitChallenge(true);
            }
            GameLogic.Singleton.ClearGame();
            UILoading.ShowLoading(() =>
            {
                BackToMap();
                UILoading.HideLoading();
            });
            return;
        }
        GameLogic.Singleton.PauseGame();
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem();
        }
        // Over an open pop-up (a challenge round's result) the question opens on top of it, which
        // comes back when the player goes back.
        var quitGame = UIWindowManager.Singleton.GetUIWindow<UIQuitGame>();
        if (GetPopUpWindow() != null)
        {
            PopUpSubWindow(quitGame);
        }
        else
        {
            PopUpWindow(quitGame);
        }
    }

    /// <summary>
    /// Out of moves or a time bomb went off: pauses the level and offers to go on (UIGameEnd), or,
    /// when the level cannot go on (no move left, too low a score), only to give up.
    /// </summary>
    public void PopUpGameEndUI()
    {
        GameLogic.Singleton.PauseGame();
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem();
        }
        var failReason = GameLogic.Singleton.GetFailReason();
        if (failReason == TGameFailReason.CanNotRestore || failReason == TGameFailReason.ScoreNotEnough)
        {
            PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
            return;
        }
        // The board of offers is chosen before the window shows, as its show reads it.
        var gameEnd = UIWindowManager.Singleton.GetUIWindow<UIGameEnd>();
        gameEnd.RefreshBoard();
        PopUpWindow(gameEnd);
    }

    /// <summary>
    /// The result window of a normal or riddle level (a challenge has its own), in place of the
    /// level's other pop-ups. With refresh it first works out the result of the level that has
    /// just ended.
    /// </summary>
    public void PopUpRetryUI(bool refresh)
    {
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            PopUpChallengeStageUI(refresh);
            return;
        }
        var retry = UIWindowManager.Singleton.GetUIWindow<UIRetry>();
        if (refresh)
        {
            retry.Refresh();
        }
        PopUpWindow(retry);
    }

    /// <summary>
    /// The result of a challenge round, with the way on to the next round or out. With refresh the
    /// shown window works out the result of the round that has just ended.
    /// </summary>
    public void PopUpChallengeStageUI(bool refresh)
    {
        var challengeStage = UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>();
        PopUpWindow(challengeStage);
        if (refresh)
        {
            challengeStage.Refresh();
        }
    }

    /// <summary>The stage info window, to play the current stage again.</summary>
    public void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    private static void HideWindow<T>() where T : UIWindow, new()
    {
        if (UIWindowManager.Singleton.IsVisible<T>())
        {
            UIWindowManager.Singleton.GetUIWindow<T>().HideWindow(true);
        }
    }
}

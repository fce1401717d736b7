/*
 * The quit-confirmation window: showing it fills the level board with the current stage number or
 * riddle level and hides the heart icon until the show effect has ended. In riddle mode it also
 * builds an extra riddle panel under the back board. Pressing quit records the step count, and in
 * normal mode the quit count, in the local stage statistics. It then calls GameState's QuitGame,
 * schedules the retry pop-up and, when analytics are enabled, sends a design event. Hiding the
 * window shows only the main menu HUD and resumes the game logic.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIQuitGame : UIWindow {

    UISprite m_titleImg;
    Transform m_riddleUI;

    public override void OnCreate()
    {
        base.OnCreate();

        m_titleImg = GetChildComponent<UISprite>("Title");

        AddChildComponentMouseClick("QuitBtn", () =>
        {
            AudioController.Play("Button");
            // QuitStep is the configured step limit of the stage minus the StepLimit of the stage
            // being played, so 30 and 12 give 18.
            LocalUser.Current.GameStatistics.GetStageStatistics().QuitStep = (GlobalVars.CurStageData.StepLimit - GameLogic.Singleton.PlayingStageData.StepLimit);
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount += 1;
            }
            //如果是正常游戏中途退出的话，要算进游戏里面
            GameState.Instance.QuitGame();

            // The retry pop-up opens 1.3 seconds after QuitGame rather than at once.
            Timer.AddDelayFunc(1.3f, () =>
            {
                GameState.Instance.PopUpRetryUI(true);
            });
            if (GameEnviroment.Instance.EnableGA)
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                {
                    // "{0:D3}" pads the number to three digits, so stage 7 sends "Quit:Game007".
                    // The riddle id and challenge progress below are padded the same way.
                    GA_Wrapper.AddDesignEvent("Quit:Game" + string.Format("{0:D3}", GlobalVars.CurStageNum));
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    GA_Wrapper.AddDesignEvent("Quit:Riddle" + string.Format("{0:D3}", RiddleManager.Singleton.GetCurrentRiddleId()));
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GA_Wrapper.AddDesignEvent("Quit:Challenge" + string.Format("{0:D3}", ChallengeManager.CurrChallengeProgress));
                }
            }
        });


        AddChildComponentMouseClick("GoBackBtn", () =>
        {
            GameState.Instance.ClosePopUpWindow(true);
        });

    }


    public override void OnHide()
    {
        base.OnHide();
        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame(true);
    }
       
    public override void OnShowEffectPlayOver ()
    {
        base.OnShowEffectPlayOver ();
        // The heart animation starts only after the show effect ends, and its callback makes
        // HeartIcon visible again because OnShow hid it.
        FlyEffectManager.Singleton.AddTweenerImgAnim (EffectSprite.UISingleSpriteOnUI, "HeartFull", "HeartShake", GetChildComponent<Transform> ("HeartIcon"), 0f, () =>
        {
            GetChildComponent<Transform>("HeartIcon").gameObject.SetActive(true);
        });
    }
   
    public override void OnShow()
	{
		base.OnShow();
        var label = GetChildComponent<UILabel>("LevelBoardText");
        GetChildComponent<Transform>("HeartIcon").gameObject.SetActive(false);

        if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            // The riddle title comes from the localized key "RiddleLevel" plus the current
            // sub-level, and the title sprite is left unchanged in this branch.
            label.text = Localization.Get("RiddleLevel" + RiddleManager.Singleton.CurSubLevel);
            SetRiddleVisible(true);
        }
        else
        {
			m_titleImg.spriteName = "BoardTitleLevel";
            if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                // For Chinese, the stage number is passed through StringHelper.GetChineseNumber
                // before formatting. Other languages get the plain integer.
                label.text = string.Format(Localization.Get("UILevel"), StringHelper.GetChineseNumber(GlobalVars.CurStageNum));
            }
            else
            {
                label.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
            }
            SetRiddleVisible(false);
        }

        if(GameEnviroment.Instance.CurSkin != SkinName.DessertCrush)
            m_titleImg.MakePixelPerfect();
	}

    /// <summary>
    /// The riddle panel is loaded from Resources and parented under BackBoard only on first use,
    /// then cached in m_riddleUI, so later calls just toggle it. Hiding it before it exists does
    /// nothing.
    /// </summary>
    void SetRiddleVisible(bool visible)
    {
        if(visible == true)
        {
            if(m_riddleUI == null)
            {
                m_riddleUI = (Instantiate(Resources.Load("UIPerfab/UIQuitGameRiddle")) as GameObject).transform;
                m_riddleUI.parent = mUIObject.transform.Find("BackBoard");
                // Setting parent keeps the world transform, so the local position and scale are
                // reset to place the panel at the board's origin at unit scale.
                m_riddleUI.localPosition = Vector3.zero;
                m_riddleUI.localScale = Vector3.one;
            }
            m_riddleUI.gameObject.SetActive (true);
        }
        else
        {
            if(m_riddleUI != null)
            {
                m_riddleUI.gameObject.SetActive (false);
            }
        }
    }

}

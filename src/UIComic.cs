/*
 * Plays the opening comic animation and then starts the first stage. OnShow starts the music and
 * sets up a small skip button. Once the animation stops, OnUpdate enlarges the skip hitbox,
 * changes its label and ends the comic two seconds later, while a skip tap ends it at once. Finish
 * just closes the popup when the in-game HUD already exists. Otherwise it fades the music, shows
 * loading and runs EnterGame, which builds the stage data, switches to the Game state and sets the
 * normal game flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BaseDefine;
#region 界面
public class UIComic : UIWindow
{
    private Animation m_ani;
    private UILabel m_skipLbl;
    private BoxCollider m_box;

    #region 构造函数
    public UIComic()
    {

    }
	#endregion

	#region 加载创建
	public override void OnCreate()
	{
		base.OnCreate();
        m_ani = GetChildComponent<Animation>("ComicBody");
        m_skipLbl = GetChildComponent<UILabel>("SkipLabel");
        m_box = GetChildComponent<BoxCollider>("BtSkip");
        AddChildComponentMouseClick("BtSkip", OnSkipBtn);
	}
    #endregion

    #region 跳过
    private void OnSkipBtn()
    {
        Finish();
    }
    #endregion

    #region 结束
    private void Finish()
    {
        // When the HUD object exists, only the popup is closed; otherwise the loading screen runs
        // the full game entry.
        GameObject hud = GameObject.Find("NGUIRootUI/CenterAnchor/UIHud");
        if (hud != null)
        {
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
            return;
        }
        AudioController.StopMusic(1f);
        UILoading.ShowLoading(() =>
        {
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
            // The window is destroyed inside the loading callback, before EnterGame switches
            // state.
            UIWindowManager.Singleton.DestroyWindow(this);
            EnterGame();
        }, 0);
    }

    /// <summary>
    /// Polls every 0.5 seconds while ABTest is 99 and the config download is unfinished. After 3
    /// seconds it logs a timeout, marks the download finished and breaks; either way it then enters
    /// the game.
    /// </summary>
    private IEnumerator WaitConfigLoading(string id, string url)
    {
        float startTime = 0;
        startTime = Time.realtimeSinceStartup;
        while (GlobalVars.ABTest == 99 && !GlobalVars.DownloadConfigFinished)//如果等待了3秒则直接跳过（3秒以内下载完会安装数据）
        {
            if (Time.realtimeSinceStartup - startTime > 3)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Wait download config timeout");
                }
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Downloading Config Not Finished");
                }
                TDGAMission.OnBegin("下載配置文件超時");
                TDGAMission.OnCompleted("下載配置文件超時");
                Debug.Log("Waiting DownloadConfig TimeOut!");
                GlobalVars.DownloadConfigFinished = true;
                break;
            }
            Debug.Log("************** wait configdownloading");
            yield return new WaitForSeconds(0.5f);
        }
        EnterGame();
    }

    public static void EnterGame()
    {
        Debug.Log("dbg--UIComic--EnterGame:" + GlobalVars.CurStageNum);
        Match3Application.Singleton.EnterLoading();

        GlobalVars.CurStageData = StageData.CreateStageData();
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum);
        GlobalVars.InvokeStarterStep(StarterStep.FinishComic);


        HudManager.Instance.HideAllItem(false);

        HeartManager.EnterStage();
        // CurStageNum is reset to 1 only after the stage data was loaded with its previous value.
        GlobalVars.CurStageNum = 1;

        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();

        Match3Application.Singleton.ChangeStateNextFrame(StateEnum.Game);
        GlobalVars.EnterGame();
        GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
    }
    #endregion

    #region 显示
    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("StartComic");
        }
        else
        {
            AudioController.Stop("StartComic");
        }
        m_skipLbl.text = Localization.Get("UISkip");

        // Uses a 200 by 200 hitbox during playback. OnUpdate widens it to 2048 by 2048 after the
        // animation, so a tap almost anywhere ends the comic.
        m_box.size = new Vector3(200f, 200f);
        GlobalVars.Ads.HideBanner();
    }
    #endregion

    #region 每帧更新方法
    float finishTime = 0;
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Also requires the Show state, so a hidden window doesn't start the countdown.
        if (!m_ani.isPlaying && uiWindowState == UIWindowStateEnum.Show)
        {
            m_skipLbl.text = Localization.Get("UIComicComplete");
            m_box.size = new Vector3(2048f, 2048f);
            // Set once, at the first frame after the animation stops.
            if (finishTime == 0)
            {
                finishTime = Timer.GetSysTimeSinceStartUp();
            }
        }
        // A value above 0 has been set; the comic ends 2 seconds after finishTime.
        if (finishTime > 0 && Timer.GetSysTimeSinceStartUp() - finishTime > 2)
        {
            Finish();
        }
    }
    #endregion   
}
#endregion

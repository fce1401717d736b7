/*
 * Shows the reward panel for one of the time-stage targets and a live countdown to the event's
 * end. A caller must run RefreshRewards with a stage number before the left and right buttons do
 * anything, since that call sets the current index they step from. Each refresh lays out up to
 * four reward slots and marks them collected or pending against TimeStageManager's reward index.
 * OnUpdate rewrites the timer label every frame.
 */
using GameAnalyticsSDK.Wrapper;

public class UITimeStageInfo : UIWindow
{
    private UnityEngine.Transform[] m_rewardItems = new UnityEngine.Transform[4];
    private UILabel m_timelbl;
    private UILabel m_msg;
    private UIButton m_playBtn;
    private UIButton m_leftBtn;
    private UIButton m_rightBtn;
    private UIButton m_collectedBtn;
    /// <summary>
    /// Position in TimeStageManager.TargetStages of the stage on show; -1 until RefreshRewards
    /// runs.
    /// </summary>
    private int m_currentIndex = -1;

    public override void OnCreate()
    {
        base.OnCreate();

        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i] = GetChildComponent<UnityEngine.Transform>(string.Concat("Reward", i + 1));
        }

        m_timelbl     = GetChildComponent<UILabel>("Time");
        m_playBtn     = GetChildComponent<UIButton>("PlayBtn");
        m_collectedBtn = GetChildComponent<UIButton>("CollectedBtn");
        m_leftBtn     = GetChildComponent<UIButton>("LeftBtn");
        m_rightBtn    = GetChildComponent<UIButton>("RightBtn");
        m_msg         = GetChildComponent<UILabel>("RewardInfo");

        AddButtonClick("PlayBtn", () => OnPlay());
        AddButtonClick("LeftBtn", () => OnLast());
        AddButtonClick("RightBtn", () => OnNext());

        AddButtonClick("CloseBtn", () =>
            {
                LoginState.Instance.ClosePopUpWindow(true);
            });
    }

    /// <summary>
    /// Play only closes the popup, the same as the close button.
    /// </summary>
    void OnPlay()
    {
        LoginState.Instance.ClosePopUpWindow(true);
    }

    void OnNext()
    {
        if(m_currentIndex == -1)
        {
            return;
        }

        // The index is capped at 2, so only target stages 0 to 2 can be reached with the arrows.
        if(m_currentIndex < 2)
        {
            m_currentIndex++;
            RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
        }
    }

    void OnLast()
    {
        if (m_currentIndex == -1)
        {
            return;
        }

        if (m_currentIndex > 0)
        {
            m_currentIndex--;
            RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("TimeStage:MapClick");
        }
    }

    public void RefreshRewards(int stageNum)
    {
        // Sets the index that OnNext and OnLast step from, so this call must come before the
        // arrows work.
        m_currentIndex = TimeStageManager.Instance.TargetStages.FindIndex(p => p.Stage == stageNum);

        m_rightBtn.isEnabled = m_currentIndex < 2;
        m_leftBtn.isEnabled  = m_currentIndex > 0;

        TimeStageManager.TimeStage curTimeStage = TimeStageManager.Instance.TargetStages[m_currentIndex];

        //Rewards
        UnityEngine.Transform rewards = GetChildComponent<UnityEngine.Transform>("RewardBoards");
        // Shifts the RewardBoards container further left as more slots show: 4 items sit at -125,
        // 3 at -80, 2 at -40, and any other count at 0.
        if (curTimeStage.Rewards.Items.Count == 4)
        {

            rewards.LocalPositionX(-125);
        }
        else if (curTimeStage.Rewards.Items.Count == 3)
        {
            rewards.LocalPositionX(-80);
        }
        else if (curTimeStage.Rewards.Items.Count == 2)
        {
            rewards.LocalPositionX(-40);
        }
        else
        {
            rewards.LocalPositionX(0);
        }

        // A stage counts as passed when its index is at or below RewardIndex; with RewardIndex 1,
        // stages 0 and 1 are passed and stage 2 is not.
        bool pass = m_currentIndex <= TimeStageManager.Instance.RewardIndex;

        for (int i = 0; i < 4; i++)
        {
            if (i < curTimeStage.Rewards.Items.Count)
            {
                m_rewardItems[i].gameObject.SetActive(true);
                UIMission.RefreshReward(m_rewardItems[i], curTimeStage.Rewards.Items[i]);

                // Passed stages hide the count and show the State marker; pending stages do the
                // reverse.
                if (pass)
                {
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "CountLabel").gameObject.SetActive(false);
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "State").gameObject.SetActive(true);
                }
                else
                {
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "CountLabel").gameObject.SetActive(true);
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "State").gameObject.SetActive(false);
                }

            }
            else
            {
                m_rewardItems[i].gameObject.SetActive(false);
            }

        }

        // The not-passed message is filled with the stage number but is only visible while the
        // stage is pending.
        m_msg.text = string.Format(Localization.Get("UITimeStageNoPass"), curTimeStage.Stage);
        m_msg.gameObject.SetActive(!pass);

        // On passed stages the collected button shows in place of Play but stays disabled, so it
        // serves only as a status mark.
        m_collectedBtn.gameObject.SetActive(pass);
        m_collectedBtn.isEnabled = false;
        
        m_playBtn.gameObject.SetActive(!pass);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        long remainingSeconds;
        bool running = false;

        string countDown = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, TimeStageManager.Instance.EndTime, out remainingSeconds, out running);

        // The label is written only when running is set, so it keeps its old text otherwise.
        if (running)
        {
            m_timelbl.text = countDown;
        }
    }
}

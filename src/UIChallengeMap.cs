using UnityEngine;

/// <summary>
/// The road of the five challenge stages, shown behind UIChallengeStage between stages and behind
/// UIGameEnd in a challenge stage: a flag on each finished stage, the coin still to win on the
/// others, the road drawn up to the stage being played, and in the game-end view the live rank.
/// </summary>
public class UIChallengeMap : UIWindow
{
    private Transform[] m_stages = new Transform[ChallengeManager.ChallengeLevelCount];
    private TweenScale[] m_roads = new TweenScale[ChallengeManager.ChallengeLevelCount - 1];
    private Transform m_me;
    private Transform m_rankBoard;
    private UILabel m_rankLabel;

    /// <summary>True while the road to the next stage is being drawn.</summary>
    public bool IsPlayRoadAim { get; private set; }

    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 0; i < m_stages.Length; i++)
        {
            m_stages[i] = GetChildComponent<Transform>("Stage" + (i + 1));
        }
        for (int i = 0; i < m_roads.Length; i++)
        {
            m_roads[i] = GetChildComponent<TweenScale>("Road" + (i + 1));
        }
        m_me = GetChildComponent<Transform>("Me");
        m_rankBoard = GetChildComponent<Transform>("RankBoard");
        m_rankLabel = GetChildComponent<UILabel>("RankLabel");
    }

    /// <summary>Shows the road under the result window between two stages.</summary>
    public void ShowChallengeStage()
    {
        m_rankBoard.gameObject.SetActive(false);
        ShowWindow();
    }

    /// <summary>Shows the road with the live rank under the game-end window.</summary>
    public void ShowGameEnd()
    {
        m_rankBoard.gameObject.SetActive(true);
        ShowWindow();
    }

    /// <summary>Draws the run so far: CurrChallengeProgress stages finished.</summary>
    public void Refresh()
    {
        int progress = Mathf.Max(0, ChallengeManager.CurrChallengeProgress);
        IsPlayRoadAim = false;
        for (int i = 0; i < m_stages.Length; i++)
        {
            UIToolkits.FindChild(m_stages[i], "Flag").gameObject.SetActive(i < progress);
            GetGoldTrans(i).gameObject.SetActive(i >= progress && ChallengeManager.CanGetChallengeRewardLevelToday[i] == 0);
        }
        for (int i = 0; i < m_roads.Length; i++)
        {
            m_roads[i].enabled = false;
            m_roads[i].transform.localScale = i < progress ? Vector3.one : new Vector3(0f, 1f, 1f);
        }
        PlaceMe(Mathf.Min(progress, m_stages.Length - 1));
    }

    /// <summary>Shows the rank the player holds in the stage being played.</summary>
    public void RefreshRank()
    {
        m_rankLabel.text = ChallengeManager.SavedCurrChallengeRank.ToString();
    }

    /// <summary>The coin that stage index still pays today.</summary>
    public Transform GetGoldTrans(int index)
    {
        return UIToolkits.FindChild(m_stages[index], "Gold");
    }

    /// <summary>
    /// Plants the flag on the stage just finished (its coin gone when it was paid now) and draws the
    /// road to the next stage; when the road is drawn, UIChallengeStage shows the stages left. The
    /// last stage has no road after it.
    /// </summary>
    public void DisplayFlagAndRoad(int index, bool rewarded)
    {
        UIToolkits.FindChild(m_stages[index], "Flag").gameObject.SetActive(true);
        if (rewarded)
        {
            GetGoldTrans(index).gameObject.SetActive(false);
        }
        if (index >= m_roads.Length)
        {
            return;
        }

        IsPlayRoadAim = true;
        var road = m_roads[index];
        road.from = new Vector3(0f, 1f, 1f);
        road.to = Vector3.one;
        road.ResetToBeginning();
        EventDelegate.Set(road.onFinished, () =>
        {
            IsPlayRoadAim = false;
            PlaceMe(index + 1);
            UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().RoadAnimEnd();
        });
        road.PlayForward();
    }

    private void PlaceMe(int stageIndex)
    {
        m_me.localPosition = m_stages[stageIndex].localPosition;
    }
}

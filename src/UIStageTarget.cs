using UnityEngine;

/// <summary>
/// The banner over the board: at the start of a level it shows the level's goals for a moment
/// and goes away by itself; in GameFailed mode it shows that the level was lost, and its caller
/// takes it away.
/// </summary>
public class UIStageTarget : UIWindow
{
    public enum TargetMode
    {
        GameStart,
        GameFailed,
    }

    /// <summary>How long the goals stay up at the start of a level, in seconds.</summary>
    private const float StartShowTime = 1.5f;

    /// <summary>The layout of the next showing. It goes back to GameStart when the window hides.</summary>
    public TargetMode Mode = TargetMode.GameStart;

    private Transform m_startBoard;
    private Transform m_failedBoard;
    private UILabel m_infoLabel;
    private UISprite[] m_targets = new UISprite[4];
    private UILabel[] m_targetNums = new UILabel[4];
    private int m_showCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_startBoard = GetChildComponent<Transform>("StartBoard");
        m_failedBoard = GetChildComponent<Transform>("FailedBoard");
        m_infoLabel = GetChildComponent<UILabel>("InfoLabel");
        for (int i = 0; i < 4; i++)
        {
            m_targets[i] = GetChildComponent<UISprite>("Target" + (i + 1));
            m_targetNums[i] = GetChildComponent<UILabel>("Target" + (i + 1) + "Num");
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        ++m_showCount;
        if (Mode == TargetMode.GameFailed)
        {
            m_startBoard.gameObject.SetActive(false);
            m_failedBoard.gameObject.SetActive(true);
            m_infoLabel.text = Localization.Get("UIStageFailed");
            return;
        }

        m_startBoard.gameObject.SetActive(true);
        m_failedBoard.gameObject.SetActive(false);
        int targetCount = 0;
        for (int i = 0; i < 4; i++)
        {
            // Goals fill the slots from the first one, as the stage info window lays them out.
            if (GlobalVars.CurStageData != null && i < GlobalVars.CurStageData.CollectCount.Length && GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                m_targets[targetCount].gameObject.SetActive(true);
                m_targets[targetCount].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                m_targetNums[targetCount].text = GlobalVars.CurStageData.CollectCount[i].ToString();
                targetCount++;
            }
        }
        for (int i = targetCount; i < 4; i++)
        {
            m_targets[i].gameObject.SetActive(false);
        }
        // Targets are spaced 140 apart around x = 0, for example -70 and 70 for two goals.
        for (int i = 0; i < targetCount; i++)
        {
            m_targets[i].transform.localPosition = new Vector3((i - (targetCount - 1) / 2f) * 140f, 0, 0);
        }
        m_infoLabel.text = Localization.Get(targetCount > 0 ? "UIStageTargetCollect" : "UIStageTargetScore");
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        if (Mode != TargetMode.GameStart)
        {
            return;
        }
        // A later showing makes this one's timer stale.
        int showing = m_showCount;
        Timer.AddDelayFunc(StartShowTime, () =>
        {
            if (showing == m_showCount && Visible && Mode == TargetMode.GameStart)
            {
                HideWindow();
            }
        });
    }

    public override void OnHide()
    {
        base.OnHide();
        Mode = TargetMode.GameStart;
    }
}

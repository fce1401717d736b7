using UnityEngine;

/// <summary>
/// Header window of a normal or riddle level: the steps left, the score and up to four collect
/// goals. The board tells it about steps (OnChangeStep), score (OnChangeProgress) and collected
/// pieces (m_collectCountToShow, then PlayCollectAnim).
/// </summary>
public class UIGameHead : UIWindow
{
    /// <summary>
    /// Amount collected so far for each goal, compared with GlobalVars.CurStageData.CollectCount to
    /// find what is left.
    /// </summary>
    public int[] m_collectCountToShow = new int[4];

    public Vector3[] collectTargetPosition = new Vector3[4];
    public Vector3 m_movePos;
    public NumberDrawer m_moveStep;

    private UISprite[] m_collectSprite = new UISprite[4];
    private NumberDrawer[] m_collectNum = new NumberDrawer[4];
    private UISprite[] m_collectStateSprite = new UISprite[4];
    private Animation[] m_collectAnim = new Animation[4];

    private NumberDrawer m_scoreDrawer;
    private Animation m_stepChangeAnim;
    private Animation m_scoreChangeAnim;
    private GameObject m_hurryStepParticle;

    private int m_currentScore;
    private int m_targetScore;
    private int m_lastChangeScore;
    /// <summary>The step count of the previous OnChangeStep, so the hurry tip fires once, at 6 to 5.</summary>
    private int m_lastStep;

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_hurryStepParticle = UIToolkits.FindChild(mUIObject.transform, "Effect_HurryStep").gameObject;
        m_hurryStepParticle.SetActive(false);
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
        m_scoreChangeAnim = m_scoreDrawer.GetComponent<Animation>();
        for (int i = 0; i < 4; i++)
        {
            m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
            m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
            m_collectStateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
            m_collectAnim[i] = m_collectSprite[i].GetComponent<Animation>();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // World positions are read once the slide-in has ended, so flying pieces aim at where the
        // icons really are.
        TweenPosition edgeTween = mUIObject.GetComponent<TweenPosition>();
        Timer.AddDelayFunc(edgeTween.duration + 0.2f, ShowEffectPlayOver);

        // Steps added by a continue are drawn by their own animation, not here.
        if (GameLogic.Singleton.m_extraStepAdded == 0)
        {
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        m_scoreDrawer.SetNumberRapid(GameLogic.Singleton.GetProgress());

        // Goals fill the slots from the first one; the slots are spaced 70 apart around x = 0.
        int targetCount = 0;
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                targetCount++;
            }
        }
        for (int i = 0; i < 4; i++)
        {
            bool used = GlobalVars.CurStageData.CollectCount[i] > 0;
            m_collectSprite[i].gameObject.SetActive(used);
            m_collectNum[i].gameObject.SetActive(used);
            if (used)
            {
                m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                m_collectSprite[i].transform.localPosition = new Vector3((i - (targetCount - 1) / 2f) * 70f, 0, 0);
            }
            // The board's pieces fly to this point: the goal's x from the screen's middle.
            GameLogic.Singleton.CollectTargetUIPos[i] = new Vector3(BaseApplication.BaseSingleton.Width / 2 + m_collectSprite[i].transform.localPosition.x, -37f, 0);
        }
        RefreshTarget();
    }

    /// <summary>Reads where the step counter and the goal icons are, once the window stands still.</summary>
    public void ShowEffectPlayOver()
    {
        m_movePos = m_moveStep.transform.position;
        for (int i = 0; i < 4; i++)
        {
            collectTargetPosition[i] = m_collectSprite[i].transform.position;
        }
    }

    /// <summary>
    /// Shows what is left of a goal after m_collectCountToShow changed: the count pulses, or a tick
    /// replaces it once the goal is met.
    /// </summary>
    public void PlayCollectAnim(int collectIndex)
    {
        m_collectNum[collectIndex].SetNumberRapid(Mathf.Max(0, GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex]));
        if (m_collectCountToShow[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
        {
            m_collectNum[collectIndex].SetEnable(false);
            FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished", m_collectStateSprite[collectIndex].transform, () =>
            {
                m_collectStateSprite[collectIndex].gameObject.SetActive(true);
            });
        }
        else
        {
            m_collectAnim[collectIndex].Rewind();
            m_collectAnim[collectIndex].Play();
        }
    }

    /// <summary>Redraws what is left of each unfinished goal and hides its tick.</summary>
    public void RefreshTarget()
    {
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0 && m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                m_collectNum[i].SetEnable(true);
                m_collectNum[i].SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                m_collectStateSprite[i].gameObject.SetActive(false);
            }
            else if (GlobalVars.CurStageData.CollectCount[i] <= 0)
            {
                m_collectStateSprite[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>Adds the points of a move to the score, which counts up to it over the next frames.</summary>
    public void OnChangeProgress(int progress)
    {
        m_targetScore += progress;
        m_scoreChangeAnim.Play();
    }

    /// <summary>
    /// Redraws the step counter with the steps the level has left, after they changed. The board
    /// passes that count; a continue passes 0 once its added steps have been counted.
    /// </summary>
    public void OnChangeStep(int changedStep)
    {
        int curStep = GameLogic.Singleton.PlayingStageData.StepLimit;
        m_moveStep.SetNumberRapid(curStep);
        m_stepChangeAnim.Play();

        // The hurry effect shows for 1 to 5 steps while the level is being played.
        bool hurry = curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing;
        if (m_hurryStepParticle.activeSelf != hurry)
        {
            m_hurryStepParticle.SetActive(hurry);
        }

        // The bottom tip fires only when the count drops from 6 to 5 before the sugar-crush phase.
        if (m_lastStep == 6 && curStep == 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ShowTip();
        }
        m_lastStep = curStep;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The shown score moves a part of the way (at least 1) to the target every frame and is
        // redrawn after it has moved at least 50, or when it arrives.
        int lastScore = m_currentScore;
        m_currentScore = Mathf.CeilToInt(Mathf.Lerp(m_currentScore, m_targetScore, Time.deltaTime * 5));
        if (m_targetScore - m_currentScore < 5)
        {
            m_currentScore = m_targetScore;
        }
        if (lastScore != m_currentScore && (m_currentScore - m_lastChangeScore >= 50 || m_currentScore == m_targetScore))
        {
            m_scoreDrawer.SetNumberRapid(m_currentScore);
            m_lastChangeScore = m_currentScore;
        }
    }

    /// <summary>Call before a level starts: no goal collected, score from 0.</summary>
    public void Reset()
    {
        for (int i = 0; i < 4; i++)
        {
            m_collectCountToShow[i] = 0;
        }
        m_lastStep = 0;
        m_lastChangeScore = 0;
        m_currentScore = 0;
        m_targetScore = 0;
    }
}

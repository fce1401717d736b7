/*
 * Animates a bottom-anchored strip in which the player's figure runs right while up to five pooled
 * competitor figures run left past it, and a rank label counts down as they are passed.
 * ChangeRunState switches between Outside, Passing, End, FailedRunning and Failed, sets a target x
 * and which sprites are visible, and records when the state began. OnUpdate moves the figures
 * toward their targets each frame. It also advances Passing to End, FailedRunning to Failed and
 * Failed to End, and ramps the shared static SceneMoveSpeed between 0 and 2. OnCreate must build
 * the pool first; SetMyPos supplies the ranks, OnShow resets to Outside, and AddCompetitor
 * activates a pooled figure.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIPassOthers : UIWindow
{
    //////////////////////////////////////////////////////
    //////////////////////////////////////////////////////

    // Static definitions for beauty
    private const float OutsidePos = -450.0f;
    /// <summary>
    /// Local x positions along the track; the player moves right at Speed units per second, so the
    /// Passing run from OutsidePos to FinishPos (900 units) takes six seconds and the FailedRunning
    /// run to FailedPos (350 units) about 2.3 seconds.
    /// </summary>
    private const float IdlePos = -200.0f;
    private const float FailedPos = -100.0f;
    private const float FinishPos = 450.0f;
    private const float Speed = 150.0f;
    /// <summary>
    /// Public and static so other code can read the scene scroll rate; OnUpdate raises it from 0 to
    /// 2 in Passing and FailedRunning and lowers it toward 0 in Failed and End.
    /// </summary>
    public static float SceneMoveSpeed = 0.0f;
    /// <summary>
    /// Target x for the player; OnUpdate only moves rightward toward it and snaps onto it once
    /// within 0.01.
    /// </summary>
    private float m_meRunTarget = 0;
    private UILabel m_meLabel = null;
   
    //////////////////////////////////////////////////////

    private RunState m_runState = RunState.Outside;
    private Transform m_flagTrans = null;
    private Transform m_cinimaTrans = null;
    private UILabel m_flagNum = null;

    private Transform m_runTrans = null;
    private Transform m_failedTrans = null;

    private int m_fromPos = 0;
    private int m_toPos = 0;
    /// <summary>
    /// Rank shown in the label; starts at the SetMyPos from value and is interpolated toward the
    /// target while competitors are being passed.
    /// </summary>
    private int m_curShowingPos = 0;

    /// <summary>
    /// Time the first competitor fell behind the player; values below 0.1 mean no one has been
    /// passed yet, and SetMyPos restores that.
    /// </summary>
    private float m_passingStartTime = 0;
    /// <summary>
    /// Set by ChangeRunState; every SceneMoveSpeed ramp in OnUpdate measures elapsed time from it.
    /// </summary>
    private float m_curStateStartTime = 0;

    RunningRoles m_me = new RunningRoles();
    List<RunningRoles> m_competitorList = new List<RunningRoles>();

    TweenAlpha m_alphaTweener = null;

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Bottom;
	}

    /// <summary>
    /// Sets the start and end ranks for the next pass and clears the pass start time; the label
    /// text is refreshed from m_curShowingPos on each Passing frame.
    /// </summary>
    public void SetMyPos(int from, int to)
	{   
        m_fromPos = from;
        m_toPos = to;
        m_curShowingPos = from;

        m_passingStartTime = 0;
	}

    /// <summary>
    /// Builds a pool of five hidden clones of the player's figure, each with its rank label
    /// disabled; AddCompetitor, OnHide and OnUpdate repeat the count 5 and index m_competitorList
    /// directly.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        m_me.name = LocalUser.Current.GetDisplayName();
        m_me.trans = GetChildComponent<Transform>("Dog");
        m_runTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Run");
        m_failedTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Failed");
        m_alphaTweener = GetChildComponent<TweenAlpha>("Cover");

        m_meLabel = UIToolkits.FindComponent<UILabel>(m_me.trans, "NoLabel");
        m_meLabel.text = "No." +  m_curShowingPos;

        m_flagTrans = GetChildComponent<Transform>("Flag");
        m_flagNum = UIToolkits.FindComponent<UILabel>(m_flagTrans, "StageNumLabel");

        m_cinimaTrans = GetChildComponent<Transform>("Cinima");

        //	Create several competitors
        for (int i = 0; i < 5; i++)
        {
            RunningRoles role = new RunningRoles();
            role.name = "test";
            // Both bounds are negative, so competitors always move toward smaller x, opposite to
            // the player.
            role.speed = UnityEngine.Random.Range(-160, -200);

            GameObject duplicate = GameObject.Instantiate(m_me.trans.gameObject);
            role.trans = duplicate.transform;
            UIToolkits.FindComponent<UILabel>(duplicate.transform, "NoLabel").gameObject.SetActive(false);
            
            role.trans.parent = m_me.trans.parent;
            role.trans.localPosition = m_me.trans.localPosition;
            role.trans.localScale = m_me.trans.localScale;
            // Starts each competitor off to the right, from FinishPos up to just under 400 units
            // beyond it; its run animation gets a random frame rate between 10 and 12.
            float randomX = FinishPos + UnityEngine.Random.Range(0, 400);
            role.trans.localPosition = new Vector3(randomX, role.trans.localPosition.y, role.trans.localPosition.z);
            UIToolkits.FindComponent<FramedSprite>(role.trans, "Run").frameRate = 10 + UnityEngine.Random.Range(0f, 2f);
            m_competitorList.Add(role);

            role.bActive = false;
            role.trans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the player's social head texture and asks it to display the head string from
    /// CloudLoginManager.
    /// </summary>
    void LoadMyHead()
    {
        SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
        head.gameObject.SetActive(true);
        head.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
    }

    public void ChangeRunState(RunState state)
    {
        m_runState = state;
        // The start time is recorded before branching, so OnUpdate's ramps restart from zero
        // elapsed time on every change.
        m_curStateStartTime = Timer.GetSysTimeSinceStartUp();

        if (state == RunState.Outside)
        {
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            // Outside makes the Cover sprite fully opaque and places the player at OutsidePos with
            // the same target, so OnUpdate leaves it still.
            m_alphaTweener.GetComponent<UISprite>().color = new UnityEngine.Color(1, 1, 1, 1);
            m_me.trans.localPosition = new Vector3(OutsidePos, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
            m_meRunTarget = OutsidePos;
            SceneMoveSpeed = 0;
        }
        else if (state == RunState.Passing)
        {            
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            // Passing plays the cover tween forward and sends the player toward FinishPos with the
            // rank label and head visible.
            m_alphaTweener.PlayForward();
            m_meRunTarget = FinishPos;
            m_meLabel.gameObject.SetActive(true);
            LoadMyHead();
        }
        else if (state == RunState.End)
        {
            // End only plays the cover tween backward; positions and SceneMoveSpeed are left to
            // OnUpdate.
            m_alphaTweener.PlayReverse();
        }
        else if (state == RunState.FailedRunning)
        {
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            var failedSprite = m_failedTrans.GetComponent<FramedSprite>();
            // The failed animation is rewound while still hidden, so it starts from its first
            // frame when Failed reveals it.
            failedSprite.ResetToBeginningPos();

            m_alphaTweener.PlayForward();
            m_meRunTarget = FailedPos;
            // FailedRunning stops short at FailedPos and hides the rank label and head.
            m_meLabel.gameObject.SetActive(false);

            SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
            head.gameObject.SetActive(false);
        }
        else if (state == RunState.Failed)
        {
            m_runTrans.gameObject.SetActive(false);
            m_failedTrans.gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Claims the first inactive pooled figure, resets it as OnCreate does, and returns its head
	/// texture for the caller to fill; returns null when all five are active, so callers must
	/// check.
	/// </summary>
	public SocialHeadTexture AddCompetitor(string name)
	{
		int i = 0;
		for (; i < 5; ++i)
		{
			if (!m_competitorList[i].bActive)
			{
                break;
			}
		}
        if (i >= 5)
        {
            return null;
        }

        var role = m_competitorList[i];
        role.name = name;
        role.speed = UnityEngine.Random.Range(-160, -200);
		role.trans.parent = m_me.trans.parent;
		role.trans.localPosition = m_me.trans.localPosition;
		role.trans.localScale = m_me.trans.localScale;
        float randomX = FinishPos + UnityEngine.Random.Range(0, 400);
        role.trans.localPosition = new Vector3(randomX, role.trans.localPosition.y, role.trans.localPosition.z);
        UIToolkits.FindComponent<FramedSprite>(role.trans, "Run").frameRate = 10 + UnityEngine.Random.Range(0f, 2f);
		role.bActive = true;
		role.trans.gameObject.SetActive(true);

        return UIToolkits.FindComponent<SocialHeadTexture>(role.trans, "SocialHead");
	}

    /// <summary>
    /// Each show restarts at Outside and hides the flag, which lets ShowFlag place it again; in
    /// wide mode the Cinima transform is moved to y 57.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();   
        ChangeRunState(RunState.Outside);
        m_flagTrans.gameObject.SetActive(false);
        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            m_cinimaTrans.LocalPositionY(57.0f);
        }
    }
   
    /// <summary>
    /// Returns every pooled competitor to the inactive, hidden state so AddCompetitor can reuse
    /// them on the next show.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        for (int i = 0; i < 5; ++i)
        {
            var role = m_competitorList[i];
            role.trans.gameObject.SetActive(false);
            role.bActive = false;
        }
    }

    /// <summary>
    /// Acts only while the flag is hidden, so the first call per show fixes its x at 470 and its
    /// stage number, and later calls are ignored.
    /// </summary>
    void ShowFlag(int stageNum)
    {
        if (!m_flagTrans.gameObject.activeSelf)
        {
            m_flagTrans.gameObject.SetActive(true);
            m_flagTrans.LocalPositionX(470.0f);                                    
            m_flagNum.text = stageNum.ToString();  
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Moves the player right at Speed units per second; once at, past, or within 0.01 of the
        // target it snaps there, so a target to the left is reached at once.
        if (m_meRunTarget - m_me.trans.localPosition.x > 0.01f)
        {
            m_me.trans.localPosition = new Vector3(
                m_me.trans.localPosition.x + UnityEngine.Time.deltaTime * Speed,
                m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }
        else
        {
            m_me.trans.localPosition = new Vector3(
               m_meRunTarget,
               m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }
       

        // Up Going
        if (m_runState == RunState.Failed)
        {
            // Failed eases the scene from 2 down to 0 over two seconds; after 0.7 seconds, when
            // speed drops below 1.3, the flag appears with the next stage number.
            SceneMoveSpeed = 2 - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 1.3f)
            {
                ShowFlag(ChallengeManager.CurrChallengeProgress + 1);
            }
            if (SceneMoveSpeed < 0)
            {
                SceneMoveSpeed = 0;
            }
            // Two seconds after the fall the run ends, once.
            if (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime >= 2f)
            {
                SceneMoveSpeed =  0;
                ChangeRunState(RunState.End);
            }
        }
        

        // Stop
        if (m_runState == RunState.End && SceneMoveSpeed > 0.1f)
        {
            // After Passing ends at speed 2, this eases it to 0 over two seconds, for example 0.5
            // at 1.5 seconds; after Failed it is already 0, so the block is skipped, and updates
            // stop once the value is at or below 0.1.
            SceneMoveSpeed = 2 - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 0)
            {
                SceneMoveSpeed = 0;
            }
        }

        // Failed
        if (m_runState == RunState.FailedRunning)
        {
            Vector3 pos = m_me.trans.localPosition;
            // Because the movement step snaps the player onto FailedPos, this test fires on the
            // frame it arrives and switches to Failed; until then scene speed grows at 2 per
            // second, capped at 2.
            if (pos.x > FailedPos - 0.1f)
            {
                ChangeRunState(RunState.Failed);               
            }
            else
            {
                SceneMoveSpeed = ((Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2);
                if (SceneMoveSpeed > 2.0f)
                {
                    SceneMoveSpeed = 2.0f;
                }
            }
        }

        // Timer Start Moving
        if (m_runState == RunState.Passing)
        {
            // Scene speed grows at 2 per second from the state start and reaches the cap of 2
            // after one second.
            SceneMoveSpeed = ((Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2);
            if (SceneMoveSpeed > 2.0f)
            {
                SceneMoveSpeed = 2.0f;
            }

            
            m_meLabel.text = "No." + m_curShowingPos;

            // count tallies active competitors still at or to the right of the player, that is,
            // not yet passed; activeCount tallies those still on stage.
            int count = 0;
            int activeCount = 0;
            for (int i = 0; i < 5; ++i)
            {
                var role = m_competitorList[i];
                if (role.bActive)
                {
                    role.trans.localPosition = new Vector3(
                        role.trans.localPosition.x + UnityEngine.Time.deltaTime * role.speed,
                        role.trans.localPosition.y, role.trans.localPosition.z);
                    if (role.trans.localPosition.x < m_me.trans.localPosition.x)
                    {
                        if (m_passingStartTime < 0.1f)
                        {
                            // Only the first competitor to cross behind the player sets the pass
                            // start time.
                            m_passingStartTime = Timer.GetSysTimeSinceStartUp() + 0f;
                        }
                    }
                    else
                    {
                        count++;
                    }
                    // Competitors beyond x -550, past the left edge where the player starts, go
                    // back to the pool.
                    if (role.trans.localPosition.x < -550.0f)
                    {
                        role.bActive = false;
                        role.trans.gameObject.SetActive(false);
                    }
                    else
                    {
                        ++activeCount;
                    }
                }
            }
            // Before anyone is passed, once the player is beyond x 150 (the Speed value), the flag
            // shows the current challenge progress.
            if (m_me.trans.localPosition.x > Speed && m_passingStartTime < 0.1f)
            {
                ShowFlag(ChallengeManager.CurrChallengeProgress);
            }

            if (m_passingStartTime > 0.1f)
            {
                if (count > 0)
                {
                    float delta = Timer.GetSysTimeSinceStartUp() - m_passingStartTime ;
                    // Rank moves from fromPos toward toPos minus count over one second, with a
                    // floor of toPos plus count; for example, with from 20, to 10 and count 3, at
                    // 0.5 seconds it is 20 + (int)(-6.5) = 14, and at 1 second 7 is raised to 13.
                    m_curShowingPos = m_fromPos + (int)((m_toPos - count - m_fromPos) * delta / 1.0f);
                    if (m_curShowingPos <= m_toPos + count)
                    {
                        m_curShowingPos = m_toPos + count;
                    }
                    m_meLabel.text = "No." + m_curShowingPos;
                }
                else
                {
                    // With every competitor passed, the label shows the final rank toPos.
                    m_meLabel.text = "No." + m_toPos;
                }
            }
            // Passing ends only when the player has reached FinishPos and every competitor has
            // left the stage.
            if (m_me.trans.localPosition.x > FinishPos - 0.1f && activeCount == 0)
            {
                ChangeRunState(RunState.End);
            }            
        }
    }


}

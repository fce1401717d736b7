using System;
using UnityEngine;

/// <summary>
/// The ids of the application's states. Only Login and Game have a state object; Map names the
/// map screen, which runs inside the Login state.
/// </summary>
public enum StateEnum
{
    Login,
    Game,
    Map,
}

/// <summary>
/// The MonoBehaviour that the engine starts. It calls Init when the engine starts it and
/// DoFixedUpdate every fixed frame, runs the state machine (one current State, changed now or at
/// the next frame), and keeps the play time.
/// </summary>
public abstract class BaseApplication : MonoBehaviour
{
    public static BaseApplication BaseSingleton { get; private set; }

    /// <summary>The same instance; Match3Application hides it with its own typed Singleton.</summary>
    public static BaseApplication Singleton
    {
        get { return BaseSingleton; }
    }

    public State mCurGameState;
    public StateEnum CurStateEnum { get; private set; }

    protected float m_startAppTime;
    protected float m_playTime;

    private bool m_hasNextState;
    private StateEnum m_nextState;

    /// <summary>The screen size in UI units, the height fixed by the UI root's 1136 rows.</summary>
    public int Width { get; private set; }
    public int Height { get; private set; }

    /// <summary>True on screens wider than the 640 x 1136 the UI was laid out for.</summary>
    public bool IsWideMode
    {
        get { return (float)Screen.width / Screen.height > 640f / 1136f; }
    }

    protected BaseApplication()
    {
        BaseSingleton = this;
    }

    /// <summary>Works out Width and Height from the screen, keeping the 1136 UI height.</summary>
    protected void CalcWH()
    {
        Height = 1136;
        Width = (int)Math.Round(Screen.width * 1136f / Screen.height);
    }

    protected virtual void Start()
    {
        Init();
    }

    public virtual void Init()
    {
    }

    protected virtual void Update()
    {
        IOThreadPool.Update();
        Timer.Update();
        if (m_hasNextState)
        {
            m_hasNextState = false;
            ChangeState((int)m_nextState);
        }
        if (mCurGameState != null)
        {
            mCurGameState.DoUpdate();
        }
        if (UIWindowManager.Singleton != null)
        {
            UIWindowManager.Singleton.Update();
        }
    }

    protected virtual void FixedUpdate()
    {
        DoFixedUpdate();
    }

    protected virtual void DoFixedUpdate()
    {
        m_playTime += Time.fixedDeltaTime;
    }

    /// <summary>Seconds played in all sessions: the stored play time plus this session's.</summary>
    public float GetPlayTime()
    {
        return m_playTime;
    }

    protected abstract State DoCreateState(int stateEnum);

    /// <summary>Leaves the current state and enters the one with the given id at once.</summary>
    public void ChangeState(int stateEnum)
    {
        var next = DoCreateState(stateEnum);
        if (next == null)
        {
            Debug.LogError("No state for id " + stateEnum);
            return;
        }
        if (mCurGameState != null)
        {
            mCurGameState.DoExit();
        }
        CurStateEnum = (StateEnum)stateEnum;
        mCurGameState = next;
        mCurGameState.DoEnter();
    }

    /// <summary>Changes the state at the start of the next frame.</summary>
    public void ChangeStateNextFrame(StateEnum stateEnum)
    {
        m_nextState = stateEnum;
        m_hasNextState = true;
    }

    /// <summary>Runs work off the main thread, then done on the main thread.</summary>
    public void RunAsync(Action work, Action done, IOThreadPool.ThreadDirection direction)
    {
        IOThreadPool.Run(work, done, direction);
    }

    /// <summary>Runs work off the main thread (reading in), then done on the main thread.</summary>
    public void RunAsync(Action work, Action done)
    {
        RunAsync(work, done, IOThreadPool.ThreadDirection.In);
    }

    public virtual void OnApplicationQuit()
    {
        DB.SetFloat("PlayTime", m_playTime);
        DB.Save();
    }

    public virtual void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            DB.SetFloat("PlayTime", m_playTime);
            DB.Save();
        }
    }
}

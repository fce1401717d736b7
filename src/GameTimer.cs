/// <summary>Whether a GameTimer is running.</summary>
public enum TimerState
{
    TimerStop = 0,
    TimerStart,
}

/// <summary>
/// A one-shot timer on the board's clock: GameLogic runs the swap of two blocks on it, and the
/// board ends no turn while it runs.
/// </summary>
public class GameTimer
{
    TimerState m_state = TimerState.TimerStop;
    float m_startTime;
    float m_duration;

    public TimerState GetState()
    {
        return m_state;
    }

    public void Play(float now, float duration)
    {
        m_startTime = now;
        m_duration = duration;
        m_state = TimerState.TimerStart;
    }

    public void Stop()
    {
        m_state = TimerState.TimerStop;
    }

    /// <summary>How far the timer is, from 0 to 1.</summary>
    public float GetProgress(float now)
    {
        if (m_state != TimerState.TimerStart || m_duration <= 0f)
        {
            return 1f;
        }
        float t = (now - m_startTime) / m_duration;
        return t < 0f ? 0f : t > 1f ? 1f : t;
    }

    /// <summary>Stops the timer once its time is up; true in the call that stops it.</summary>
    public bool Update(float now)
    {
        if (m_state == TimerState.TimerStart && now - m_startTime >= m_duration)
        {
            m_state = TimerState.TimerStop;
            return true;
        }
        return false;
    }
}

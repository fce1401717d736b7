using System;
using UnityEngine;

/// <summary>
/// Draws a whole number on a UI node. SetNumberRapid shows it at once; SetNumber and SetSpaceNumber
/// count towards it, one step every interval, in at most ten steps.
/// The digits are written to the UILabel on the same node when there is one.
/// OnNumberChangeFinished runs once the counted number reaches its target. SetEnable hides or shows
/// the digits.
/// </summary>
public class NumberDrawer : MonoBehaviour
{
    public Action OnNumberChangeFinished;

    int m_shownNumber;
    int m_targetNumber;
    float m_interval;
    int m_step;
    float m_nextStepTime;
    bool m_counting;
    bool m_digitsShown = true;
    UILabel m_label;

    void Awake()
    {
        m_label = GetComponent<UILabel>();
    }

    /// <summary>Shows the number at once, stopping any count.</summary>
    public void SetNumberRapid(int number)
    {
        m_counting = false;
        m_shownNumber = number;
        m_targetNumber = number;
        Draw();
    }

    /// <summary>Counts from the number shown to the given one. Asking again for the same target keeps the count going.</summary>
    public void SetNumber(int number, float interval)
    {
        if (number == m_targetNumber && (m_counting || number == m_shownNumber))
        {
            Draw();
            return;
        }
        m_targetNumber = number;
        m_interval = interval;
        m_step = Math.Max(1, (Math.Abs(m_targetNumber - m_shownNumber) + 9) / 10);
        if (!m_counting)
        {
            m_counting = true;
            m_nextStepTime = Timer.GetSysTimeSinceStartUp() + interval;
        }
    }

    /// <summary>Shows or hides the digits; the number is kept and counts on either way.</summary>
    public void SetEnable(bool enable)
    {
        m_digitsShown = enable;
        Draw();
    }

    /// <summary>Shows from, then counts to to.</summary>
    public void SetSpaceNumber(int from, int to, float interval)
    {
        SetNumberRapid(from);
        SetNumber(to, interval);
    }

    void Update()
    {
        if (!m_counting || Timer.GetSysTimeSinceStartUp() < m_nextStepTime)
        {
            return;
        }
        m_nextStepTime = Timer.GetSysTimeSinceStartUp() + m_interval;
        int gap = m_targetNumber - m_shownNumber;
        m_shownNumber += Math.Sign(gap) * Math.Min(m_step, Math.Abs(gap));
        Draw();
        if (m_shownNumber == m_targetNumber)
        {
            m_counting = false;
            if (OnNumberChangeFinished != null)
            {
                OnNumberChangeFinished();
            }
        }
    }

    void Draw()
    {
        if (m_label == null)
        {
            m_label = GetComponent<UILabel>();
        }
        if (m_label != null)
        {
            m_label.text = m_digitsShown ? m_shownNumber.ToString() : string.Empty;
        }
    }
}

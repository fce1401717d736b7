using UnityEngine;

/// <summary>
/// Draws a count-down as "hh:mm:ss" on a UI node; the text is written to the UILabel on the same
/// node when there is one. Negative seconds draw as zero.
/// </summary>
public class TimeNumber : MonoBehaviour
{
    protected int m_second;

    public void SetSecond(int second)
    {
        m_second = Mathf.Max(0, second);
        UILabel label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = string.Format("{0:00}:{1:00}:{2:00}", m_second / 3600, m_second / 60 % 60, m_second % 60);
        }
    }
}

using UnityEngine;

/// <summary>
/// A waiting notice over the screen while a request runs. It goes when EndWait is called or when
/// its time runs out.
/// </summary>
public class UIWait : UIWindow
{
    private UILabel m_message;
    private float m_endTime;

    public override void OnCreate()
    {
        base.OnCreate();
        m_message = GetChildComponent<UILabel>("WaitLabel");
    }

    public void StartWait(float seconds, string message)
    {
        m_message.text = message;
        m_endTime = Timer.GetSysTimeSinceStartUp() + seconds;
        ShowWindow();
    }

    public void EndWait()
    {
        HideWindow(true);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (Timer.GetSysTimeSinceStartUp() >= m_endTime)
        {
            EndWait();
        }
    }
}

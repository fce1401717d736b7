using System.Collections.Generic;

/// <summary>
/// The short notices shown at the top of the screen (UIInGameNotice), one at a time for a few
/// seconds, in the order they came: an achievement ready to claim, the mission done, or a
/// message. A message uses the map's board on the map and the level's board elsewhere.
/// </summary>
public class InGameNoticeManager
{
    /// <summary>Seconds a notice stays on screen.</summary>
    private const float ShowTime = 2.5f;

    private class Notice
    {
        public ArchivementData Archivement;
        public bool Mission;
        public string Text;
    }

    public static InGameNoticeManager Instance { get; private set; }

    private readonly Queue<Notice> m_notices = new Queue<Notice>();
    private UIInGameNotice m_window;
    private float m_hideTime;

    public InGameNoticeManager()
    {
        Instance = this;
    }

    public void AddNotice(string text)
    {
        m_notices.Enqueue(new Notice { Text = text });
    }

    /// <summary>Tells that the achievement can be claimed.</summary>
    public void AddArchivementNotice(ArchivementData data)
    {
        m_notices.Enqueue(new Notice { Archivement = data });
    }

    /// <summary>Tells that the current mission is done.</summary>
    public void AddMissionNotice()
    {
        m_notices.Enqueue(new Notice { Mission = true });
    }

    /// <summary>Hides the notice whose time is up, then shows the next one waiting.</summary>
    public void Update()
    {
        if (m_window != null)
        {
            if (Timer.GetSysTimeSinceStartUp() < m_hideTime)
            {
                return;
            }
            m_window.HideWindow();
            m_window = null;
        }
        if (m_notices.Count == 0)
        {
            return;
        }
        Notice notice = m_notices.Dequeue();
        UIInGameNotice window = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
        if (notice.Archivement != null)
        {
            window.PopArchivement(notice.Archivement);
        }
        else if (notice.Mission)
        {
            window.PopMission();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            window.PopNoticeInMap(notice.Text);
        }
        else
        {
            window.PopNotice(notice.Text);
        }
        m_window = window;
        m_hideTime = Timer.GetSysTimeSinceStartUp() + ShowTime;
    }
}

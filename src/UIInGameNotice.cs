/*
 * Top-anchored banner with four boards; each Pop method activates exactly one of them and writes
 * its Content label: achievement, mission, general notice or map notice. The achievement text
 * formats a localized string keyed by the achievement id with the target at the current progress.
 * PopNoticeInMap fills its board before showing the window, while the other three show the window
 * first.
 */
using SolroRix;

public class UIInGameNotice : UIWindow
{
    private UILabel m_missionTitleLabel;
    private UnityEngine.Transform m_missionBoard;
    private UnityEngine.Transform m_achivementBoard;
    private UnityEngine.Transform m_noticeBoard;
    private UnityEngine.Transform m_noticeMap;
    private UnityEngine.Transform m_showEffect;

    /// <summary>
    /// Places the banner at the top of the screen.
    /// </summary>
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_missionBoard = GetChildComponent<UnityEngine.Transform>("MissionBoard");
        m_achivementBoard = GetChildComponent<UnityEngine.Transform>("AchivementBoard");
        m_noticeBoard = GetChildComponent<UnityEngine.Transform>("NoticeBoard");
        m_noticeMap = GetChildComponent<UnityEngine.Transform>("NoticeMap");

        m_missionTitleLabel = GetChildComponent<UILabel>("MissionTitle");

        m_showEffect = GetChildComponent<UnityEngine.Transform>("ArchivmentUIShowEffect");

    }

    /// <summary>
    /// data.currentProgress must be a valid index into data.targets; that target fills the first
    /// placeholder of the localized format string.
    /// </summary>
    public void PopArchivement(ArchivementData data)
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(true);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(false);
        m_noticeMap.gameObject.SetActive(false);
        UILabel content = FindComponent<UILabel>(m_achivementBoard, "Content");

        if (data.type == ArchivementType.Normal)
        {
            content.text = string.Format(Localization.Get("Archivement"+data.id.ToInt()), data.targets[data.currentProgress]);
        }
        else
        {

            content.text = string.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);
        }
    }

    public void PopMission()
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(true);
        m_noticeBoard.gameObject.SetActive(false);
        m_noticeMap.gameObject.SetActive(false);
        // The title comes from the current mission, while the body is a fixed localized completion
        // text.
        m_missionTitleLabel.text = MissionManager.Instance.GetCurMissionTitle();
        UILabel content = FindComponent<UILabel>(m_missionBoard, "Content");
        content.text = Localization.Get("TxtMissionCompelete");
    }

    public void PopNotice(string str)
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(true);
        m_noticeMap.gameObject.SetActive(false);
        UILabel content = FindComponent<UILabel>(m_noticeBoard, "Content");
        content.text = str;
    }

    public void PopNoticeInMap(string str)
    {
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(false);
        m_noticeMap.gameObject.SetActive(true);
        UILabel content = FindComponent<UILabel>(m_noticeMap, "Content");
        content.text = str;
        ShowWindow();
    }
}

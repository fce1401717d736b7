/*
 * Shows up to 20 weekly ranking rows and the player's own row. OnCreate clones a fixed set of rows
 * once. OnShow hides them all, and they stay hidden until the lobby calls RefreshData after
 * loading CloudStore's list. RefreshData then fills the rows and the own row from that list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weekly challenge ranking, opened from the challenge lobby: the rows of
/// CloudStore.ChallengeWeekList (at most 20) and the player's own row at ChallengeWeekRank (0: not
/// ranked this week). The lobby loads the list and calls RefreshData.
/// </summary>
public class UIWeekRankList : UIWindow
{
    private const int RowCount = 20;

    private List<Transform> m_rows = new List<Transform>();
    private Transform m_myRow;

    public override void OnCreate()
    {
        base.OnCreate();
        m_myRow = GetChildComponent<Transform>("MyRankItem");
        var origin = GetChildComponent<Transform>("WeekRankItem1");
        m_rows.Add(origin);
        // The original row plus 19 clones makes the 20 rows, created once per window.
        for (int i = 2; i <= RowCount; i++)
        {
            var row = UIToolkits.Instantiate(origin.gameObject);
            row.name = "WeekRankItem" + i;
            m_rows.Add(row.transform);
        }
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow());
    }

    public override void OnShow()
    {
        base.OnShow();
        foreach (var row in m_rows)
        {
            row.gameObject.SetActive(false);
        }
        m_myRow.gameObject.SetActive(false);
    }

    public void RefreshData()
    {
        var list = CloudStore.Instance.ChallengeWeekList;
        for (int i = 0; i < m_rows.Count; i++)
        {
            var row = m_rows[i];
            // Rows past the list's end are hidden. A list longer than 20 shows only its first 20
            // entries.
            if (i >= list.Count)
            {
                row.gameObject.SetActive(false);
                continue;
            }
            row.gameObject.SetActive(true);
            // The first row is at y 185 and each next row 52 lower; the third (i = 2) is at 81.
            row.LocalPositionY(185 - i * 52);
            // The score shown is the score minus level × 10,000,000. For example, score 30,001,234
            // at level 3 gives 1,234.
            UIChallengeList.RefreshRankItem(row, i + 1, list[i].ChallengeName, list[i].ChallengeLevel,
                list[i].ChallengeScore - list[i].ChallengeLevel * 10000000, list[i].HeadUrl);
        }

        int myRank = CloudStore.Instance.ChallengeWeekRank;
        m_myRow.gameObject.SetActive(true);
        // Ranks start at 1, so the player's entry is at rank - 1. The name and head come from the
        // local user, not the list entry. Without a rank inside the list, the row shows rank,
        // level and score as 0.
        if (myRank > 0 && myRank <= list.Count)
        {
            var mine = list[myRank - 1];
            UIChallengeList.RefreshRankItem(m_myRow, myRank, LocalUser.Current.GetDisplayName(), mine.ChallengeLevel,
                mine.ChallengeScore - mine.ChallengeLevel * 10000000, CloudLoginManager.Instance.GetUserHeadStr());
        }
        else
        {
            UIChallengeList.RefreshRankItem(m_myRow, 0, LocalUser.Current.GetDisplayName(), 0, 0,
                CloudLoginManager.Instance.GetUserHeadStr());
        }
    }
}

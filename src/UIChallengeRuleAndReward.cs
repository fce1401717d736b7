/*
 * Shows a window that switches between the challenge rules and a reward table of eleven rank
 * bands. OnShow always opens on the reward view. The change button flips m_bShowRewards and shows
 * the other view, and the button label names the view it will switch to. ShowReward clones item1
 * to build the rows on first use and reuses them afterwards. It fills each row with the reward
 * ChallengeManager computes for the current user count and the band's upper rank, and marks the
 * first band that holds the player's rank.
 */
using Assets.Game.Platform.Cloud;
using System.Collections.Generic;
using UnityEngine;
public class UIChallengeRuleAndReward : UIWindow
{
    /// <summary>
    /// Upper rank of each band. Row i covers the ranks above m_reward[i-1] up to m_reward[i], so
    /// index 6 holds ranks 11 to 20, and the last entry, 99999, takes every rank above 200.
    /// </summary>
    int[] m_reward = new int[11] { 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 99999 };
    /// <summary>
    /// Rows created by ShowReward, kept by band index across shows so that each row is cloned only
    /// once.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    /// <summary>
    /// True while the reward view is shown; the button label then names the rule view.
    /// </summary>
    private bool m_bShowRewards = true;
    public UIChallengeRuleAndReward()
    {

    }
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", () => HideWindow(true));
        AddChildComponentMouseClick("ChangeBtn", () =>
        {
            m_bShowRewards = !m_bShowRewards;
            if (m_bShowRewards)
                GetChildComponent<UILabel>("ChangeBtnLabel").text = Localization.Get("TxtTournamentRule");
            else
                GetChildComponent<UILabel>("ChangeBtnLabel").text = Localization.Get("TxtRewardRule");
            if (m_bShowRewards)
            {
                ShowReward();
            }
            else
            {
                ShowRule();
            }
        }
        );
    }

    public void ShowRule()
    {
        GetChildComponent<Transform>("rule").gameObject.SetActive(true);
        GetChildComponent<Transform>("reward").gameObject.SetActive(false);
        GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeRule");
    }

    public override void OnShow()
    {
        base.OnShow();
        m_bShowRewards = true;
        GetChildComponent<UILabel>("ChangeBtnLabel").text = Localization.Get("TxtTournamentRule");
        ShowReward();
    }

    public void ShowReward()
    {
        GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeAllReward").Replace(">", string.Empty);
        GetChildComponent<Transform>("rule").gameObject.SetActive(false);
        GetChildComponent<Transform>("reward").gameObject.SetActive(true);
        bool bFind = false;
        // The loop count matches the eleven entries of m_reward and the eleven band labels below.
        for (int i = 0; i < 11; ++i)
        {
            Transform child = null;
            string sprite = string.Empty;
            // Even rows get the dark background and odd rows get none, so the rows alternate.
            if (i % 2 == 0) sprite = "bg-wt-ranklist_dark";
            else sprite = string.Empty;
          
            if (m_list.Count <= i)
            {
                // Row 0 is item1 itself. Rows 1 to 10 are clones of item1 at the same position,
                // then moved down 32 units per row, so row 3 sits at -20 - 96 = -116.
                if (i > 0)
                {
                    child = GetChildComponent<Transform>("item1");
                    var newItem = GameObject.Instantiate(child);
                    newItem.parent = child.parent;
                    newItem.localPosition = child.localPosition;
                    newItem.localScale = child.localScale;
                    newItem.LocalPositionY(-20 - 32.0f * i);
                    child = newItem;
                }
                else
                {
                    child = GetChildComponent<Transform>("item" + (i + 1));
                    child.LocalPositionY(-20 - 32.0f * i);
                }
                
                m_list.Add(child);
            }
            else
            {
                child = m_list[i];
            }
            int gold, pp, card, reputation, superCard;
            // The reward for a band is looked up by the current number of challenge users and the
            // band's upper rank.
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, m_reward[i], out gold, out reputation, out pp, out superCard, out card);
            child.FindComponent<UILabel>("GoldTxt").text = gold.ToString();
            child.FindComponent<UILabel>("ReputationTxt").text = reputation.ToString();
            child.FindComponent<UILabel>("PetPointTxt").text = reputation.ToString();
            child.FindComponent<UISprite>("bg").spriteName = sprite;
            
            // Only the first band whose upper rank is at least MyRank gets the mark. Rank 15 fails
            // the bands up to 10 and matches 20, which is row 6. A rank of 0 or below marks no
            // row.
            if (!bFind)
            {
                // On reused rows, the select mark of a row above the matched one is turned off.
                if (RankManager.Singleton.MyRank <= m_reward[i] && RankManager.Singleton.MyRank > 0)
                {
                    bFind = true;
                    child.FindComponent<UISprite>("select").gameObject.SetActive(true);
                }
                else
                {
                    child.FindComponent<UISprite>("select").gameObject.SetActive(false);
                }
            }
            else
            {
                child.FindComponent<UISprite>("select").gameObject.SetActive(false);
            }
            
            // The band labels mirror m_reward: five single ranks, then ranges that end at each
            // upper rank.
            UILabel code = child.FindComponent<UILabel>("code");
            if (i < 5)
            {
                code.text = "No." + (i + 1);
            }
            else if (i == 5)
            {
                code.text = "No.6~10";
            }
            else if (i == 6)
            {
                code.text = "No.11~20";
            }
            else if (i == 7)
            {
                code.text = "No.21~50";
            }
            else if (i == 8)
            {
                code.text = "No.51~100";
            }
            else if (i == 9)
            {
                code.text = "No.101~200";
            }
            else if (i == 10)
            {
                code.text = "No.>200";
            }
        }
    }
}

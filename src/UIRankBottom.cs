/*
 * A bottom-bar ranking strip for the current stage with two tabs. Tab 0 lists the logged-in cloud
 * user's friends, and tab 1 fetches world level scores from CloudStore asynchronously. OnCreate
 * turns the single RankItem1 template into 20 row slots that both tabs reuse. SelectTab sets
 * m_displayFriend, refreshes the rows, slides a marker to the chosen tab and swaps the tabs' scale
 * tweens. RefreshFriendsRank calls RefreshMyInfo, which works out m_myrank from the loaded list,
 * and then numbers the rows so that the player's own place is left out. Without a successful cloud
 * login, only the loading indicator shows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using System;
using KiiCorp.Cloud.Storage;

public class UIRankBottom : UIWindow {

    UIScrollView m_scrollView;
    TweenPosition m_slidePos;
    Transform m_myinfo;
    UIButton m_tab1;
    UIButton m_tab2;
    UIButton m_timeStageBtn;

    UIButton m_currentTap;
    /// <summary>
    /// Twenty reusable rows filled by index from whichever list is shown, so slot i shows entry i.
    /// </summary>
    List<Transform> m_friendTrans = new List<Transform>();

    bool m_displayFriend = false;

    List<CloudFriendData> m_listFriendData;
    List<CloudLevelData> m_listWorldData;

    /// <summary>
    /// The local player's 1-based place among the loaded entries, or -1 in the world tab when it
    /// passes 20. RefreshMyInfo sets it before the rows are numbered.
    /// </summary>
    int m_myrank;

    public override void OnCreate()
    {
        base.OnCreate();

        m_scrollView = GetChildComponent<UIScrollView>("DragView");
        m_myinfo = GetChildComponent<Transform>("MyInfo");
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_timeStageBtn = GetChildComponent<UIButton>("BtnRankBottom");

        var friend = GetChildComponent<Transform>("RankItem1");
        // Slot 0 is the template itself and slots 1 to 19 are copies of it, each 170 units further
        // right. Slot 3, for example, sits at the template's x plus 510.
        for (int i = 0; i < 20; i++)
        {
            Transform item;
            if (i > 0)
            {
                item = UIToolkits.Instantiate(friend.gameObject).transform;
            }
            else
            {
                item = friend;
            }
            item.gameObject.SetActive(false);

            item.transform.LocalPositionX(friend.localPosition.x + 170 * i);
            m_friendTrans.Add(item);

        }

        GetChildComponent<Transform>("BottomAnchor").gameObject.SetActive(true);

        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SelectTab(0);
        });

        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SelectTab(1);
        });

        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");

        m_myinfo.FindComponent<UIButton>("SocialHead").gameObject.AddChildComponentMouseClick(()=>{
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty);
        });

        GetChildComponent<UISprite>("FriendBottomBg").width = BaseApplication.BaseSingleton.Width + 1;

        m_timeStageBtn = GetChildComponent<UIButton>("BtnRankBottom");
        AddChildComponentMouseClick("BtnRankBottom", () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UITimeStage>());
            });

        m_tab2.transform.localScale = Vector3.zero;
    }

    public override void OnShow()
    {
        base.OnShow();

        if(GameEnviroment.Instance.OpenTimeStage)
        {
            // The time-stage button shows only while the stage info window is visible and the time
            // stage is active. When OpenTimeStage is off, its active state is left as it was.
            m_timeStageBtn.gameObject.SetActive(UIWindowManager.Singleton.IsVisible<UIStageInfo>() && TimeStageManager.Instance.Active);
        }
        SelectTab(0);
    }


    public void SelectTab(int tabindex = 0)
    {
        Debug.Log("trace--UIRankBottom--SelectTab:" + tabindex);
        // Only 0 and 1 select a tab, and -1 returns at once.
        if (tabindex == -1)
            return;

        UIButton currentTab = null;
        if (tabindex == 0)
        {
            currentTab = m_tab1;
            m_displayFriend = true;
            RefreshFriendsRank();
        }
        else if (tabindex == 1)
        {
            currentTab = m_tab2;
            m_displayFriend = false;
            RefreshFriendsRank();

        }

        // The previous tab's scale tween plays in reverse, and that button is enabled again only
        // when the reverse finishes. currentBt holds it because m_currentTap is overwritten just
        // below.
        if (m_currentTap != null && m_currentTap != currentTab)
        {
            UIButton currentBt = m_currentTap;
            TweenScale ts = m_currentTap.GetComponent<TweenScale>();
            ts.PlayReverse();
            EventDelegate.Set(ts.onFinished, () =>
            {
                currentBt.enabled = true;
            });
        }

        m_currentTap = currentTab;

        TweenScale tabScale = currentTab.GetComponent<TweenScale>();

        // The chosen tab is disabled so that it cannot be clicked again while it is selected.
        currentTab.enabled = false;
        m_slidePos.ResetToBeginning();
        // The slide starts from its last target, so the marker moves from the previous tab to the
        // new one. The new tab's scale tween plays only after the slide ends.
        m_slidePos.from = m_slidePos.to;
        m_slidePos.to = new Vector3(currentTab.transform.localPosition.x,
            currentTab.transform.localPosition.y, currentTab.transform.localPosition.z);
        m_slidePos.PlayForward();

        EventDelegate.Set(m_slidePos.onFinished, () =>
        {
            tabScale.PlayForward();
        });
    }


    public void RefreshFriendsRank()
    {
        Debug.Log("trace--UIRankBottom--RefreshFriendsRank:" + CloudLoginManager.Instance.CurrLoginState);
        // Without LoginSuccess the rows are hidden and the loading indicator stays up. The list
        // appears only when a later SelectTab or RefreshFriendsRank call runs.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            m_scrollView.gameObject.SetActive(false);
            WindowHelper.LoadingData(this, true);

            return;
        }
        m_scrollView.gameObject.SetActive(true);
        WindowHelper.LoadingData(this, false);

        m_scrollView.ResetPosition();

        if (m_displayFriend)
        {
            // Only friends whose FinishedStage reaches the current stage are kept. They are
            // ordered by their score at index CurStageNum - 1, highest first, and capped at 20 to
            // fit the rows.
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.FinishedStage >= GlobalVars.CurStageNum).OrderByDescending(p => p.Scores[GlobalVars.CurStageNum - 1]).Take(20).ToList();


            RefreshMyInfo();

            for (int i = 0; i < 20; i++)
            {
                if (i < m_listFriendData.Count)
                {
                    CloudFriendData fd = m_listFriendData[i];
                    m_friendTrans[i].gameObject.SetActive(true);
                    SocialHeadTexture headTex = m_friendTrans[i].FindComponent<SocialHeadTexture>("SocialHead");
                    // Rows at or after the player's own place are numbered one higher, which
                    // leaves that number to the player shown in MyInfo. With m_myrank 3, rows 0 to
                    // 4 read 1, 2, 4, 5, 6.
                    if (i >= m_myrank - 1)
                    {
                        m_friendTrans[i].FindComponent<UILabel>("Rank").text = (i + 2).ToString();
                    }
                    else
                    {
                        m_friendTrans[i].FindComponent<UILabel>("Rank").text = (i + 1).ToString();
                    }

                    headTex.TryDisplayHead(fd.HeadUrl);

                    m_friendTrans[i].FindComponent<UILabel>("PlayerName").text = fd.DisplayName;
                    m_friendTrans[i].FindComponent<UILabel>("Score").text = fd.Scores[GlobalVars.CurStageNum - 1].ToString();

                    // The handler captures this row's fd, so clicking the head opens that friend's
                    // details.
                    m_friendTrans[i].FindComponent<SocialHeadTexture>("SocialHead").gameObject.AddChildComponentMouseClick(()=>{
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(fd.FriendUserId);
                    });
                }
                else
                {
                    m_friendTrans[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // The indicator stays up until the CloudStore callback runs. Until then the rows keep
            // what the last fill left in them.
            WindowHelper.LoadingData(this, true);

            string extraGroup;
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                extraGroup = "Riddle";
            }
            else
            {
                extraGroup = string.Empty;
            }

            CloudStore.Instance.GetLevelScoreData(GlobalVars.CurStageNum, extraGroup, (list) =>
                {
                    // An answer that comes after the friends tab was chosen again is dropped.
                    if (m_displayFriend)
                        return;
                    m_listWorldData = list;

                    RefreshMyInfo();

                    WindowHelper.LoadingData(this, false);

                    for (int i = 0; i < 20; i++)
                    {
                        if (i < list.Count)
                        {
                            CloudLevelData ld = list[i];
                            m_friendTrans[i].gameObject.SetActive(true);
                            SocialHeadTexture headTex = m_friendTrans[i].FindComponent<SocialHeadTexture>("SocialHead");
                            // The rows skip the player's number as in the friends list, but a rank
                            // of -1 (outside the top 20) leaves no gap, so the rows read 1 to n.
                            if (i >= m_myrank - 1 && m_myrank > 0)
                            {
                                m_friendTrans[i].FindComponent<UILabel>("Rank").text = (i + 2).ToString();
                            }
                            else
                            {
                                m_friendTrans[i].FindComponent<UILabel>("Rank").text = (i + 1).ToString();
                            }

                            headTex.TryDisplayHead(ld.Head);

                            m_friendTrans[i].FindComponent<UILabel>("PlayerName").text = ld.DisplayName;
                            // World scores include the stars as Star × 10,000,000, and subtracting
                            // that gives the shown score. Score 30012345 with Star 3 shows 12345.
                            m_friendTrans[i].FindComponent<UILabel>("Score").text = (ld.Score - ld.Star * 10000000).ToString();

                            m_friendTrans[i].FindComponent<SocialHeadTexture>("SocialHead").gameObject.AddChildComponentMouseClick(()=>{
                                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(ld.UserId);
                            });
                        }
                        else
                        {
                            m_friendTrans[i].gameObject.SetActive(false);
                        }
                    }
                }, null);
        }
    }

    void RefreshMyInfo()
    {
        // Index CurStageNum - 1 is read below, so the score array must cover the stage and the
        // stage number must be positive. On either failure, m_myrank and MyInfo keep their
        // previous values.
        if (LocalUser.Current.StageScores.Length < GlobalVars.CurStageNum)
        {
            Debug.LogError("LocalUser.Current.StageScores.Length < GlobalVars.CurStageNum");
            return;
        }

        if (GlobalVars.CurStageNum <= 0)
        {
            Debug.LogError("GlobalVars.CurStageNum < 0");
            return;
        }

        int rankLargerCnt = 0;
        int totalCnt;

        if (m_displayFriend)
        {
            foreach (var friendInfo in m_listFriendData!=null?m_listFriendData:new List<CloudFriendData>())
            {
                // This counts loaded friends whose score is strictly below the local one. Ties
                // don't count, and friends whose score array is too short are skipped.
                if (friendInfo.Scores.Length >= GlobalVars.CurStageNum && friendInfo.Scores[GlobalVars.CurStageNum - 1] < LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1])
                {
                    rankLargerCnt += 1;
                }
            }
            totalCnt = m_listFriendData!=null?m_listFriendData.Count:0;

        }
        else
        {
            foreach (var worldLevelData in m_listWorldData!=null?m_listWorldData:new List<CloudLevelData>())
            {
                // The packed score is compared without its stars (as the rows show it) with the
                // player's local stage score.
                if (worldLevelData.Score - worldLevelData.Star * 10000000 < LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1])
                {

                    rankLargerCnt += 1;
                }
            }
            totalCnt = m_listWorldData!=null?m_listWorldData.Count:0;
        }

        // The rank is the entry count minus the beaten count plus one, so 10 friends with 4 beaten
        // gives 7. With none beaten it is one past the list, and in the world tab a rank above 20
        // becomes -1.
        if (rankLargerCnt > 0)
        {
            m_myrank = totalCnt - rankLargerCnt + 1;
        }
        else
        {
            m_myrank = totalCnt + 1;
            if (!m_displayFriend && m_myrank > 20)
            {
                m_myrank = -1;
            }
        }

        SocialHeadTexture headTex = m_myinfo.FindComponent<SocialHeadTexture>("SocialHead");
        m_myinfo.FindComponent<UILabel>("PlayerName").text = LocalUser.Current.GetDisplayName();

        m_myinfo.FindComponent<UILabel>("Score").text = LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1].ToString();
        headTex.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());

        // A rank of -1 shows as "--".
        m_myinfo.FindComponent<UILabel>("Rank").text = m_myrank == -1 ? "--" : m_myrank.ToString();
    }
}

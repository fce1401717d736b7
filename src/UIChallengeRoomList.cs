/*
 * Lists challenge rooms in a window, lets the player filter them by area and join one, and shows
 * the player's own room with its top three players in a header row. OnCreate sets up the item
 * template, the scaling and the click handlers once. OnShow resets the filter to Recomanded, takes
 * the room list from ChallengeManager and builds the rows through refreshData, which clones the
 * hidden template for each room that passes the filters and fills the clone with RefreshItem. A
 * row's join button runs ChangeRoom, which asks the cloud store to switch rooms, then closes this
 * window and waits for rank data before refreshing the challenge list window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Game.Logic.Scripts.Singleton;
using Assets.Game.Platform.Cloud;

public class UIChallengeRoomList : UIWindow
{
    /// <summary>
    /// Hidden template row; every listed room is a clone of it, placed under the same parent.
    /// </summary>
    GameObject m_roomItem;
    Transform m_myRoomItem;

    /// <summary>
    /// Clones made by the last refreshData; each refresh destroys them all before building new
    /// ones.
    /// </summary>
    private List<Transform> m_roomItemList = new List<Transform>();
    /// <summary>
    /// Rooms read from ChallengeManager on each OnShow; refreshData replaces this with a copy
    /// sorted by EmptyPosition, descending.
    /// </summary>
    List<CloudRoom> m_roomList;


    /// <summary>
    /// Filter last chosen by a tab; OnShow resets it to Recomanded.
    /// </summary>
    FilterType m_curFilter;

    UILabel m_noRoomLabel;
    public UIChallengeRoomList()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_curFilter = FilterType.Recomanded;
        // The template stays inactive so that only its clones are visible.
        m_roomItem = GetChildComponent<Transform>("RoomItem1").gameObject;
        m_roomItem.SetActive(false);
        
        // Shrinks the window on screens shorter than 1136; a height of 852 gives 0.75. Taller
        // screens keep scale 1, because the window is never enlarged.
        float scale = BaseApplication.BaseSingleton.Height / 1136.0f;
        if(scale < 1.0f)
        {
            mUIObject.transform.localScale = new Vector3(scale, scale, 1);
        }

        m_myRoomItem = UIToolkits.FindChild(mUIObject.transform, "RankHead");

        m_noRoomLabel = GetChildComponent<UILabel>("NoRoomLabel");
        AddChildComponentMouseClick("CloseBtn", () => HideWindow(true));

        // Each tab stores its filter and rebuilds the list. Recomanded shows every enabled room,
        // while Star1, Star2 and Star3 show areas 0, 1 and 2.
        AddChildComponentMouseClick("TargetMode0", () =>
        {
            m_curFilter = FilterType.Recomanded;
            refreshData(m_curFilter);
        });


        AddChildComponentMouseClick("TargetMode1", () =>
        {
            m_curFilter = FilterType.Star1;
            refreshData(m_curFilter);
        });

        AddChildComponentMouseClick("TargetMode2", () =>
        {
            m_curFilter = FilterType.Star2;
            refreshData(m_curFilter);
        });

        AddChildComponentMouseClick("TargetMode3", () =>
        {
            m_curFilter = FilterType.Star3;
            refreshData(m_curFilter);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_curFilter = FilterType.Recomanded;
        // SetWithoutTrigger marks the first tab without firing its handler, so the list is built
        // once, by the refreshData call below.
        UIToggle toggle = GetChildComponent<UIToggle>("TargetMode0");
        toggle.SetWithoutTrigger(true);

        m_noRoomLabel.gameObject.SetActive(false);
        // The list must be read before refreshData, which sorts and iterates it.
        m_roomList = ChallengeManager.ChallengeRooms;
        refreshData(m_curFilter);

        RefreshMyItem(m_myRoomItem);
    }

    /// <summary>
    /// Fills the header row from the player's current room ID and from the rank list held by
    /// RankManager, rather than from a CloudRoom.
    /// </summary>
    void RefreshMyItem(Transform roomTran)
    {
        UILabel roomname = roomTran.FindComponent<UILabel>("Name");
        int roomID = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;

        // IDs above 10000 are shown less 10000, so 10005 displays as 5; IDs of 10000 and below are
        // shown as they are.
        if (roomID > 10000)
            roomID -= 10000;

        roomname.text = string.Format(Localization.Get("ChallengeRoomText"), roomID);

        for (int i = 0; i < 3; ++i)
        {
            SocialHeadTexture head = roomTran.FindComponent<SocialHeadTexture>("SocialHead" + (i + 1));
            UILabel playerName = roomTran.FindComponent<UILabel>("PlayerName" + (i + 1));
            var top = RankManager.Singleton.GetRankList();
            // With fewer than three ranked entries, the remaining slots are hidden.
            if(top.Count <= i)
            {
                playerName.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
                continue;
            }
            // An entry with an empty name counts as an empty slot and is hidden. Filled slots are
            // reactivated, since an earlier show may have hidden them.
            if (top[i].ChallengeName.Equals(string.Empty) == false)
            {
                playerName.gameObject.SetActive(true);
                head.gameObject.SetActive(true);
                head.TryDisplayHead(top[i].HeadUrl);
                playerName.text = top[i].ChallengeName;
            }
            else
            {
                playerName.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Closes the open pop-up, shows the loading overlay and asks the cloud store to move the
    /// player to roomID. On success the window closes, the rank cache is cleared and the challenge
    /// list reloads its cloud data; on failure the overlay is removed and an error box is shown.
    /// </summary>
    void ChangeRoom(int roomID)
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        UILoading.ShowLoading(null, 25, null);
        CloudStore.Instance.ChangeChallengeRoom(roomID, () =>
        {
            HideWindow(true);
            RankManager.Singleton.ClearCache();

            var uiChallengeList = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
            uiChallengeList.InitCloudData();

            // Returning true ends the wait and runs the next callback; a failed rank load ends it
            // too, so the overlay goes and the list shows its own loading state.
            Timer.AddDelayFunc(() =>
            {
                if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed)
                    return true;

                if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Failed)
                    return true;

                return false;
            }, () =>
            {
                uiChallengeList.ShowWindowRefresh();
                UILoading.HideLoading(null);
            });
        },
        () =>
        {
            UILoading.HideLoading(null);

            UIMessageBox.Show(Localization.Get("TxtJoinRoomFailed"), true, null, "UIMessageTitle");
        });
    }

    /// <summary>
    /// Fills one cloned row from a room: the shown ID, a busy sprite chosen from EmptyPosition, a
    /// stars sprite chosen from Area, the join button and up to three top players.
    /// </summary>
    void RefreshItem(Transform roomTran, CloudRoom room)
    {
        UILabel roomname = roomTran.FindComponent<UILabel>("Name");
        int roomID = room.RoomId;

        if (roomID > 10000)
            roomID -= 10000;

        roomname.text = string.Format(Localization.Get("ChallengeRoomText"), roomID);

        CloudRoom curRoom = room;
        for (int i = 0; i < 3; ++i)
        {
            SocialHeadTexture head = roomTran.FindComponent<SocialHeadTexture>("SocialHead" + (i + 1));
            UILabel playerName = roomTran.FindComponent<UILabel>("PlayerName" + (i + 1));
            UIButton button = roomTran.FindComponent<UIButton>("JoinBtn");
            var sprRoomBusy = roomTran.FindComponent<UISprite>("RoomBusyStatus");
            // The sprite depends on free positions: above 500 uses -g, 201 to 500 uses -y, and 200
            // or less uses -r. For example, 350 gives -y.
            if (room.EmptyPosition > 500)
            {
                sprRoomBusy.spriteName = "WT_Room_color-g";
            }
            else if (room.EmptyPosition > 200)
            {
                sprRoomBusy.spriteName = "WT_Room_color-y";
            }
            else
            {
                sprRoomBusy.spriteName = "WT_Room_color-r";
            }

            UISprite starsSprite = roomTran.FindComponent<UISprite>("Stars");
            // An Area other than 0, 1 or 2 leaves the template's sprite in place.
            if (room.Area == 0)
            {
                starsSprite.spriteName = "WT_Room_level-1";
            }
            else if (room.Area == 1)
            {
                starsSprite.spriteName = "WT_Room_level-2";
            }
            else if (room.Area == 2)
            {
                starsSprite.spriteName = "WT_Room_level-3";
            }
            
            // If ChallengeManager reports a challenge today, joining asks for confirmation first.
            // The confirm button runs ChangeRoom, and the cancel button only closes the pop-up.
            button.gameObject.AddChildComponentMouseClick(() =>
            {
                if (ChallengeManager.HasChallengeToday())
                {
                    UIMessageBox.ShowConfirm(Localization.Get("ChangeRoomWarning"), true, () => { BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(); }, () =>
                    {
                        ChangeRoom(curRoom.RoomId);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"));
                }
                else
                {
                    ChangeRoom(curRoom.RoomId);
                }
            });

            // The room's head URL is passed with a "Head" prefix, while the header row passes
            // RankManager's URL unchanged.
            if (room.Top3[i].ChallengeName.Equals(string.Empty) == false)
            {
                head.TryDisplayHead("Head" + room.Top3[i].HeadUrl);
                playerName.text = room.Top3[i].ChallengeName;
            }
            else
            {
                playerName.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
            }

        }
    }
    /// <summary>
    /// Rebuilds the rows for a filter. It destroys the old clones, sorts the rooms so those with
    /// the most free positions come first, skips rooms that fail the checks below, and lays out the
    /// rest.
    /// </summary>
    void refreshData(FilterType filter)
    {
        for (int i = 0; i < m_roomItemList.Count; ++i)
        {
            Object.Destroy(m_roomItemList[i].gameObject);
        }

        m_roomItemList.Clear();
        {
            int index = 0;
            // A sort descending by EmptyPosition lists rooms with 600, 120 and 300 free positions
            // in the order 600, 300, 120.
            m_roomList = m_roomList.OrderByDescending(p => p.EmptyPosition).ToList();
            foreach (var room in m_roomList)
            {
                // The player's own room is skipped here because the header row shows it.
                if (room.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId)
                    continue;

                if (room.State == 0) //禁用的房间
                    continue;

                if (filter != FilterType.Recomanded)
                {
                    if (filter == FilterType.Star1 && room.Area != 0)
                        continue;

                    if (filter == FilterType.Star2 && room.Area != 1)
                        continue;

                    if (filter == FilterType.Star3 && room.Area != 2)
                        continue;
                }
                GameObject go = Object.Instantiate(m_roomItem);
                m_roomItemList.Add(go.transform);
                go.transform.parent = m_roomItem.transform.parent;
                go.transform.localScale = m_roomItem.transform.localScale;
                // Rows step 190 units down from y 313 by count of shown rows, not by list
                // position; the third shown row sits at 313 - 2 * 190 = -67.
                go.transform.localPosition = new Vector3(0, 313 - index * 190, 0);
                go.SetActive(true);
                RefreshItem(go.transform, room);
                ++index;
            }

            // The no-room label shows only when no room passed the filters.
            if(index == 0)
            {
                m_noRoomLabel.gameObject.SetActive(true);
            }
            else
            {
                m_noRoomLabel.gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Shows the signed-in player's cloud friends as tickable rows and sends the chosen ones a request.
 * OnShow copies the friend list, clones row objects from a hidden template as needed, and resets
 * all ticks. The rows are kept and reused on later shows. Clicks toggle a friend's user id in
 * m_selected, and OnSend posts one game message per selected id, closes the window and confirms
 * with a message box.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks cloud friends for help: for a heart (type 0) or to pass the current blocker (type 1). The
/// player ticks friends in the list and sends; each ticked friend gets an AskHeart or AskUnLockHelp
/// message (the help ask names the stage, GlobalVars.CurStageNum). Without a cloud login or friends
/// the list is empty and the Empty note shows.
/// </summary>
public class UIFriendsRequest : UIWindow
{
    private int m_type;
    private Transform m_itemTemplate;
    private UILabel m_titleLabel;
    private UIButton m_sendBtn;
    private readonly List<Transform> m_items = new List<Transform>();
    private readonly List<CloudFriendData> m_friends = new List<CloudFriendData>();
    private readonly HashSet<string> m_selected = new HashSet<string>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
        m_sendBtn = GetChildComponent<UIButton>("SendBtn");
        m_itemTemplate = GetChildComponent<Transform>("FriendItem");
        // The template stays hidden and serves only as the source for cloned rows.
        m_itemTemplate.gameObject.SetActive(false);
        AddChildComponentMouseClick("SendBtn", OnSend);
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    /// <summary>Opens the window for a heart ask (0) or a blocker help ask (1).</summary>
    public void ShowFriendRequestUI(int type)
    {
        m_type = type;
        var state = BaseApplication.BaseSingleton.mCurGameState;
        // Opens on top of an already open pop-up; otherwise it opens as the main pop-up.
        if (state.GetPopUpWindow() != null)
        {
            state.PopUpSubWindow(this);
        }
        else
        {
            state.PopUpWindow(this);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Any type other than 0 is treated as the unlock-help ask here and in OnSend.
        m_titleLabel.text = Localization.Get(m_type == 0 ? "UIFriendsRequestHeart" : "UIFriendsRequestUnlock");
        // Selection and friends are rebuilt on every show, so ticks from an earlier opening do not
        // carry over.
        m_selected.Clear();
        m_friends.Clear();
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrentUser.Friends != null)
        {
            m_friends.AddRange(CloudLoginManager.Instance.CurrentUser.Friends);
        }
        // Every row is hidden first, so rows left over from a longer list stay hidden.
        foreach (var item in m_items)
        {
            item.gameObject.SetActive(false);
        }
        for (int i = 0; i < m_friends.Count; i++)
        {
            // Rows are cloned only when there are more friends than rows. Example: after a first
            // show with 3 friends, a show with 5 clones rows 3 and 4.
            if (i >= m_items.Count)
            {
                var copy = UIToolkits.Instantiate(m_itemTemplate.gameObject).transform;
                // Each row sits 100 units below the template per index; row 2 is at the template's
                // y minus 200.
                copy.LocalPositionY(m_itemTemplate.localPosition.y - i * 100f);
                // The copy gives each click handler its own index, because the for-loop variable
                // is shared across iterations.
                int index = i;
                copy.gameObject.AddChildComponentMouseClick(() => OnFriendClicked(index));
                m_items.Add(copy);
            }
            var row = m_items[i];
            row.gameObject.SetActive(true);
            row.name = "FriendItem" + (i + 1);
            row.FindComponent<UILabel>("FriendName").text = m_friends[i].DisplayName;
            // Ticks are cleared because m_selected was just emptied.
            row.FindComponent<UISprite>("Check").gameObject.SetActive(false);
        }
        GetChildComponent<Transform>("Empty").gameObject.SetActive(m_friends.Count == 0);
        // Send stays disabled until at least one friend is ticked.
        m_sendBtn.isEnabled = false;
    }

    void OnFriendClicked(int index)
    {
        var id = m_friends[index].FriendUserId;
        // Remove returns false when the id was not selected, so a click adds it; otherwise the
        // click removes it.
        if (!m_selected.Remove(id))
        {
            m_selected.Add(id);
        }
        m_items[index].FindComponent<UISprite>("Check").gameObject.SetActive(m_selected.Contains(id));
        m_sendBtn.isEnabled = m_selected.Count > 0;
    }

    void OnSend()
    {
        var msgType = m_type == 0 ? KiiMsgType.AskHeart : KiiMsgType.AskUnLockHelp;
        // A heart ask carries empty data; a help ask carries the stage number as text.
        var msgData = m_type == 0 ? string.Empty : GlobalVars.CurStageNum.ToString();
        foreach (var id in m_selected)
        {
            // No completion callback is passed, so the window closes and reports sent without
            // waiting for any upload result.
            CloudStore.Instance.UploadGameMessage(id, msgType, msgData, null);
        }
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        UIMessageBox.Show(Localization.Get("UIFriendsRequestSent"), true, null, "UIMessageTitle");
    }
}

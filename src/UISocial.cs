using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The social window (the HUD's social button): the player's friends with their stage, and the
/// ways to more of them: add a friend by number or from the suggestions, invite friends of the
/// social platform (which needs the player signed in there), sign in there, or open the
/// player's own card.
/// </summary>
public class UISocial : UIWindow
{
    /// <summary>Friend rows shown at most.</summary>
    private const int MaxFriendRows = 20;

    private Transform m_friendItem;
    private UILabel m_noFriendLabel;
    private UIButton m_socialLoginBtn;
    private readonly List<Transform> m_friendRows = new List<Transform>();
    private List<CloudFriendData> m_friends = new List<CloudFriendData>();

    public UISocial()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_friendItem = GetChildComponent<Transform>("FriendItem");
        m_noFriendLabel = GetChildComponent<UILabel>("NoFriendLabel");
        m_noFriendLabel.text = Localization.Get("UISocialNoFriend");
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");

        // The template is row 0; the other rows are its copies, 110 units apart downward. The
        // copies are made before any row gets its click.
        for (int i = 0; i < MaxFriendRows; i++)
        {
            Transform row = i == 0 ? m_friendItem : UIToolkits.Instantiate(m_friendItem.gameObject).transform;
            row.LocalPositionY(m_friendItem.localPosition.y - i * 110);
            m_friendRows.Add(row);
        }
        for (int i = 0; i < MaxFriendRows; i++)
        {
            Transform row = m_friendRows[i];
            row.name = "FriendItem" + (i + 1);
            int index = i;
            UIToolkits.AddChildComponentMouseClick(row, "SocialHead", () =>
            {
                CloudFriendData friend = m_friends[index];
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(friend.FriendUserId, friend.DisplayName, friend.HeadUrl);
            });
            row.gameObject.SetActive(false);
        }

        AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        });
        AddChildComponentMouseClick("InviteBtn", () =>
        {
            State state = BaseApplication.BaseSingleton.mCurGameState;
            if (SocialLoginManager.Instance.HasLogined())
            {
                state.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIInviteFriendsPop>());
            }
            else
            {
                state.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINeedLogin>());
            }
        });
        AddChildComponentMouseClick("MyInfoBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
        });
        AddChildComponentMouseClick("SocialLoginBtn", () =>
        {
            SocialLoginManager.Instance.Login(RefreshFriends, null, -1);
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    /// <summary>Opens the window on the friend list.</summary>
    public void ShowSocialUI()
    {
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
        RefreshFriends();
    }

    private void RefreshFriends()
    {
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
        m_friends = new List<CloudFriendData>();
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            m_friends = new List<CloudFriendData>(CloudLoginManager.Instance.CurrentUser.Friends);
        }
        for (int i = 0; i < m_friendRows.Count; i++)
        {
            Transform row = m_friendRows[i];
            if (i >= m_friends.Count)
            {
                row.gameObject.SetActive(false);
                continue;
            }
            CloudFriendData friend = m_friends[i];
            row.gameObject.SetActive(true);
            UIToolkits.FindComponent<UILabel>(row, "NameLabel").text = friend.DisplayName;
            UIToolkits.FindComponent<UILabel>(row, "StageLabel").text = friend.FinishedStage.ToString();
            UIToolkits.FindComponent<SocialHeadTexture>(row, "SocialHead").TryDisplayHead(friend.HeadUrl);
        }
        m_noFriendLabel.gameObject.SetActive(m_friends.Count == 0);
    }
}

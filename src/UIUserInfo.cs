using UnityEngine;

/// <summary>
/// A player's card: name, head, number id, stage reached, stars and pet points. The player's own
/// card (no user id) has a button to change the name and head; another player's card shows what
/// the ranking gave (name and head) and, when logged in, what the cloud knows of them.
/// </summary>
public class UIUserInfo : UIWindow
{
    private UILabel m_nameLabel;
    private UILabel m_userIdLabel;
    private UILabel m_stageLabel;
    private UILabel m_starLabel;
    private UILabel m_petPointLabel;
    private SocialHeadTexture m_head;
    private UIButton m_changeNameBtn;

    /// <summary>The player shown; empty for the player's own card.</summary>
    private string m_userId = string.Empty;

    public UIUserInfo()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_nameLabel = GetChildComponent<UILabel>("NameLabel");
        m_userIdLabel = GetChildComponent<UILabel>("UserIdLabel");
        m_stageLabel = GetChildComponent<UILabel>("StageLabel");
        m_starLabel = GetChildComponent<UILabel>("StarLabel");
        m_petPointLabel = GetChildComponent<UILabel>("PetPointLabel");
        m_head = GetChildComponent<SocialHeadTexture>("SocialHead");
        m_changeNameBtn = GetChildComponent<UIButton>("ChangeNameBtn");

        AddChildComponentMouseClick("ChangeNameBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIUserInfoChangeName"), null);
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    /// <summary>
    /// Opens the card of a player: an empty user id is the player's own. It opens over the pop-up
    /// that is open (a ranking or a friend list), which stays beneath it.
    /// </summary>
    public void ShowDetailsByUserId(string userId, string name = "", string headUrl = "")
    {
        State state = BaseApplication.BaseSingleton.mCurGameState;
        UIWindow popUp = state.GetPopUpWindow();
        if (popUp != null && popUp != this)
        {
            state.PopUpSubWindow(this);
        }
        else
        {
            state.PopUpWindow(this);
        }

        bool isMe = string.IsNullOrEmpty(userId)
            || (CloudLoginManager.Instance.CurrentUser != null && userId == CloudLoginManager.Instance.CurrentUser.UserId);
        if (isMe)
        {
            ShowMyDetials();
        }
        else
        {
            ShowOtherDetails(userId, name, headUrl);
        }
    }

    /// <summary>Fills the card with the player's own data (after a change of name, head or pets).</summary>
    public void ShowMyDetials()
    {
        m_userId = string.Empty;
        m_nameLabel.text = LocalUser.Current.GetDisplayName();
        m_head.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            m_userIdLabel.text = CloudLoginManager.Instance.CurrentUser.NumberId.ToString();
        }
        else
        {
            m_userIdLabel.text = "--";
        }
        m_stageLabel.text = LocalUser.Current.StageAvailableCount.ToString();
        m_starLabel.text = LocalUser.Current.TotalStar.ToString();
        m_petPointLabel.text = LocalUser.Current.PetPoint.ToString();
        m_changeNameBtn.gameObject.SetActive(true);
    }

    private void ShowOtherDetails(string userId, string name, string headUrl)
    {
        m_userId = userId;
        m_nameLabel.text = name ?? string.Empty;
        m_head.TryDisplayHead(headUrl);
        m_userIdLabel.text = "--";
        m_stageLabel.text = "--";
        m_starLabel.text = "--";
        m_petPointLabel.text = "--";
        m_changeNameBtn.gameObject.SetActive(false);
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }
        WindowHelper.LoadingData(this, true);
        CloudStore.Instance.GetUserPublicInfo(userId, friend =>
        {
            WindowHelper.LoadingData(this, false);
            // The card may show someone else by the time the answer comes.
            if (m_userId != userId)
            {
                return;
            }
            if (!string.IsNullOrEmpty(friend.DisplayName))
            {
                m_nameLabel.text = friend.DisplayName;
            }
            if (!string.IsNullOrEmpty(friend.HeadUrl))
            {
                m_head.TryDisplayHead(friend.HeadUrl);
            }
            m_stageLabel.text = friend.FinishedStage.ToString();
        }, () =>
        {
            WindowHelper.LoadingData(this, false);
        });
    }
}

/*
 * Runs a popup where the player edits a display name and picks one of six avatar heads, then saves
 * both locally and to the cloud login service. OnCreate wires every control once: it finds the
 * name input, builds the head grid by cloning one template, and attaches the OK, cancel and
 * social-login handlers. OnShow preselects the head stored in LocalUser and fills the input from
 * the current display name, and head clicks record the choice in m_headNum. ShowChangeNameUI
 * stores a callback and a message and then pops the window up.
 */
using UnityEngine;
using BaseDefine;
using GameData;

#region 修改姓名界面
public class UIChangeName : UIWindow
{
    private UIInput m_nameTxt;
    /// <summary>
    /// Six slots, filled in OnCreate as a 2-row by 3-column grid; a slot's array position plus one
    /// is the head number saved as LocalHead.
    /// </summary>
    private UIButton[] m_heads = new UIButton[6];
    /// <summary>
    /// Selected head as a 1-based number from 1 to 6. It is set by a head click or from LocalHead
    /// in OnShow, and it is written out on OK.
    /// </summary>
    private int m_headNum;
    private UIButton m_okBt;
    private UIButton m_socialLoginBtn;
    private UILabel m_messageLabel;
    /// <summary>
    /// Set by ShowChangeNameUI; invoked and then cleared only when OK saves a name.
    /// </summary>
    private System.Action m_callback;
    #region 构造函数
    public UIChangeName()
    {

    }
    #endregion

    #region 加载创建
    public override void OnCreate()
    {
        base.OnCreate();
        m_nameTxt = GetChildComponent<UIInput>("NameTxt");
        Debug.Log("dbg--UIChangeName--Name:" + m_nameTxt.text);
        m_okBt = GetChildComponent<UIButton>("OKBtn");
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
        // Starts hidden, then RefreshLoginBtn gets the button object to update; OnShow hides it
        // again on every show.
        m_socialLoginBtn.gameObject.SetActive(false);
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
        m_socialLoginBtn.gameObject.AddChildComponentMouseClick(() =>
        {
            // After a social login completes, closes the popup and refreshes the challenge list
            // and the user-info panel, each only if it exists and is visible.
            SocialLoginManager.Instance.Login(new System.Action(
		         () =>
                 {
                     Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
                     if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible)
                     {
                         UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
                     }
                     if (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null && UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible)
                     {
                         UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
                     }
                 }), null, -1);
        });
        // Re-evaluates the OK button and the hint label on every edit of the name input.
        EventDelegate.Set(m_nameTxt.onChange, RefreshOKBtnState);
        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            string name = m_nameTxt.value;
            // Checks run in order, and the first failure returns without saving: fewer than three
            // characters, a reserved name or blocked substring (compared lowercased, so "ADMIN"
            // fails like "admin"), text equal to the localized limit hint, or only whitespace.
            if (name.Length < 3)
            {
                Debug.Log("dbg--长度小于3非法的名字");
                GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameInvalid");
                return;
            }
            if (name.ToLower() == "anonymous user" || name.ToLower() == "admin" || name.ToLower() == "administrator" || name.ToLower().Contains("fuck") || name == Localization.Get("UINameLimit"))
            {
                Debug.Log("dbg--非法的名字名字不对");
                GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameInvalid");
                return;
            }
            // Input equal to the localized invalid-name message is ignored silently, with no label
            // change.
            if (name == Localization.Get("UINameInvalid"))
            {
                Debug.Log("dbg--名字和原先相同");
                return;
            }
            // Only names of three or more characters reach this check, so it catches inputs such
            // as three spaces.
            if (name.IsNullOrWhiteSpace())//名字为空
            {
                Debug.Log("dbg--名字为空");
                return;
            }
            Debug.Log("dbg--名字不错呀");
            // Persists the name under "UserShortId" and sends it to the cloud. The chosen head is
            // then copied into LocalUser, saved and sent, and UploadUserData pushes the user data.
            DB.SetString("UserShortId", name);
            CloudLoginManager.Instance.ChangeName(name);
            // m_headNum is 1-based, so the first slot is stored as "1".
            LocalUser.Current.LocalHead = m_headNum.ToString();
            DB.SetString("LocalHead", LocalUser.Current.LocalHead);
            CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString());
            CloudLoginManager.Instance.UploadUserData(null, null);
            if (MapController.Instance != null)
            {
                MapController.Instance.RefreshMySocialHead();
            }
            // Closes the popup first, then refreshes any visible challenge list or user-info panel
            // so they show the new name and head.
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
            if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible)
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
            }
            if (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null && UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible)
            {
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
            }
            if (m_callback != null)
            {
                m_callback();
            }
            // Cleared after the call, so a later OK without a new ShowChangeNameUI invokes
            // nothing.
            m_callback = null;
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:CancelChangeName");
            }
        });
        //添加头像
        Transform head = GetChildComponent<Transform>("Head1");
        // index counts slots 0 to 5 across the two nested loops. Slot 0 reuses the existing Head1
        // object and the other five are clones of it.
        int index = 0;
        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject go;
                if (j == 0 && i == 0)
                {
                    go = head.gameObject;
                }
                else
                {
                    go = GameObject.Instantiate(head.gameObject);
                    go.transform.parent = head.parent;
                    go.transform.localScale = head.localScale;
                    go.transform.localPosition = head.localPosition;
                    // Each clone is offset 100 units right per column and 70 units down per row
                    // from Head1. For example, j=1, i=2 (slot 5) sits at x+200, y-70.
                    go.transform.LocalPositionX(head.localPosition.x + 100 * i);
                    go.transform.LocalPositionY(head.localPosition.y - 70 * j);
                }
                m_heads[index] = go.GetComponent<UIButton>();
                // Slot 0 shows sprite Head1 and slot 5 shows Head6, matching the 1-based head
                // number.
                m_heads[index].normalSprite = "Head" + (index + 1);
                m_heads[index].gameObject.AddChildComponentMouseClick(() =>
                {
                    // The handler finds its button through UIButton.current and IndexOf because
                    // index is one variable shared by all six closures. By the time any click
                    // happens, index holds 6.
                    UIButton btn = UIButton.current;
                    if (btn != null)
                    {
                        // Resets every head to enabled and unmarked, then disables only the
                        // clicked one so it shows as chosen and can't be clicked again.
                        for (int k = 0; k < m_heads.Length; k++)
                        {
                            m_heads[k].isEnabled = true;
                            m_heads[k].transform.FindComponent<UISprite>("selected").gameObject.SetActive(false);
                        }
                        btn.isEnabled = false;
                        // IndexOf returns 0 to 5 here, so m_headNum becomes 1 to 6.
                        m_headNum = System.Array.IndexOf(m_heads, btn) + 1;
                        btn.transform.FindComponent<UISprite>("selected").gameObject.SetActive(true);
                    }
                });

                index++;
            }
        }

        OnHideAllGameObj();
    }
    #endregion

    #region 检测OK按钮的状态
    /// <summary>
    /// OK is enabled only for names longer than three characters; otherwise the hint label shows
    /// the limit text. A three-character name therefore keeps OK disabled.
    /// </summary>
    private void RefreshOKBtnState()
    {
        if (m_nameTxt.value.Length > 3)
        {
            m_okBt.isEnabled = true;
            GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UIEnterName");
        }
        else
        {
            m_okBt.isEnabled = false;
            GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameLimit");
        }
    }
    #endregion

    #region 返回
    /// <summary>
    /// Closes the popup without saving and without invoking m_callback.
    /// </summary>
    public void OnBack()
    {
        Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
    }
    #endregion
    #region 隐藏
    public override void OnHide()
    {
        base.OnHide();
    }
    #endregion

    #region 显示
    public override void OnShow()
    {
        base.OnShow();
        int index = 0;
        // An empty LocalHead falls back to head 1, and that value is written back to LocalUser.
        if (LocalUser.Current.LocalHead == string.Empty)
        {
            LocalUser.Current.LocalHead = "1";
        }
        for (int i = 0; i < m_heads.Length; i++)
        {
            m_heads[i].isEnabled = true;
            // index always equals i, so slot i is marked when i+1 equals the stored head. For
            // example, LocalHead "3" marks only slot 2.
            if (index + 1 == LocalUser.Current.LocalHead.ToInt())
            {
                m_heads[i].transform.FindComponent<UISprite>("selected").gameObject.SetActive(true);
            }
            else
            {
                m_heads[i].transform.FindComponent<UISprite>("selected").gameObject.SetActive(false);
            }
            index++;
        }
        // Syncs m_headNum with the stored head, so pressing OK without clicking a head keeps the
        // current one.
        m_headNum = LocalUser.Current.LocalHead.ToInt();

        RefreshOKBtnState();
        // Fills the input with the current display name and gives it focus.
        m_nameTxt.value = LocalUser.Current.GetDisplayName();
        Debug.Log("dbg--UIChangeName--Name2：" + LocalUser.Current.GetDisplayName());
        m_nameTxt.isSelected = true;
        m_socialLoginBtn.gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Stores the callback and the message text, then opens this window as a sub-popup of the
    /// current game state.
    /// </summary>
    public void ShowChangeNameUI(string str, System.Action callback)
    {
        m_callback = callback;
        m_messageLabel.text = str;
        Match3Application.Singleton.mCurGameState.PopUpSubWindow(this);
    }

    private void OnHideAllGameObj()
    {
        // Zero scale keeps the label active but not drawn. This is called at the end of OnCreate.
        this.m_messageLabel.transform.localScale = Vector3.zero;
    }
}
#endregion

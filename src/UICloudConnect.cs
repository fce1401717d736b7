/*
 * Shows a small top-anchored indicator for cloud login and data sync, with each state drawn by its
 * own position tween. ShowWifiState plays the connecting view and ShowSyncData the saving view.
 * Login-state events from CloudLoginManager then switch to the connected or failed view, and
 * SyncEnd or SyncFailed stamp a time. OnUpdate hides the window two seconds after any positive
 * stamp, while a stamp of 0 keeps it open. Tapping the failed button shows connecting again and
 * retries auto login.
 */
using UnityEngine;
using BaseDefine;

public class UICloudConnect : UIWindow
{
    private TweenPosition m_connecting;
    private TweenPosition m_sync;
    private TweenPosition m_connected;
    private TweenPosition m_connectFailedBtn;
    /// <summary>
    /// When true, ShowWifiState returns without showing anything.
    /// </summary>
    private bool m_hasBeenSucceed = false;
    /// <summary>
    /// Time the current result appeared. A value of 0 keeps the window open; any positive value
    /// starts the two-second hide countdown in OnUpdate.
    /// </summary>
    private float m_displayTime;

    public UICloudConnect()
    { }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        if (CloudLoginManager.Instance != null)
        {
            // Subscribed only when the manager instance exists at creation.
            CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        }

        m_connecting = GetChildComponent<TweenPosition>("Connecting");
        m_sync = GetChildComponent<TweenPosition>("Syncing");
        m_connected = GetChildComponent<TweenPosition>("Connected");
        m_connectFailedBtn = GetChildComponent<TweenPosition>("ConnectFailedBtn");

        OnHideAllBtn();
        AddChildComponentMouseClick("ConnectFailedBtn", OnReconnectBtn);
        Debug.Log("dbg--UICloudConnect--OnCreate:" + m_connectFailedBtn.transform);
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        // Events that arrive while the window is hidden are ignored, so no tween starts off
        // screen.
        if (!Visible)
            return;

        if (state == KiiLoginState.LoginSuccess)
        {
            m_connecting.PlayReverse();
            m_connected.gameObject.SetActive(true);
            m_connected.PlayForward();
            m_displayTime = Timer.GetSysTimeSinceStartUp();
        }
        if (state == KiiLoginState.LoginFailed)
        {
            // The failed button appears only if the connecting view was active. The stamp is then
            // reset to 0, so the failure view stays until a retry.
            if (m_connecting.gameObject.activeSelf)
            {
                m_connecting.PlayReverse();
                m_connectFailedBtn.gameObject.SetActive(true);
                m_connectFailedBtn.PlayForward();
            }
            m_displayTime = 0;
        }
    }

    void OnReconnectBtn()
    {
        Debug.Log("dbg--UICloudConnect--OnReconnectBtn");
        ShowWifiState();
        CloudLoginManager.Instance.RetryAutoLogin();
    }
    public override void OnShow()
    {
        base.OnShow();
        m_connecting.gameObject.SetActive(false);
        m_sync.gameObject.SetActive(false);
        m_connected.gameObject.SetActive(false);
        m_connectFailedBtn.gameObject.SetActive(false);
    }
    public void ShowWifiState()
    {
        // Does nothing when offline or when m_hasBeenSucceed is true. Otherwise it shows the
        // window with only the connecting view active and clears the hide stamp.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
            return;
        if (m_hasBeenSucceed)
            return;
        ShowWindow();
        m_displayTime = 0;
        m_connecting.gameObject.SetActive(true);
        m_connecting.enabled = true;
        m_connecting.PlayForward();
        m_sync.gameObject.SetActive(false);
        m_connected.gameObject.SetActive(false);
        m_connectFailedBtn.gameObject.SetActive(false);
    }
    public void ShowSyncData()
    {
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
            return;
        ShowWindow();
        m_displayTime = 0;
        m_connecting.gameObject.SetActive(false);
        m_sync.gameObject.SetActive(true);
        // The same sprite switches to the failed image in SyncFailed.
        m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-save";
        m_sync.enabled = true;
        m_sync.PlayForward();
        m_connected.gameObject.SetActive(false);
        m_connectFailedBtn.gameObject.SetActive(false);
    }

    public void SyncFailed()
    {
        m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-savefailed";
        m_displayTime = Timer.GetSysTimeSinceStartUp();
    }
    public void SyncEnd()
    {
        m_displayTime = Timer.GetSysTimeSinceStartUp();
    }
    public override void OnUpdate()
    {
        base.OnUpdate();

        // For example, a stamp of 10.0 hides the window on the first update after 12.0.
        if (m_displayTime > 0 && Timer.GetSysTimeSinceStartUp() - m_displayTime > 2.0f)
        {
            HideWindow();
        }
    }
    /// <summary>
    /// 隐藏所有按钮
    /// </summary>
    private void OnHideAllBtn()
    {
        Debug.Log("dbg--隐藏云登录按钮");
        // Collapses the connected and failed views to zero scale once at creation; later code only
        // toggles their active state and plays position tweens.
        this.m_connected.transform.localScale = Vector3.zero;
        this.m_connectFailedBtn.transform.localScale = Vector3.zero;
    }
}

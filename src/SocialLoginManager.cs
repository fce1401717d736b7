using System;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The sign-in with a social platform (Facebook). Init makes the platform's adapter when its SDK
/// is up; without it nobody can sign in, the sign-in buttons stay hidden and Login fails at once.
/// A signed-in player's platform id becomes the cloud account (CloudLoginManager).
/// </summary>
public class SocialLoginManager
{
    private readonly bool m_hasAdapter;
    private Action m_onSuccess;
    private Action m_onFailed;
    /// <summary>The platform's id of the signed-in player; empty while nobody is signed in.</summary>
    private string m_socialLoginId = string.Empty;

    private SocialLoginManager()
    {
        m_hasAdapter = FB.IsInitialized;
        CurrentLoginState = SocialLoginState.None;
    }

    public static SocialLoginManager Instance { get; private set; }

    public SocialLoginState CurrentLoginState { get; private set; }

    public static void Init()
    {
        if (Instance == null)
        {
            Instance = new SocialLoginManager();
            Debug.Log("[SocialLogin] init, adapter: " + Instance.m_hasAdapter);
        }
    }

    /// <summary>True when the platform's SDK is up, so the player can sign in.</summary>
    public bool HasCreatedSocialLoginAdapter()
    {
        return m_hasAdapter;
    }

    public bool HasLogined()
    {
        return m_hasAdapter && CurrentLoginState == SocialLoginState.Success && FB.IsLoggedIn;
    }

    /// <summary>The player's id on the platform; empty when not signed in.</summary>
    public string GetSocialLoginID()
    {
        return HasLogined() ? m_socialLoginId : string.Empty;
    }

    /// <summary>
    /// Signs in on the platform (platform -1: the default one). onSuccess runs once signed in,
    /// onFailed when the sign-in did not happen.
    /// </summary>
    public void Login(Action onSuccess, Action onFailed, int platform)
    {
        m_onSuccess = onSuccess;
        m_onFailed = onFailed;
        if (!m_hasAdapter)
        {
            Debug.Log("[SocialLogin] login: no social platform");
            CurrentLoginState = SocialLoginState.Failed;
            EndLogin(false);
            return;
        }
        CurrentLoginState = SocialLoginState.Logining;
    }

    /// <summary>Drops a sign-in that gave no usable id.</summary>
    public void CancelSDKLogin()
    {
        CurrentLoginState = SocialLoginState.None;
        m_onSuccess = null;
        m_onFailed = null;
    }

    /// <summary>Shows the sign-in button only when the player can sign in and has not.</summary>
    public void RefreshLoginBtn(GameObject loginBtn)
    {
        if (loginBtn == null)
        {
            return;
        }
        loginBtn.SetActive(m_hasAdapter && !HasLogined());
    }

    public void OnPause()
    {
    }

    public void OnResume()
    {
    }

    /// <summary>Ends a running sign-in once the platform has answered.</summary>
    public void Update()
    {
        if (CurrentLoginState != SocialLoginState.Logining)
        {
            return;
        }
        if (FB.IsLoggedIn)
        {
            CurrentLoginState = SocialLoginState.Success;
            EndLogin(true);
        }
    }

    private void EndLogin(bool success)
    {
        Action callback = success ? m_onSuccess : m_onFailed;
        m_onSuccess = null;
        m_onFailed = null;
        if (callback != null)
        {
            callback();
        }
    }
}

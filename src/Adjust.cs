/*
 * Keeps one shared Adjust object, created by the static constructor, which on Android sets up the
 * Adjust purchase plugin and connects store purchase checks to it. onCreate must run before
 * anything else so that IAPManager.verifySuccess points at VerfyPurchase. TrackVerfyRevenue stores
 * a one-shot callback in m_callback, and VerificationInfoDelegate runs and clears it when the
 * check result comes back. TrackEvent, TrackRevenue, onPause and onResume only branch on the
 * platform.
 */
using UnityEngine;
using System;

public class Adjust
{
    /// <summary>
    /// A static constructor runs at most once, and Instance has no initializer, so the first branch
    /// always assigns Instance; the throw is reached only if Instance was already set.
    /// </summary>
    static Adjust()
    {
        if (Instance == null)
        {
            Instance = new Adjust();
        }
        else
        {
            throw new System.Exception("init adjust error!");
        }
    }
    /// <summary>
    /// 作业活动绑定实例类对象
    /// </summary>
    public static Adjust Instance;

    public void onCreate()
    {
        // On any platform other than Android, nothing is set up, so IAPManager.verifySuccess keeps
        // its previous value.
        if (Application.platform != RuntimePlatform.Android)
            return;
    
        if (_plugin != null)
            return;
		try
		{
            com.adjust.sdk.purchase.AdjustPurchase.Init();
            // This assignment is inside the same try as Init, so if Init throws the hook is never
            // installed and purchases are not routed to VerfyPurchase.
            IAPManager.verifySuccess = VerfyPurchase;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    void runOnUiThread()
    {
    }
    public void TrackEvent(string code)
    {
        if (string.IsNullOrEmpty(code))
            return;
        switch (Application.platform)
        {       
            case RuntimePlatform.Android:
                break;
            default:
                break;
        }
    }

    public void TrackRevenue(string code, float price)
    {
        if (string.IsNullOrEmpty(code))
            return;
        switch (Application.platform)
        {    
            case RuntimePlatform.Android:
              
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only the latest callback is kept, so a second call before a result arrives replaces the
    /// first. On non-Android platforms the callback is dropped and never runs.
    /// </summary>
    public void TrackVerfyRevenue(Action callback)
    {
        if (Application.platform != RuntimePlatform.Android)
            return;
        m_callback = callback;
    }
    public void onPause()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                break;
        }
    }

    public void onResume()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                break;
        }
    }



    //单例类对象
    private AndroidJavaClass _plugin;
    public void VerfyPurchase(string itemSKU, string itemToken, string developerPayload)
    {
        UnityEngine.Debug.Log("Adjust Purchase verify start");
        // The check completes asynchronously, and its outcome comes back through
        // VerificationInfoDelegate rather than as a return value.
        com.adjust.sdk.purchase.AdjustPurchase.VerifyPurchaseAndroid(itemSKU, itemToken, developerPayload,VerificationInfoDelegate , "AdjustPurchase");
    }

    System.Action m_callback;

    void VerificationInfoDelegate(com.adjust.sdk.purchase.ADJPVerificationInfo verificationInfo)
    {
        UnityEngine.Debug.Log("Verification info arrived to unity callback!");
        UnityEngine.Debug.Log("Message: " + verificationInfo.Message);
        UnityEngine.Debug.Log("Status code: " + verificationInfo.StatusCode);
        UnityEngine.Debug.Log("Verification state: " + verificationInfo.VerificationState);
        // The callback runs once, whatever VerificationState reports, and is then cleared so that
        // a later result does not fire it again.
        if(m_callback!=null)
        {
            m_callback();
            m_callback = null;
        }
    }



}

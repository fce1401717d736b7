/*
 * Acts as the single Unity-side hub for ads across several ad platforms. It tracks per-platform
 * SDK settings and, for each ad type, the list of ad ids with their load state and request time.
 * The native side reports back through InitCallback and AdCallback using pipe-separated strings.
 * These callbacks update state and fan out to the public events, retry loads after errors and run
 * one-shot callbacks. Video and interstitial shows both pass through a Java bridge that later
 * calls WatchVideoFinishCallBack, which runs the callback stored in myCallBack.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class LandeTroADS : MBSingleton<LandeTroADS>
{
    public enum AdType
    {
        Insert,
        Banner,
        Video,
        Native,
    }

    public enum AdState
    {
        None,
        Loaded,
        Click,
        Played,
        Cancel,
        Error,
        Reward,
        Requesting,
    }

    public enum AdPlatform
    {
        none,
        upltv,
        ledou,
        heyzap,
        Max,
    }

    /// <summary>
    /// One configured ad id, with its rule, its latest reported state and the time its request
    /// started.
    /// </summary>
    private class AdId
    {
        public AdsRule Rule { get; set; }
        public AdState state { get; set; }
        public DateTime requestStartTime { get; set; }
        public string id { get; set; }
    }
    /// <summary>
    /// Holds all ids of one ad type on one platform, along with the id currently requested for each
    /// type and the callbacks waiting on them.
    /// </summary>
    private class AdParameter
    {
        public AdType type { get; set; }
        public List<AdId> Ids { get; set; }
        /// <summary>
        /// An empty id means the first entry in Ids, which must exist. A non-empty id that is not
        /// in the list yields AdState.None instead of failing.
        /// </summary>
        public AdState GetState(string id = "")
        {
            if (string.IsNullOrEmpty(id))
                return Ids.FirstOrDefault().state;
            AdId adid = Ids.FirstOrDefault(p => p.id == id);
            if (adid == null)
                return AdState.None;
            return adid.state;
        }
        /// <summary>
        /// Follows the same lookup as GetState, but an unknown id yields DateTime.MinValue.
        /// </summary>
        public DateTime GetRequestTime(string id = "")
        {
            if (string.IsNullOrEmpty(id))
                return Ids.FirstOrDefault().requestStartTime;
            AdId adid = Ids.FirstOrDefault(p => p.id == id);
            if (adid == null)
                return DateTime.MinValue;
            return adid.requestStartTime;
        }
        /// <summary>
        /// If the id is unknown, the call is silently ignored. An empty id writes to the first
        /// entry.
        /// </summary>
        public void SetRequestTime(DateTime requestStartTime, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Ids.FirstOrDefault().requestStartTime = requestStartTime;
            }
            else
            {
                AdId adid = Ids.FirstOrDefault(p => p.id == id);
                if (adid != null)
                    adid.requestStartTime = requestStartTime;
            }
        }
        /// <summary>
        /// If the id is unknown, nothing changes. An empty id updates the first entry, which is
        /// what happens when a platform callback arrives without an id.
        /// </summary>
        public void SetAdState(AdState state, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Ids.FirstOrDefault().state = state;
            }
            else
            {
                AdId adid = Ids.FirstOrDefault(p => p.id == id);
                if (adid != null)
                    adid.state = state;
            }
        }
        /// <summary>
        /// 插屏错误计数
        /// </summary>
        public float errorCount { get; set; }
        /// <summary>
        /// 正在请求的插屏广告id
        /// </summary>
        public string requestingInsertId { get; set; }
        /// <summary>
        /// 当前插屏广告播放成功后的回调
        /// </summary>
        public Action insertCallback { get; set; }
        /// <summary>
        /// 当前播放的视频广告id
        /// </summary>
        public string reuqestVideoId { get; set; }
        /// <summary>
        /// 当前请求的横幅Id
        /// </summary>
        public string requestBannerId { get; set; }
        /// <summary>
        /// 当前请求的原生Id
        /// </summary>
        public string requestNativeId { get; set; }
        /// <summary>
        /// 当前播放的视频广告成功后的回调
        /// </summary>
        public Action videoCallback { get; set; }
    }
    private class SdkParameter
    {
        public AdPlatform platform { get; set; }
        public string appid { get; set; }
        public string appkey { get; set; }
        public bool hasinit { get; set; }
        public SDKRule Rule { get; set; }
    }
    public event Action<AdPlatform> OnInitSuccess;
    public event Action<AdPlatform> OnInitError;
    public event Action<AdPlatform, AdType, string> OnLoaded;
    public event Action<AdPlatform, AdType, string> OnPlayed;
    public event Action<AdPlatform, AdType, string> OnError;
    public event Action<AdPlatform, AdType, string> OnCancel;
    public event Action<AdPlatform, AdType, string> OnClick;
    public event Action<AdPlatform, AdType, string> OnReward;
    public event Action<AdPlatform, AdType, AdState, string> OnStateChange;

    List<AdPlatform> m_sdklist = new List<AdPlatform>();
    AndroidJavaClass m_plugin;
    Dictionary<AdPlatform, SdkParameter> m_sdkParameters = new Dictionary<AdPlatform, SdkParameter>();
    Dictionary<AdPlatform, Dictionary<AdType, AdParameter>> m_adParameters = new Dictionary<AdPlatform, Dictionary<AdType, AdParameter>>();
    /// <summary>
    /// Membership is checked against m_adParameters, but the value is read from m_sdkParameters, so
    /// a platform must be registered in both.
    /// </summary>
    private SdkParameter GetSDK(AdPlatform platform)
    {
        if (m_adParameters.ContainsKey(platform))
            return m_sdkParameters[platform];
        return null;
    }

    /// <summary>
    /// Expects a message of the form "platform|code|message". The platform must match an AdPlatform
    /// name exactly, or Enum.Parse throws. For example, "Max|10000|ok" marks Max as initialized and
    /// starts OnSdkInitSuccess. Codes other than 10000 and 10001 are ignored.
    /// </summary>
    void InitCallback(string result)
    {
        string[] res = result.Split('|');
        Debug.Log(result);
        AdPlatform platform = (AdPlatform)Enum.Parse(typeof(AdPlatform), res[0]);
        string code = res[1];
        string message = res[2];
        switch (code)
        {
            case "10000":
                m_sdkParameters[platform].hasinit = true;
                OnSdkInitSuccess(platform);
                break;
            case "10001":
                m_sdkParameters[platform].hasinit = false;
                OnSdkInitFailed(platform);
                break;
        }
    }
    /// <summary>
    /// Expects a message of the form "platform|type|code|id", where the type is the numeric AdType
    /// index: 0 is Insert, 1 Banner, 2 Video, 3 Native. For example, "Max|2|10002|v1" marks video
    /// id v1 on Max as Loaded. Parsing happens before the try, so a malformed message throws to the
    /// caller.
    /// </summary>
    void AdCallback(string result)
    {
        string[] res = result.Split('|');
        Debug.Log(result);
        AdPlatform platform = (AdPlatform)Enum.Parse(typeof(AdPlatform), res[0]);
        AdType adtype = (AdType)TypeExtend.ToInt(res[1]);
        string code = res[2];
        string id = res[3];
        // A missing id is only logged. Processing continues, and the state setters then fall back
        // to the first id of that type.
        if (string.IsNullOrEmpty(id))
        {
            Debug.Log("sdk " + platform + " 的" + adtype + " 消息没有传递回调id!");
        }
        try
        {
            if (m_adParameters[platform].ContainsKey(adtype))
            {
                #region 获取到ID
                // Load and error codes update state for any id. Every other code is handled only
                // when its id matches the id this class is currently requesting for that type.
                if (code.Equals("10002"))
                {
                    m_adParameters[platform][adtype].SetAdState(AdState.Loaded, id);
                    OnAdLoaded(platform, adtype, id);
                }
                else if (code.Equals("10006"))
                {
                    m_adParameters[platform][adtype].SetAdState(AdState.Error, id);
                    OnAdError(platform, adtype, id);
                }
                else
                {
                    string requestid = string.Empty;
                    if (adtype == AdType.Insert)
                        requestid = m_adParameters[platform][adtype].requestingInsertId;
                    else if (adtype == AdType.Video)
                        requestid = m_adParameters[platform][adtype].reuqestVideoId;
                    else if (adtype == AdType.Banner)
                        requestid = m_adParameters[platform][adtype].requestBannerId;
                    else if (adtype == AdType.Native)
                        requestid = m_adParameters[platform][adtype].requestNativeId;
                    // Click, play, cancel and reward messages for an id other than the current
                    // request are dropped. For example, a late 10004 from an earlier interstitial
                    // does not run the current insertCallback.
                    if (!string.IsNullOrEmpty(requestid) && requestid.Equals(id))
                    {
                        Debug.Log("requestid:" + requestid + " id:" + id);
                        switch (code)
                        {
                            case "10003":
                                OnAdClick(platform, adtype, id);
                                break;
                            case "10004":
                                OnAdPlayed(platform, adtype, id);
                                break;
                            case "10005":
                                OnAdCancel(platform, adtype, id);
                                break;
                            case "10007":
                                OnAdReward(platform, adtype, id);
                                break;
                        }
                    }
                }
                #endregion
            }
            else
            {
                // A type that was never registered for this platform is only logged, and no state
                // is kept for it.
                Debug.Log("sdk:" + platform + "自动初始化了" + adtype);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError(string.Format("sdk:{0} adtype:{1}", platform.ToString(), adtype));
        }
    }

    void OnSdkInitFailed(AdPlatform sdk)
    {
        Debug.Log(sdk + " init failed!");
        if (OnInitError != null)
            OnInitError(sdk);
    }
    /// <summary>
    /// After a successful initialization, every ad type is requested in the order banner,
    /// interstitial, native, video, and only then is OnInitSuccess raised.
    /// </summary>
    void OnSdkInitSuccess(AdPlatform sdk)
    {
        GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":InitSuccess");
        Debug.Log(sdk + " init success try load ads!");
        LoadAd(sdk, AdType.Banner);
        LoadAd(sdk, AdType.Insert);
        LoadAd(sdk, AdType.Native);
        LoadAd(sdk, AdType.Video);
        if (OnInitSuccess != null)
            OnInitSuccess(sdk);
    }
    void OnAdLoaded(AdPlatform sdk, AdType type, string id)
    {
        Debug.Log(sdk + " " + type + " loaded! " + id);
        m_adParameters[sdk][type].errorCount = 0;
        if (OnLoaded != null)
            OnLoaded(sdk, type, id);
    }
    /// <summary>
    /// The stored insertCallback runs once and is cleared before the analytics event and OnPlayed,
    /// whichever ad type reported the play.
    /// </summary>
    void OnAdPlayed(AdPlatform sdk, AdType type, string id)
    {
        if (m_adParameters[sdk][type].insertCallback != null)
        {
            m_adParameters[sdk][type].insertCallback();
            m_adParameters[sdk][type].insertCallback = null;
        }
        GA_Wrapper.AddDesignEvent(string.Format("LandeTroNewAds:{0}:Played_{1}:{2}", sdk, type, id));
        Debug.Log(sdk + " " + type + " played!" + id);
        if (OnPlayed != null)
            OnPlayed(sdk, type, id);
    }
    /// <summary>
    /// Errors trigger a reload while errorCount stays below 20. For example, the 19th error brings
    /// the count to 19 and reloads, while the 20th brings it to 20 and stops retrying until a
    /// successful load resets it to 0.
    /// </summary>
    void OnAdError(AdPlatform sdk, AdType type, string id)
    {
        GA_Wrapper.AddDesignEvent(string.Format("LandeTroNewAds:{0}:Error_{1}:{2}", sdk, type, id));
        Debug.Log(sdk + " " + type + " error!" + id);
        m_adParameters[sdk][type].errorCount += 1;
        if (m_adParameters[sdk][type].errorCount < 20)
            LoadAd(sdk, type);
        if (OnError != null)
            OnError(sdk, type, id);
    }
    void OnAdCancel(AdPlatform sdk, AdType type, string id)
    {
    }
    void OnAdClick(AdPlatform sdk, AdType type, string id)
    {
    }
    void OnAdReward(AdPlatform sdk, AdType type, string id)
    {
    }

    public bool HasInited(AdPlatform sdk)
    {
        Debug.Log("dbg--LandeTroADS--HasInited");
        return false;
    }
    AdPlatform GetPriority(AdType adtype, string id = "")
    {
        return AdPlatform.none;
    }
    void LoadAd(AdPlatform sdk, AdType adtype)
    {
    }

    public bool FindState(AdType adtype, AdState state, string id = "")
    {
        Debug.Log("dbg--LandeTroADS--FindState");
        return false;
    }
    private bool FindState(AdPlatform platform, AdType adtype, AdState state, string id = "")
    {
        Debug.Log("dbg--LandeTroADS--FindState2");
        return false;
    }
    public void Init()
    {
        Debug.Log("dbg--LandeTroADS--Init初始化广告");
    }
    public void SetAdvertisementId(AdPlatform sdk, AdType type, List<string> list, bool openRule = false)
    {
        Debug.Log("dbg--LandeTroADS--SetAdvertisementId");
    }
    public void SetAppId(AdPlatform sdk, string appId, string appkey = "", bool openRule = false)
    {
    }
    /// <summary>
    /// Both show methods follow the same path: they store the callback, register
    /// WatchVideoFinishCallBack with the Java bridge for the given id, and then notify
    /// MyAdvertisementManager.
    /// </summary>
    public void ShowInterstitialAd(string insertId = "", Action callback = null)
    {
        Debug.Log("dbg--LandeTroADS--ShowInterstitialAd--开始观看视频");
        // Overwrites any pending callback, and the default null clears it, so only the most recent
        // show's callback can run.
        myCallBack = callback;

        AndroidJavaClass bridge = new AndroidJavaClass("org.roid.sharp.ILBridge");
        // Completion is linked back to this component by the GameObject's name and the method's
        // name as strings, so renaming either one breaks that link.
        bridge.CallStatic("setVideoCompleteCallback", new object[] { gameObject.name, "WatchVideoFinishCallBack", insertId });
        // Releases the Java class reference right after the single static call.
        bridge.Dispose();

        MyAdvertisementManager.OnShowVideoAds();
    }
    public void ShowBannerAd()
    {
    }
    public void HideBannerAd()
    {
    }
    public void ShowVideoAd(string videoId = "", Action callback = null)
    {
        Debug.Log("dbg--LandeTroADS--ShowVideoAd开始观看视频");
        myCallBack = callback;
       
        AndroidJavaClass bridge = new AndroidJavaClass("org.roid.sharp.ILBridge");
        bridge.CallStatic("setVideoCompleteCallback", new object[] { gameObject.name, "WatchVideoFinishCallBack", videoId });
        bridge.Dispose();

        MyAdvertisementManager.OnShowVideoAds();
    }
    /// <returns>True当前有广告,False当前无广告</returns>
    public bool TestAD(AdPlatform platform, AdType adtype)
    {
        return false;
    }
    public void ShowNativeAd()
    {
    }
    public void HideNativeAd()
    {
    }
    public void onPause()
    {
    }
    public void onResume()
    {
    }
    public void onDestory()
    {
    }
    public void Dump()
    {
    }
    /// <summary>
    /// Searches every platform and type for the first AdId with this id and returns its rule, or
    /// null if none matches. Each key in m_sdkParameters must also be present in m_adParameters.
    /// </summary>
    public AdsRule GetAdsRule(string id)
    {
        foreach (AdPlatform platform in m_sdkParameters.Keys)
        {
            foreach (AdParameter adp in m_adParameters[platform].Values)
            {
                AdId adid = adp.Ids.FirstOrDefault(p => p.id == id);
                if (adid != null)
                {
                    return adid.Rule;
                }
            }
        }
        return null;
    }
    void Start()
    {
        Debug.Log("dbg--LandeTroADS--Start"+gameObject.name);
        // _Instance stays null until Unity calls Start on this component.
        _Instance = this;
    }
    /// <summary>
    /// Waits 1.5 seconds of real time, which Time.timeScale does not affect, and then asks the Java
    /// purchase helper to add pending purchases.
    /// </summary>
    public IEnumerator AddPurchase()
    {
        yield return new UnityEngine.WaitForSecondsRealtime(1.5f);
        Debug.Log("dbg--LandeTroADS--AddPurchase补单");
      AndroidJavaClass unity = new AndroidJavaClass("org.roid.purchase.PurchaseHelper");
       unity.CallStatic("addPurchase", new object[0] { });
    }
    public void SetAddPurchase()
    {
        StartCoroutine(AddPurchase());
    }

    /// <summary>
    /// The id argument is not checked, and myCallBack is not cleared, so the same callback runs
    /// again on each completion until the next show call replaces it.
    /// </summary>
    private void WatchVideoFinishCallBack(string id)
    {
        Debug.Log("dbg--LandeTroADS--ShowVideoAd视频观看成功后的回调");
        if (myCallBack != null)
        {
            myCallBack();
        }
       
    }



    // 声明视频完成的回调委托 
    private Action myCallBack;

    public static LandeTroADS _Instance;

}

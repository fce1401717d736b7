/*
 * Adapts the shared ad-adapter interface to LandeTroADS. Init registers each configured platform's
 * app id and its interstitial, video, native and banner ids, then starts LandeTroADS and
 * subscribes to its click and cancel events. Show requests go to LandeTroADS.ShowVideoAd or
 * ShowInterstitialAd. Readiness checks go to FindState with the Loaded state. Per-ad configuration
 * values come from the AdsRule tied to an ad id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class LandeTroAdapter : AdsAdapter
{
    public override void Init()
    {
        base.Init();


        // For each platform, the app id is set before any of its ad id lists.
        foreach (GameEnviroment.AdParameters parameter in GameEnviroment.Instance.AdsPlatform)
        {
            MBSingleton<LandeTroADS>.Instance.SetAppId(parameter.platform, parameter.appId, parameter.appKey, parameter.openRule);
            MBSingleton<LandeTroADS>.Instance.SetAdvertisementId(parameter.platform, LandeTroADS.AdType.Insert, parameter.insertIds, parameter.openRule);
            MBSingleton<LandeTroADS>.Instance.SetAdvertisementId(parameter.platform, LandeTroADS.AdType.Video, parameter.videoIds, parameter.openRule);
            MBSingleton<LandeTroADS>.Instance.SetAdvertisementId(parameter.platform, LandeTroADS.AdType.Native, parameter.naviteIds, parameter.openRule);
            MBSingleton<LandeTroADS>.Instance.SetAdvertisementId(parameter.platform, LandeTroADS.AdType.Banner, parameter.bannerIds, parameter.openRule);
        }


        MBSingleton<LandeTroADS>.Instance.Init();
        // Each call to Init adds these handlers again, so calling Init twice makes each event run
        // its handler twice.
        MBSingleton<LandeTroADS>.Instance.OnClick += Instance_OnClick;
        MBSingleton<LandeTroADS>.Instance.OnCancel += Instance_OnCancel;
    }

    /// <summary>
    /// Cancelling a video or an interstitial stores the current real time in
    /// GlobalVars.Ads.LastTime. Other ad types are ignored.
    /// </summary>
    void Instance_OnCancel(LandeTroADS.AdPlatform sdk, LandeTroADS.AdType adtype, string id)
    {
        if (adtype == LandeTroADS.AdType.Video)
        {
            GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
        }
        else if (adtype == LandeTroADS.AdType.Insert)
        {
            GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
           
        }

    }
    void Instance_OnClick(LandeTroADS.AdPlatform sdk, LandeTroADS.AdType adtype, string id)
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            if (GameEnviroment.Instance.EditorChannel == Channel.GooglePlay)
            {
                return;
            }

        }

    }

    public override void ShowVideo(Action callBack, string videoid = "")
    {
        // The base class receives the callback but not videoid, so it sees its own default id.
        base.ShowVideo(callBack);
        MBSingleton<LandeTroADS>.Instance.ShowVideoAd(videoid, callBack);
    }

    public override bool GetNativeAdLoaded()
    {
        return MBSingleton<LandeTroADS>.Instance.FindState(LandeTroADS.AdType.Native, LandeTroADS.AdState.Loaded);
    }


    public override void ShowBanner()
    {
    }



    public override bool ShowInsertAD(string id = "")
    {
        base.ShowInsertAD(id);
        // No callback is passed, so any pending myCallBack in LandeTroADS is cleared. The method
        // returns true whether or not an ad was ready.
        MBSingleton<LandeTroADS>.Instance.ShowInterstitialAd(id);
        return true;
    }

    public override void HideBanner()
    {
        base.HideBanner();

        // When the banner is held in game, the base hide still runs, but the LandeTroADS hide is
        // skipped.
        if (GameEnviroment.Instance.HoldingBannerInGame)
        {
            return;
        }

        MBSingleton<LandeTroADS>.Instance.HideBannerAd();
    }

    public override void HideNativeAD()
    {
        base.HideNativeAD();
        MBSingleton<LandeTroADS>.Instance.HideNativeAd();
    }

    public override void ShowNativeAD()
    {
    }


    public override void ShowGiftAd(System.Action callBack, string videoId = "")
    {
        base.ShowGiftAd(callBack, videoId);

        // The JellyJam skin goes through the video path, and every other skin goes through the
        // interstitial path. Both end up at the same Java bridge call.
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            MBSingleton<LandeTroADS>.Instance.ShowVideoAd(videoId, callBack);
        }
        else
        {
            MBSingleton<LandeTroADS>.Instance.ShowInterstitialAd(videoId, callBack);
        }
    }

    public override void SDKExit()
    {
        base.SDKExit();


    }



    public override bool IsInsertADReady(string id = "")
    {
        return MBSingleton<LandeTroADS>.Instance.FindState(LandeTroADS.AdType.Insert, LandeTroADS.AdState.Loaded, id);
    }


    float m_lastLoadAdsTime = 0f;

    public override bool DoIsGiftAdAvailable(string id = "")
    {
        return true;
    }
    public override bool DoCanPlayVideo(string id = "")
    {
        return MBSingleton<LandeTroADS>.Instance.FindState(LandeTroADS.AdType.Video, LandeTroADS.AdState.Loaded, id);
    }

    public bool TestAD(LandeTroADS.AdPlatform sdk, LandeTroADS.AdType adtype)
    {
        return MBSingleton<LandeTroADS>.Instance.TestAD(sdk, adtype);
    }

    /// <summary>
    /// Returns defaultValue when no rule exists for the id, when the stored value is null, or when
    /// it equals default(T). For example, with defaultValue 5, a stored int 0 still returns 5.
    /// </summary>
    public override T GetAdData<T>(string id, T defaultValue, string datakey = "")
    {
        AdsRule rule = MBSingleton<LandeTroADS>.Instance.GetAdsRule(id);
        if (rule == null)
            return defaultValue;
        T result = rule.GetData<T>(datakey);
        if (result == null)
            return defaultValue;
        if (result.Equals(default(T)))
            return defaultValue;
        return result;
    }




}

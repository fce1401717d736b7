using System;
using UnityEngine;

/// <summary>
/// The game's side of an ad network (GlobalVars.Ads): rewarded videos, gift ads, interstitials,
/// the banner and native ads. A subclass talks to one SDK and answers the Do* questions; this
/// base keeps the game's own rules on top of it: no interstitial after the remove-ads purchase,
/// and none sooner than GlobalVars.ADInterval seconds after the last ad closed (LastTime).
/// </summary>
public class AdsAdapter
{
    /// <summary>Set once ads are bought off; interstitials stop, rewarded videos stay.</summary>
    public bool HasBuyRemoveAds { get; set; }

    /// <summary>When the last ad closed, in Time.realtimeSinceStartup.</summary>
    public float LastTime { get; set; }

    /// <summary>True while the next return to the app must not bring an ad (a purchase is open).</summary>
    protected bool m_resumeAdOff;

    public virtual void Init()
    {
        Debug.Log("Ads: " + GetType().Name + " init");
    }

    /// <summary>True when a rewarded video can be played now.</summary>
    public bool CanPlayVideo(string id = "")
    {
        return DoCanPlayVideo(id);
    }

    public virtual bool DoCanPlayVideo(string id = "")
    {
        return false;
    }

    /// <summary>True when a gift ad (an ad that doubles or grants a gift) can be shown now.</summary>
    public bool IsGiftAdAvailable(string id = "")
    {
        return DoIsGiftAdAvailable(id);
    }

    public virtual bool DoIsGiftAdAvailable(string id = "")
    {
        return false;
    }

    /// <summary>Plays a rewarded video; callBack runs only when it was watched to the end.</summary>
    public virtual void ShowVideo(Action callBack, string videoid = "")
    {
        Debug.Log("Ads: show video " + videoid);
    }

    /// <summary>Shows a gift ad; callBack runs only when the ad has been watched.</summary>
    public virtual void ShowGiftAd(Action callBack, string videoId = "")
    {
        Debug.Log("Ads: show gift ad " + videoId);
    }

    /// <summary>Shows the interstitial with that id at once; true when it was asked for.</summary>
    public virtual bool ShowInsertAD(string id = "")
    {
        Debug.Log("Ads: show interstitial " + id);
        return false;
    }

    /// <summary>
    /// Shows an interstitial at a place of the game, when the rules allow one and one is ready.
    /// Without onlyShowNormalAd, a ready video stands in for a missing interstitial. True when an
    /// ad was shown.
    /// </summary>
    public bool ShowInsertAD(bool onlyShowNormalAd, string place)
    {
        if (HasBuyRemoveAds)
        {
            return false;
        }
        if (Time.realtimeSinceStartup - LastTime < GlobalVars.ADInterval)
        {
            return false;
        }
        bool shown = false;
        if (IsInsertADReady(place))
        {
            shown = ShowInsertAD(place);
        }
        else if (!onlyShowNormalAd && CanPlayVideo(place))
        {
            ShowVideo(null, place);
            shown = true;
        }
        if (shown)
        {
            LastTime = Time.realtimeSinceStartup;
        }
        return shown;
    }

    public virtual bool IsInsertADReady(string id = "")
    {
        return false;
    }

    public virtual void ShowBanner()
    {
    }

    public virtual void HideBanner()
    {
    }

    public virtual void ShowNativeAD()
    {
    }

    public virtual void HideNativeAD()
    {
    }

    public virtual bool GetNativeAdLoaded()
    {
        return false;
    }

    /// <summary>Lets the SDK close its own parts when the game exits.</summary>
    public virtual void SDKExit()
    {
    }

    /// <summary>With true, the next return to the app (from a purchase) brings no ad.</summary>
    public void SetResumeAdOff(bool off)
    {
        m_resumeAdOff = off;
    }

    /// <summary>A value the ad server set for the ad id (e.g. "number" of coins), or defaultValue.</summary>
    public virtual T GetAdData<T>(string id, T defaultValue, string datakey = "")
    {
        return defaultValue;
    }
}

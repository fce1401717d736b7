using UnityEngine;

/// <summary>
/// The channel's ad and sign-in bridge (org.roid.sharp.ILBridge on the phone): it plays the video
/// that LandeTroADS has set its finish callback for, and shows native ads at the places the game
/// offers them. isLoginSuccess is the channel's sign-in, which the cloud upload waits for.
/// </summary>
public static class MyAdvertisementManager
{
    private const string BridgeClass = "org.roid.sharp.ILBridge";

    /// <summary>True once the channel's sign-in has succeeded; until then nothing is uploaded.</summary>
    public static bool isLoginSuccess;

    /// <summary>Plays the video; the bridge answers through the callback LandeTroADS set.</summary>
    public static void OnShowVideoAds()
    {
        Debug.Log("MyAdvertisementManager: show video");
        AndroidJavaClass bridge = new AndroidJavaClass(BridgeClass);
        bridge.CallStatic("showVideo");
    }

    /// <summary>Shows a native ad at the numbered place, unless ads were bought off.</summary>
    public static void OnShowNativeAds(int place)
    {
        if (GlobalVars.Ads != null && GlobalVars.Ads.HasBuyRemoveAds)
        {
            return;
        }
        Debug.Log("MyAdvertisementManager: show native ad " + place);
        AndroidJavaClass bridge = new AndroidJavaClass(BridgeClass);
        bridge.CallStatic("showNativeAd", place);
    }
}

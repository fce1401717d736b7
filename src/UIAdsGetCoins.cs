/// <summary>
/// Offers coins for watching a rewarded video. VideoBtn stores the start time in the static
/// m_lastRewardVideoTime and then shows the video. The completion callback closes the popup, reads
/// the coin amount from the ad data under "freeCoins" and shows a message. It then adds the coins
/// and reports them to GameAnalytics, when enabled, and to TDGAVirtualCurrency. CloseBtn calls
/// ClosePopUpWindow twice.
/// </summary>
public class UIAdsGetCoins : UIWindow 
{
    public static float m_lastRewardVideoTime;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("VideoBtn", () =>
        {
            m_lastRewardVideoTime = Timer.GetSysTimeSinceStartUp();
            var ads = GlobalVars.Ads;

            ads.ShowVideo(delegate ()
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                int value = GlobalVars.Ads.GetAdData("freeCoins", 5, "number");
                UIMessageBox.Show(string.Format(Localization.Get("TxtWatchADGetCoins"), value), true);
                PaymentManager.CoinsEvent = "FreeCoins";
                PaymentManager.GetInstance().AddCoins(value);

                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetCoinsAfterUIStoreRewarded");
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", value, "Ads", "UIStoreADGetCoin");
                }
                TDGAVirtualCurrency.OnReward(value, "Ads");
            });
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
    }
    
}

/*
 * Decides, each time the map asks, which pop-up or reward to give the player. A queued window
 * comes first, one per call, when no map tutorial, map move or other pop-up is active. Otherwise
 * the gift bag check runs once per instance, pending social-login coins are granted, and the
 * parameterless CheckPopUpWindow overload runs.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class CookyMapUI : MapUI {
    /// <summary>
    /// Makes the gift bag check run only on the first call that reaches the else branch.
    /// </summary>
    bool m_checkedGiftBagPop;

    public override void CheckPopUpWindow(MapController.MoveFlow moveToType) {
        if (!GlobalVars.InMapFTUE && GlobalVars.InMapNeedPopWindowQueue.Count > 0 && moveToType == MapController.MoveFlow.None && LoginState.Instance.GetPopUpWindow() == null) {
            var window = GlobalVars.InMapNeedPopWindowQueue.Dequeue();
            LoginState.Instance.PopUpWindow(window);
        } else {
            if (!m_checkedGiftBagPop) {//legacy一开始弹礼包
                m_checkedGiftBagPop = true;
                if (FtueManager.Instance == null || !FtueManager.Instance.HasFtue()) {
                    if (LocalUser.Current.StageAvailableCount > 1) {	// 开了1关以上
                        var CouldGetFreeTime = 0;
                        // The gift bag pops only when the daily reward cannot be claimed; the out
                        // value is not used here.
                        if (!LocalUser.Current.CanGetDailyReward(out CouldGetFreeTime)) {
                            UIGift.analyticsPosition = "Login";
                            UIGift.PopGitBag(-1, false, true, true);
                        }
                    }
                }
            }

            //连接Facebook增加金币
            if (GlobalVars.GiveFacebookGold > 0) {
                // Coins are granted only once the social login adapter exists and reports Success;
                // until then GiveFacebookGold stays set and a later call tries again.
                if (SocialLoginManager.Instance.HasCreatedSocialLoginAdapter()) {
                    if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success) {
                        UnityEngine.Debug.Log("give facebook 100 gold");
                        PaymentManager.CoinsEvent = "Facebook";
                        // The amount is saved before GiveFacebookGold is zeroed so the analytics
                        // events still report it.
                        var givenGold = GlobalVars.GiveFacebookGold;
                        PaymentManager.GetInstance().AddCoins(GlobalVars.GiveFacebookGold, true);
                        // Zeroing stops the same coins being added on the next call.
                        GlobalVars.GiveFacebookGold = 0;
                        if (GameEnviroment.Instance.EnableGA) {
                            GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", givenGold, "Func", "BindToFacebook");
                            GA_Wrapper.AddDesignEvent("GetFreeCoins:Connect To Facebook", (float)givenGold);
                        }

                        TDGAVirtualCurrency.OnReward(100, "BindToFacebook");
                    }
                }
            }

            // Runs in the else branch only, so a call that dequeues a window skips it.
            CheckPopUpWindow();
        }
    }
}

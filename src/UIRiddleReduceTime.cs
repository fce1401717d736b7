/*
 * Popup for a reward box that is counting down: it shows the time left, the gold price to open the
 * box at once, and an ad button that cuts the wait. Paying gold grants the reward immediately and
 * refreshes the riddle windows; a watched ad calls ReduceTime and closes the popup once the
 * countdown reaches zero. The remaining time is read from RiddleManager every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

public class UIRiddleReduceTime : UIWindow
{
    private UIButton m_watchVideoBtn;
    private List<CloudFriendData> m_listFriendData;
    private List<GameObject> m_frientHead = new List<GameObject>();

    //类似挖宝模块，可以显示的Label时间
    private TimeNumber m_timeCountDown;
    /// <summary>
    /// Static, so every instance shares this ad placement id; OnCreate sets it only for the
    /// JellyJam skin, and otherwise it keeps its initial value.
    /// </summary>
    public static string videoId = "";
    DateTime m_end;

    public override void OnCreate()
    {
        this.m_watchVideoBtn = this.GetChildComponent<UIButton>("WatchVideoBtn");

        this.AddChildComponentMouseClick("CloseBtn", this.OnClose);
        this.AddChildComponentMouseClick("OpenImmediateBtn", this.OnOpenImmediate);
        this.AddChildComponentMouseClick("WatchVideoBtn", this.OnAskFriendHelp);

        this.m_timeCountDown = this.GetChildComponent<TimeNumber>("OpenBoxTimeTxt");

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "cdReduce";
        }
    }

    public override void OnShow()
    {
        base.OnShow(); 
        m_end = DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());

        //获取已经帮助达成条件之后的好友列表
        m_listFriendData = RiddleManager.Singleton.GetHelpedFriends();
        
        //这个帮助解锁的数量，也是已经帮助达成条件之后的好友列表的数量
        RiddleManager.Singleton.GetHelpFriendCount();


        //计算解锁时间所需的金币
        int gold = RiddleManager.Singleton.GetImmediateOpenGold();
        this.GetChildComponent<UILabel>("UnlockGoldTxt").text = gold.ToString();
        // The localized hint is a format string filled with the gold price.
        this.GetChildComponent<UILabel>("UnlockGoldHintTxt").text = string.Format(Localization.Get("UIRiddleUnlockGoldHint"), gold);
      

        //获取规则表
        RiddleManager.Singleton.GetCurrentRuleData();
        // 是否可以观看视频，成功之后减少时间，根据规则表
        m_watchVideoBtn.isEnabled = GlobalVars.Ads.IsGiftAdAvailable(videoId);

        mUIObject.transform.Find("Body/Friend/Label").GetComponent<UILabel>().text = "剩余时间";
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        m_timeCountDown.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime());
    }

    public override void OnHide()
    {
        base.OnHide();

        for (int i = 0; i < m_frientHead.Count; i++)
        {
            UnityEngine.Object.Destroy(m_frientHead[i]);
        }

        m_frientHead.Clear();
    }

    private void OnClose()
    {
        LoginState.Instance.ClosePopUpWindow(justClose: true);
    }

    private void OnOpenImmediate()
    {
        // The price is read before ConsumeCoins; a false return means no coins were spent, and
        // control falls through to the coin store below.
        int needGold = RiddleManager.Singleton.GetImmediateOpenGold();
        if (PaymentManager.GetInstance().ConsumeCoins(needGold))
        {
            //通过金币马上解锁的话，计算一下当前的奖励宝箱排序，依此计算消耗的金币数量
            //可以用来计算哪个宝箱最值得购买
            int progress = ((RiddleManager.Singleton.CurStageNum - 1) * 4);
            // The statistics index is four slots per stage plus the reward progress: stage 2 with
            // progress 1 gives (2-1)*4 + 1 = 5.
            progress += RiddleManager.Singleton.GetCurrentRewardProgress();
            LocalUser.Current.GameStatistics.OpenBoxUseGold[progress] += needGold;
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Riddle:" + PurchasedItem.Item_OpenRiddle.ToString() + "_Gold");
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins", needGold, "InRiddle", PurchasedItem.Item_OpenRiddle.ToString());
            }
            TDGAItem.OnPurchase(PurchasedItem.Item_OpenRiddle.ToString(), 1, needGold);
            // The reward is granted before the windows refresh, so UIRiddle and UIRiddleBottom
            // redraw the opened state.
            RiddleManager.Singleton.ImmediateGetReward();
            LoginState.Instance.ClosePopUpWindow(justClose: true);
            UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
            UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();

            //避免强行打开后，这个时间没有重置
            m_end = System.DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());
            // Returning here keeps the successful path from opening the store.
            return;
        }
        else
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
            }
        }

        // Reached only when the coins fall short: tags the cart with the riddle source and opens
        // the coin tab of the store.
        PaymentManager.GetInstance().CartType = "UIRiddle";
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
    }

    private void OnAskFriendHelp()
    {
        if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
        {
            // The time is reduced inside the callback passed to ShowGiftAd, not at the moment of
            // the click.
            GlobalVars.Ads.ShowGiftAd(() =>
            {
                RiddleManager.Singleton.ReduceTime(6);
             
                m_end = DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());

                // A countdown of exactly 0 closes this popup and refreshes UIRiddle; otherwise the
                // popup stays open.
                if (RiddleManager.Singleton.GetCountDownLeftTime() == 0)
                {
                    //说明已经时间到了
                    LoginState.Instance.ClosePopUpWindow(justClose: true);
                    UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
                }
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Ads:Reduce Riddle Time");
                }

            }, videoId);
        }
    }

    /// <summary>
    /// Fills one head slot. A slot with a matching friend shows that friend's picture and name,
    /// with a mark if the friend already helped in the current stage; a slot past the end of the
    /// friend list shows a blank placeholder.
    /// </summary>
    private void RefreshHead(int index)
    {
        HashSet<string> recievedHelp = RiddleManager.Singleton.GetRecievedHelpFriends(RiddleManager.Singleton.CurStageNum);

        UILabel nameLabel = UIToolkits.FindComponent<UILabel>(m_frientHead[index].transform, "NameLabel");
        SocialHeadTexture socialHead = UIToolkits.FindComponent<SocialHeadTexture>(m_frientHead[index].transform, "SocialHead");
        Transform selected = UIToolkits.FindComponent<Transform>(m_frientHead[index].transform, "Selected");

        m_frientHead[index].gameObject.SetActive(true);

        if (index < m_listFriendData.Count)
        {
            socialHead.TryDisplayHead(m_listFriendData[index].HeadUrl);
            nameLabel.text = m_listFriendData[index].DisplayName;
            selected.gameObject.SetActive(recievedHelp.Contains(m_listFriendData[index].FriendUserId));
        }
        else
        {
            ///如果没有到这个人，上去先屏蔽头像
            socialHead.BeforeLoadingImg.spriteName = "Headunset";
            socialHead.LoadingImg.gameObject.SetActive(false);

            nameLabel.text = string.Empty;
            selected.gameObject.SetActive(false);
        }
    }
}

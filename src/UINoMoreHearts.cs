/*
 * Drives the popup shown when the player is out of hearts. OnCreate finds the child widgets and
 * wires every button. The buttons spend a one- or multi-heart item, open the item purchase window
 * when that fails, open the store, or play a rewarded video. OnShow runs RefreshADBtn and then
 * RefreshHeartDisplay. OnUpdate redraws the refill countdown each frame and calls
 * RefreshHeartDisplay again only when the heart count crosses the maximum. The static
 * ClickedStageNumber links a heart purchase to the map so Play can reopen the stage, and
 * OnHideEffectPlayOver may queue a gift-bag or social-login popup after the window closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UINoMoreHearts : UIWindow
{
    #region 控件
    private UILabel m_MessageLabel;
    private UILabel m_CountDown;
    private UILabel m_CountDownShadow;
    private UILabel m_AskFriendLabel;

    private UIButton m_askfriendBtn;
    private UIButton m_watchVideoBtn;
    
    private Transform m_adBoard;
    private UIButton m_askFriendHeartBtn;

    private UISprite m_mapHeartFront;
    private UISprite m_heartLine;
    private UILabel m_heartNum;
    private UILabel m_heartNumShadow;
    private UIButton m_facebookBtn;
    private UIButton m_1HeartBtn;
    private UIButton m_5HeartBtn;
    private UIButton m_playBtn;
    private ParticleSystem m_getHeartParticle;
    private Transform m_heartRecoveringBoard;
    private Transform m_heartMaxBoard;
    /// <summary>
    /// Stage to reopen from the map when Play is pressed; -1 means none. It is set to
    /// GlobalVars.CurStageNum after a heart item is used, and RefreshHeartDisplay reads it to
    /// decide whether Play is offered outside a game.
    /// </summary>
    public static int ClickedStageNumber = -1;
    #endregion

    #region 成员变量
    /// <summary>
    /// Set by RefreshADBtn; OnShow reads it afterwards when deciding on the no-coins analytics
    /// event.
    /// </summary>
    bool m_showAD = false;
    /// <summary>
    /// Placement id passed to the ad calls; it stays empty except under the JellyJam skin, which
    /// sets it in OnCreate.
    /// </summary>
    string heartVideoId = string.Empty;
    /// <summary>
    /// Counts successful video views for the lifetime of this window object; RefreshADBtn stops
    /// offering the video once it exceeds 5.
    /// </summary>
    public int WatchVideoCount = 0;
    #endregion
    
    public override void OnCreate()
    {
        base.OnCreate();
        // Reset on creation so a stage remembered by an earlier window doesn't enable Play.
        ClickedStageNumber = -1;
        m_MessageLabel = GetChildComponent<UILabel>("MessageLabel");
        m_CountDown = GetChildComponent<UILabel>("CountLabel");
        m_CountDownShadow = GetChildComponent<UILabel>("CountLabelShadow");
        m_AskFriendLabel = GetChildComponent<UILabel>("AskFriendLabel");
        m_mapHeartFront = GetChildComponent<UISprite>("HeartFront");
        m_heartLine = GetChildComponent<UISprite>("HeartLine");
        m_heartNum = GetChildComponent<UILabel>("HeartNum");
        m_heartNumShadow = GetChildComponent<UILabel>("HeartNumShadow");
        m_facebookBtn = GetChildComponent<UIButton>("FacebookBtn");
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");
        m_playBtn = GetChildComponent<UIButton>("PlayGameBtn");
        // Hidden until RefreshADBtn decides the video offer applies.
        m_watchVideoBtn.gameObject.SetActive(false);
        // In a game, Play returns to the stage info popup. On the map it replays the click on the
        // remembered stage, and with no stage remembered it just closes the popup.
        this.AddChildComponentMouseClick("PlayGameBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.PopUpStageInfo();
            }
            else if (ClickedStageNumber > -1)
            {
                MapController.Instance.ClickStage(ClickedStageNumber);
            }
        });
        m_1HeartBtn = GetChildComponent<UIButton>("Heart1Btn");
        m_5HeartBtn = GetChildComponent<UIButton>("Heart5Btn");
        m_getHeartParticle = GetChildComponent<ParticleSystem>("HeartFullEffect");
        m_heartRecoveringBoard = GetChildComponent<Transform>("HeartRecovering");
        m_heartMaxBoard = GetChildComponent<Transform>("HeartMax");

        // Scaled to zero so the shadow labels are invisible, though OnUpdate still copies text
        // into them.
        m_heartNumShadow.transform.localScale = Vector3.zero;
        m_CountDownShadow.transform.localScale = Vector3.zero;

        // Tries to spend one one-heart item. When UseItem reports true, the heart is added and the
        // display refreshed. Otherwise the wanted item and event tags are recorded in globals and
        // the UIGetItem window opens over this one.
        AddChildComponentMouseClick("Heart1Btn", delegate()
        {
            GameUserItemManager.ItemEvent = "NoMoreHeart";
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, 1) == true)
            {
                AudioController.Play("Purchase");
                HeartManager.HeartEvent = "NoMoreHeart";
                HeartManager.AddHeart();

                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "UseItem", "AddOnHeart");
                }
                // Remembering the current stage lets RefreshHeartDisplay offer Play even on the
                // map.
                ClickedStageNumber = GlobalVars.CurStageNum;
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play();
                RefreshHeartDisplay();
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UINoMoreHeart";
                GlobalVars.UsingItem = PurchasedItem.Item_AddOneHeart;
                PaymentManager.CoinsEvent = "NoMoreHeart";
                GameUserItemManager.ItemEvent = "NoMoreHeart";
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        // Same flow as the one-heart button but with the multi-heart item and six hearts added;
        // HeartCount is captured before adding so the logged amount is a difference.
        AddChildComponentMouseClick("Heart5Btn", delegate()
        {
            GameUserItemManager.ItemEvent = "NoMoreHeart";
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Hearts, 1) == true)
            {
                AudioController.Play("Purchase");
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play();
                ClickedStageNumber = GlobalVars.CurStageNum;
                HeartManager.HeartEvent = "NoMoreHeart";
                int hearts = HeartManager.HeartCount;
                HeartManager.AddHeart(6);

                if (GameEnviroment.Instance.EnableGA)
                {
                    // The hearts the six added up to the maximum.
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", HeartManager.HeartCount - hearts, "UseItem", "Add5Heart");
                }
                RefreshHeartDisplay();
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_Hearts;
                PaymentManager.GetInstance().CartType = "UINoMoreHeart";
                PaymentManager.CoinsEvent = "NoMoreHeart";
                GameUserItemManager.ItemEvent = "NoMoreHeart";
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        m_adBoard = GetChildComponent<Transform>("AdBoard");
        m_askFriendHeartBtn = GetChildComponent<UIButton>("AskFriendHeartBtn");
        m_askFriendHeartBtn.gameObject.SetActive(false);
        m_adBoard.gameObject.SetActive(false);
       
        // Closing from inside a game sends the player back to the map; on the map the popup simply
        // closes.
        AddChildComponentMouseClick("CloseBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.BackToMap();
            }
        });
        // Opens the coin tab of the store through the Login state object when in Login, and
        // through GameState in any other state.
        AddChildComponentMouseClick("GotoStoreBtn", delegate()
        {
            PaymentManager.GetInstance().CartType = "UINoMoreHeart";
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        });
        AddChildComponentMouseClick("FacebookBtn", delegate()
        {
        });
        //设置视频奖励
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            // Only the JellyJam skin uses a named placement; other skins pass the empty id.
            heartVideoId = "freeLife";
        }
        // Only the success callback is handed to GlobalVars.Ads.ShowVideo, together with
        // heartVideoId.
        AddChildComponentMouseClick("WatchVideoBtn", delegate()
        {
            // Runs only when the ad reports success; each success counts toward the limit of five
            // views checked in RefreshADBtn, which then runs again.
            System.Action videoSuccess = delegate
            {
                WatchVideoCount++;
                string msg = string.Empty;
                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                {
                    // A full day since the stored tick earns the unlimited-heart item instead of
                    // one heart. The default of DateTime.MinValue.Ticks makes the first view
                    // qualify, because MinValue to now is far over one day. A view 10 hours after
                    // the stored tick gives 0.42 days and falls to the one-heart branch.
                    if ((DateTime.Now - new DateTime(DB.GetLong("firstViewHeartAd", DateTime.MinValue.Ticks))).TotalDays >= 1)
                    {
                        // Storing the current tick restarts the one-day window, so the next
                        // unlimited reward comes at least 24 hours later.
                        DB.SetLong("firstViewHeartAd", DateTime.Now.Ticks);
                        msg = "UIGotHeartLimit";
                        GameUserItemManager.ItemEvent = "NorMoreHeart_UnLimit";
                        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_InfiniteHeart, 1, 1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "Ads", "Limit_1_Hour");
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetLimitHeart");
                        }
                        // Flies the unlimited-heart icon from the large heart sprite.
                        HudManager.Instance.FlyItem(PurchasedItem.Item_InfiniteHeart, this.m_mapHeartFront.transform, 1,null);
                    }   
                    else
                    {
                        msg = "UIGotHeart";
                        HeartManager.HeartEvent = "NoMoreHeart";
                        HeartManager.AddHeart(1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "Ads", "Add1Heart");
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetHeart");
                        }
                    }
                }
                else
                {
                    msg = "UIGotHeart";
                    HeartManager.AddHeart(1);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "Ads", "Add1Heart");
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetHeart");
                    }
                }
                // Shows the message whose key was chosen by the branch above.
                UIMessageBox.Show(Localization.Get(msg),true, null, "UIMessageTitle");
                // The view time goes both to LocalUser and to the key LastWatchHeartVideoTickL.
                LocalUser.Current.LastWatchHeartVideoTick = DateTime.Now.Ticks;
                DB.SetLong("LastWatchHeartVideoTickL", LocalUser.Current.LastWatchHeartVideoTick);
                // Re-checks the offer against the updated heart count and WatchVideoCount.
                RefreshADBtn();
            };
            GlobalVars.Ads.ShowVideo(videoSuccess, heartVideoId);
        });
        AddChildComponentMouseClick("AskFriendHeartBtn", delegate()
        {
            UIFriendsRequest ui = UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>();
            // Opens the friend request window with argument 0.
            ui.ShowFriendRequestUI(0);
        });

        m_askfriendBtn = GetChildComponent<UIButton>("AskfriendsBtn");

        // Stretches the ad board one unit past the BaseApplication width.
        GetChildComponent<UISprite>("AdBoard").width = BaseApplication.BaseSingleton.Width+1;

    }

    //刷新心关闭显示方式
    void RefreshHeartDisplay()
    {
        // Play shows only when a level can start: the player must be in a game or have a
        // remembered stage, and hold at least one heart. Otherwise Play hides and Ask Friend shows
        // if the cloud login succeeded. When the login didn't succeed, Ask Friend keeps whatever
        // state it had.
        if ((BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game || ClickedStageNumber > -1) && HeartManager.HeartCount > 0)
        {
            m_playBtn.gameObject.SetActive(true);
            m_askFriendHeartBtn.gameObject.SetActive(false);
        }
        else
        {
            m_playBtn.gameObject.SetActive(false);
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                m_askFriendHeartBtn.gameObject.SetActive(true);
            }
        }
        // At or above MaxHeartCount the max board replaces the recovering board; OnUpdate watches
        // this board to detect crossings.
        if (HeartManager.HeartCount >= HeartManager.MaxHeartCount)
        {
            m_heartMaxBoard.gameObject.SetActive(true);
            m_heartRecoveringBoard.gameObject.SetActive(false);
        }
        else
        {
            m_heartMaxBoard.gameObject.SetActive(false);
            m_heartRecoveringBoard.gameObject.SetActive(true);
        }
        //^刷新可用道具数量...
        var label = UIToolkits.FindComponent<UILabel>(m_1HeartBtn.transform, "Label");
        // With stock, the label reads Use and the button is enabled only while hearts are below
        // max, faded to half alpha otherwise. With no stock, it reads Buy on the orange sprite,
        // and the enabled state and alpha are left as they were.
        var count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        if (count > 0)
        {
            label.text = Localization.Get("UIUse");
            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                m_1HeartBtn.normalSprite = "BtnMid1";
            }
            else
            {
                m_1HeartBtn.normalSprite = "BtnMid";
            }
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_1HeartBtn.transform, 1);
                m_1HeartBtn.enabled = true;
            }
            else
            {
                m_1HeartBtn.enabled = false;
                SetButtonAlpha(m_1HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            label.text = Localization.Get("UIBuy");
            m_1HeartBtn.normalSprite = "BtnMidOrange";
        }

        // Same rules applied to the multi-heart button and its item count.
        label = UIToolkits.FindComponent<UILabel>(m_5HeartBtn.transform, "Label");
        count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (count > 0)
        {
            label.text = Localization.Get("UIUse");
            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                m_5HeartBtn.normalSprite = "BtnMid1";
            }
            else
            {
                m_5HeartBtn.normalSprite = "BtnMid";
            }
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_5HeartBtn.transform, 1);
                m_5HeartBtn.enabled = true;
            }
            else
            {
                m_5HeartBtn.enabled = false;
                SetButtonAlpha(m_5HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            label.text = Localization.Get("UIBuy");
            m_5HeartBtn.normalSprite = "BtnMidOrange";
        }

        // Count badges show only for positive stock: 3 items shows "3", while 0 hides the badge.
        UILabel itemLabel = GetChildComponent<UILabel>("FreeItem1");
        count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        if (count > 0)
        {
            itemLabel.text = count.ToString();
            itemLabel.gameObject.SetActive(true);
        }
        else
            itemLabel.gameObject.SetActive(false);

        itemLabel = GetChildComponent<UILabel>("FreeItem5");
        count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (count > 0)
        {
            itemLabel.gameObject.SetActive(true);
            itemLabel.text = count.ToString();
        }
        else
            itemLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Gathers every UIWidget under trans into a list and sets each alpha, so icon and label fade
    /// together; 1 is opaque, 0.5 half transparent.
    /// </summary>
    void  SetButtonAlpha(Transform trans ,float alpha)
    {
        List<UIWidget> lis = new List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans,lis);
        foreach (UIWidget wig in lis)
        {
            wig.alpha = alpha;
        }
    }
    
    //刷新
	public override void OnUpdate ()
    {
        base.OnUpdate();
        // Below max, the countdown to the next heart is drawn; at max only the transition check
        // and the labels run.
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            int total = HeartManager.GetHeartInterval();
            // Seconds left are the refill interval minus the seconds since
            // HeartManager.GetHeartTime. With an interval of 1800 and 600 s elapsed, leftTime is
            // 1200, min is 20, sec is 0 and fillAmount is 600/1800 = 0.333.
            int leftTime = total - (int)(GlobalVars.TimeUtcNow - HeartManager.GetHeartTime).TotalSeconds;
            int min = leftTime / 60;
            int sec = leftTime % 60;
            m_mapHeartFront.fillAmount = (float)(total - leftTime) / total;
            if (m_heartLine.isVisible == false)
            {
                m_heartLine.gameObject.SetActive(true);
            }
            // The line rises with the fill from -72 to 72; at a fill of 0.333 it sits at -24.
            m_heartLine.LocalPositionY( Mathf.Lerp(-72, 72, m_mapHeartFront.fillAmount));

            // Mathf.Lerp clamps its factor, so X moves from 25 to 7 as fill goes from 0 to 0.13
            // and stays at 7 above that; at a fill of 0.065 it is 16.
            if (m_mapHeartFront.fillAmount < 0.31)
            {
                m_heartLine.LocalPositionX(Mathf.Lerp(25, 7, m_mapHeartFront.fillAmount / 0.13f));
            }
            else
            {
                m_heartLine.LocalPositionX(7);
            }
            // Line width grows from 0.1 to 1.4 with the fill; at 0.333 it is about 0.53.
            m_heartLine.transform.LocalScaleX(Mathf.Lerp(0.1f, 1.4f, m_mapHeartFront.fillAmount));
            // Hours are fixed at 00 and minutes and seconds are zero-padded: 1200 s gives
            // 00:20:00.
            m_CountDown.text = "00:" + min.ToString("D2") + ":" + sec.ToString("D2"); ;
            m_MessageLabel.text = string.Format(Localization.Get("NoMoreHeart"));
            
            // The refresh runs only when the board state disagrees with the count, so it happens
            // once per crossing of the maximum rather than every frame.
            if (this.m_heartMaxBoard.gameObject.activeSelf)
            {
                RefreshHeartDisplay();
            }
        }
        else if (this.m_heartMaxBoard.gameObject.activeSelf == false)
        {
            RefreshHeartDisplay();
        }
        // Copied every frame, including at max, where the countdown keeps its last text.
        m_CountDownShadow.text = m_CountDown.text;
        m_heartNum.text = HeartManager.HeartCount.ToString();
        m_heartNumShadow.text = HeartManager.HeartCount.ToString();
    }
    void RefreshADBtn()
    {
        // The offer starts off. The empty branch below is every case where it stays off: hearts
        // full, any heart item in stock, more than 400 coins, or more than 5 views.
        m_showAD = false;
        if (HeartManager.HeartCount == HeartManager.MaxHeartCount || 
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0 ||
            LocalUser.Current.Coins > 400 || WatchVideoCount > 5)
        { 

        }
        else if (GlobalVars.Ads.CanPlayVideo(heartVideoId) && LocalUser.Current.GetPayLevel() != PayLevel.Payer && HeartManager.HeartCount == 0)
        {
            // Otherwise it is offered only if an ad for heartVideoId can play, the player isn't
            // PayLevel.Payer, and the player has zero hearts.
            m_showAD = true;
        }
        if (m_showAD)
        {
            m_watchVideoBtn.gameObject.SetActive(true);
            m_adBoard.gameObject.SetActive(false);
            // On JellyJam the texts follow the same one-day test as the reward callback, so the
            // label matches what the next view grants.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                if ((DateTime.Now - new DateTime(DB.GetLong("firstViewHeartAd", DateTime.MinValue.Ticks))).TotalDays >= 1)
                {
                    this.GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick1");
                }
                else
                {
                    this.GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick");
                    this.GetChildComponent<UILabel>("VideoBtnTxt").text = Localization.Get("UIWatchAdToGetHeart");
                }
            }
        }
        else
        {
            m_watchVideoBtn.gameObject.SetActive(false);
            // Without the video, the ad board appears only when MaxHeartCount is 5.
            if (HeartManager.MaxHeartCount == 5)
            {
                m_adBoard.gameObject.SetActive(true);
            }
            else
            {
                m_adBoard.gameObject.SetActive(false);
            }
        }
        
    }
    //显示出来
	public override void OnShow()
    {
        base.OnShow();
        // Hidden on show so the particle appears only after a heart item is used.
        m_getHeartParticle.gameObject.SetActive(false);
        m_askfriendBtn.gameObject.SetActive(false);
        m_AskFriendLabel.gameObject.SetActive(false);

        // RefreshADBtn must run first because m_showAD feeds the analytics check further down.
        RefreshADBtn();
        RefreshHeartDisplay();
        if (HeartManager.HeartCount == 0)
        {
            // Statistics are counted only while GlobalVars.NoMoreHeartState is false, and the flag
            // is then set, so reopening doesn't count again. Item stock is checked before coins,
            // so a player with both counts as having items.
            if (GlobalVars.NoMoreHeartState == false)
            {
                GlobalVars.NoMoreHeartState = true;
                if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
                    GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
                {
                    LocalUser.Current.GameStatistics.NoHeartWithItemCount++;
                }
                else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
                {
                    LocalUser.Current.GameStatistics.NoHeartWithCoinsCount++;
                }
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:NoMoreHeart Pop");
            }
            // Logged only when no video is offered, coins are below the one-heart price, and both
            // item counts sum to zero.
            if (GameEnviroment.Instance.EnableGA && !m_showAD  && 
                LocalUser.Current.Coins < CapsConfig.GameItems[(int)PurchasedItem.Item_AddOneHeart].Price &&
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) + GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) == 0)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:MoreHeart Pop and No Coins and Items");
            }
        }
    }
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        // Day-of-year of the last gift-bag popup; only DayOfYear is compared, so a stored 45
        // suppresses the popup on any day 45.
        var popLifeDay = DB.GetInt("LastPopHeartPackageDay");
        // The gift bag is offered to logged-in players with more than 30 available stages, under
        // 20 coins, no hearts and no heart items, at most once per day-of-year.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
            LocalUser.Current.StageAvailableCount > 30 && LocalUser.Current.Coins < 20 && HeartManager.HeartCount == 0)
        {
            if (DateTime.Now.DayOfYear != popLifeDay &&
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) == 0 && 
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) == 0 )
            {
                UIGift.analyticsPosition = "NoMoHeart";
                // Passes 3 for players without a payment and 5 for players with one.
                if (LocalUser.Current.GameStatistics.HasPayment == false)
                {
                    UIGift.PopGitBag(3, false, true);
                }
                else
                {
                    UIGift.PopGitBag(5, false, true);
                }
                DB.SetInt("LastPopHeartPackageDay", DateTime.Now.DayOfYear);
                // Returning skips the social-login prompt below, so this method queues at most one
                // popup.
                return;
            }
        }
        // Otherwise, online players with at least 30 stages and no hearts, whose social login is
        // None or Failed, get UIFacebookPop queued for the map.
        if (GameEnviroment.Instance.OffLineMode == false && LocalUser.Current.StageAvailableCount >= 30 && HeartManager.HeartCount == 0 &&
            SocialLoginManager.Instance.HasCreatedSocialLoginAdapter() &&
            CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.None ||
            SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Failed)
            {
                GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIFacebookPop>());
            }
        }
    }
}

/*
 * Presents a map blocker and its ways past it: enough friends agreeing to help, an owned unlock
 * item or its coin price, or a direct unlock button. RefreshBlocker runs on each show and fills
 * the star and price labels. When online and logged in, it also gathers the friends' agree
 * messages for the current stage into m_listmsg and fills up to three friend heads. The Ask button
 * and UnlockLevelAndGoToMap both read m_listmsg, so they see the last refresh. Every successful
 * path ends in UnlockLevelAndGoToMap, which unlocks the map, marks the agree messages read,
 * uploads user data and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIBlocker : UIWindow
{
    private UILabel m_leftStar;
    private UILabel m_goldCost;
    private UILabel m_starCount;
    private UILabel m_dialogContent;
    private UILabel m_askLabel;
    private UIButton m_askbtn;
    /// <summary>
    /// Three fixed slots, bound to Head1 to Head3 in OnCreate.
    /// </summary>
    private Transform[] m_socialHeads = new Transform[3];
    /// <summary>
    /// Friends' agree-to-help messages for the current stage. It starts empty and is replaced by
    /// RefreshBlocker when logged in.
    /// </summary>
    private List<CloudMessageData> m_listmsg;

    private NumberDrawer m_goldCostNumber;

    private UISprite m_dialogImg;

    private Transform m_body;
    private Transform m_socialTrans;
    public override void OnCreate()
    {
        base.OnCreate();

        m_body = GetChildComponent<Transform>("StageBoard");
        m_body.gameObject.SetActive(true);
        for (int i = 0; i < 3; i++)
        {
            m_socialHeads[i] = m_body.FindComponent<Transform>("Head" + (i + 1));
        }
        m_leftStar = m_body.FindComponent<UILabel>("CollectLeftLabel");
        m_goldCost = m_body.FindComponent<UILabel>("CostGoldLabel");
        m_goldCostNumber = m_body.FindComponent<NumberDrawer>("GoldCost");
        m_starCount = m_body.FindComponent<UILabel>("StarCountLabel");
        m_askLabel = m_body.FindComponent<UILabel>("AskBtnLabel");
        m_askbtn = m_body.FindComponent<UIButton>("AskBtn");
        m_listmsg = new List<CloudMessageData>();

        m_dialogContent = this.GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = this.GetChildComponent<UISprite>("DialogImg");

        m_socialTrans = GetChildComponent<Transform>("HeadTrans");
        AddChildComponentMouseClick("CollectMoreStar", () =>
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetMoreStar>());
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
        UIToolkits.AddChildComponentMouseClick(m_body, "AskBtn", () =>
        {
            // Fewer agree messages than the blocker's UnLockUser opens the friend request UI.
            // Otherwise this same button unlocks, which matches the UnLockLevel label set in
            // RefreshBlocker.
            if (m_listmsg.Count < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser)
            {
                UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>().ShowFriendRequestUI(1);
            }
            else
            {
                UnlockLevelAndGoToMap();
            }
        });

        UIToolkits.AddChildComponentMouseClick(m_body, "BuyBtn", () =>
        {
            GameUserItemManager.ItemEvent = "UnLockBlock";

            // An owned unlock item is consumed first, and coins are considered only when UseItem
            // reports failure.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_UnlockLevel, 1))
            {
                UnlockLevelAndGoToMap();
            }
            else
            {
                int price = CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel);
                // Coins are charged only if the balance covers the price. For example, a price of
                // 30 with 25 coins opens the coin store, tagged through CartType, and nothing
                // unlocks.
                if (LocalUser.Current.Coins >= price)
                {
                    PaymentManager.CoinsEvent = "MapGuide";
                    PaymentManager.GetInstance().ConsumeCoins(price);

                    if (GlobalVars.UseSFX)
                    {
                        AudioController.Play("Purchase");
                    }

                    PurchasedItem purchaseItem = PurchasedItem.ItemPreGame_UnlockLevel;

                    // The coin buy is logged as a purchase of the unlock item followed at once by
                    // its use.
                    TDGAItem.OnPurchase(purchaseItem.ToString(), 1, price);
                    TDGAItem.OnUse(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1);

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", (float)price, "Func", "UnlockBlocker");
                    }

                    UnlockLevelAndGoToMap();
                }
                else
                {
                    PaymentManager.GetInstance().CartType = "UIBlocker";
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
            }
        });

        UIToolkits.AddChildComponentMouseClick(m_body, "UnlockBtn", () =>
        {
            UnlockLevelAndGoToMap();
        });
    }

    private void UnlockLevelAndGoToMap()
    {
        //upgrade user level..
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }

        // When the unlock starts a new area, the area tip flag is set and stored through DB.
        if (MapController.Instance.IsAreaFirstStage())
        {
            GlobalVars.NeedPlayArearTip = 1;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
        }

        MapController.Instance.UnlockBlocker();
        MapController.Instance.RefreshPortals();
        CloudLoginManager.Instance.UploadUserData(null, null);
        // Each counted agree message is marked read with no callbacks, between the two user data
        // uploads.
        foreach (CloudMessageData data in m_listmsg)
        {
            data.Read(null, null);
        }
        CloudLoginManager.Instance.UploadUserData(null, null);
        LoginState.Instance.ClosePopUpWindow(true, false);
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshBlocker();
    }

    public void RefreshBlocker()
    {
        int totalStar = LocalUser.Current.TotalStar;
        m_leftStar.text = string.Format((Localization.Get("UIUnlockCollectStars")), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar);
        m_goldCost.text = string.Format((Localization.Get("UIUnlockCostGold")), CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_goldCostNumber.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_starCount.text = totalStar + "/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;

        // The friend-unlock section is hidden offline, and the method returns before the login
        // check, which leaves the heads and m_listmsg as they were.
        GetChildComponent<Transform>("UnLockForFacebook").gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        if (GameEnviroment.Instance.OffLineMode)
        {
            return;
        }

        // The loading indicator is turned off again only inside the logged-in branch below.
        WindowHelper.LoadingData(this, true);
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            WindowHelper.LoadingData(this, false);
            m_socialTrans.gameObject.SetActive(true);
            int unlockUserCount = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser;
            m_askbtn.gameObject.SetActive(true);
            m_askbtn.isEnabled = true;
            // Only AgreeUnLockHelp messages whose data equals the current stage number as text
            // count toward the unlock.
            m_listmsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType == KiiMsgType.AgreeUnLockHelp && p.MsgData == GlobalVars.CurStageNum.ToString()).ToList();
            if (m_listmsg.Count >= unlockUserCount)
            {
                m_askLabel.text = Localization.Get("UnLockLevel");
            }
            else
            {
                m_askLabel.text = Localization.Get("UnLockAsk");
            }
            for (int i = 0; i < 3; i++)
            {
                Transform head = m_socialHeads[i];
                UILabel userName = head.FindComponent<UILabel>("UserName");
                UISprite status = head.FindComponent<UISprite>("State");
                // Name and state start hidden on each head and are shown only for slots that have
                // an agree message.
                status.gameObject.SetActive(false);
                userName.gameObject.SetActive(false);
                UIButton button = m_socialHeads[i].GetComponent<UIButton>();
                SocialHeadTexture headTexture = head.GetComponent<SocialHeadTexture>();
                // Only the first UnLockUser heads are used, with unlockUserCount assumed to be 3 or less.
                // The row shifts 75 for each unused slot, for example 75 for unlockUserCount = 2.
                if (i < unlockUserCount)
                {
                    m_socialHeads[i].gameObject.SetActive(true);
                    m_socialTrans.LocalPositionX((3 - unlockUserCount) * 75);
                    // The first m_listmsg.Count used slots show the helping friends in message
                    // order. The remaining used slots hide the image and disable the button.
                    if (m_listmsg.Count > i)
                    {
                        CloudFriendData friend = CloudStore.Instance.GetFriend(m_listmsg[i].FromUserId);
                        headTexture.TryDisplayHead(friend.HeadUrl);
                        status.gameObject.SetActive(true);
                        userName.gameObject.SetActive(true);
                        userName.text = friend.DisplayName;
                        button.isEnabled = true;
                    }
                    else
                    {
                        headTexture.HideImg();
                        button.isEnabled = false;
                    }
                }
                else
                {
                    // Slots beyond the blocker's UnLockUser are hidden.
                    m_socialHeads[i].gameObject.SetActive(false);
                }
            }
        }

    }
}

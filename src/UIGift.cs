/*
 * Shows one gift bag offer in a pop-up window and decides which bag to offer. The static PopGitBag
 * checks game settings, stage progress, a chance of an ad instead, and stored timed-bag state. It
 * then picks a bag by explicit id, by a timed offer, or from the configured list within a price
 * band set by the player's purchase history. It writes the bag id into the shared UIGift window's
 * m_BagId and pops that window, or UIGiftTime for timed bags. OnShow and OnConfirm look the bag up
 * again by that id, and OnBack runs and clears the static m_callback when the window closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Happy.UI;
using System;
using GameAnalyticsSDK.Wrapper;
using EventHunterClient;

public class UIGift : UIWindow
{
    Transform m_rewardBoard;
    Transform m_rewardBoard2;
    UILabel m_priceOld;
    UILabel m_priceNow;
    UILabel m_priceSale;
    UILabel m_titletxt;
    UISprite m_title;
    UISprite m_limitImg;
    UISprite m_bg;
    UILabel m_okText;
    Transform m_limitTrans1;
    Transform m_limitTrans2;
    Transform m_noAds;
    /// <summary>
    /// Shared by every UIGift instance; PopGitBag uses it only to pick a random bag from the
    /// candidate list.
    /// </summary>
    static System.Random m_seed = new System.Random();
    /// <summary>
    /// PopGitBag must set this before the window is shown, because OnShow and OnConfirm both look
    /// the bag up by it.
    /// </summary>
    int m_BagId = 0;
    bool m_isPop = true;
    /// <summary>
    /// OnShow records this time, and OnHide compares against it to detect a close within two
    /// seconds.
    /// </summary>
    float m_showTime = 0f;

    /// <summary>
    /// OnBack clears this to an empty string.
    /// </summary>
    public static string analyticsPosition;
    #region Overrides
    public override void OnCreate()
    {
        base.OnCreate();
        m_title = GetChildComponent<UISprite>("Title");
        m_limitImg = GetChildComponent<UISprite>("BuyLimit");
        m_bg = GetChildComponent<UISprite>("BG");
        m_noAds = GetChildComponent<Transform>("AdsBoard");
        m_rewardBoard = GetChildComponent<Transform>("RewardBoard");
        m_rewardBoard2 = GetChildComponent<Transform>("RewardBoard2");
        m_priceNow = GetChildComponent<UILabel>("PriceNow");
        m_priceOld = GetChildComponent<UILabel>("PriceOld");
        m_priceSale = GetChildComponent<UILabel>("PriceSale");
        m_limitTrans1 = GetChildComponent<Transform>("LimitImg");
        m_limitTrans2 = GetChildComponent<Transform>("TopRight");
        m_titletxt = GetChildComponent<UILabel>("TitleTxt");
        m_okText = this.GetChildComponent<UILabel>("OKText");
        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
        AddChildComponentMouseClick("CancelBtn", OnBack);
        // Only screens shorter than 1136 shrink the window, and they shrink it uniformly. For
        // example, a height of 852 gives a scale of 0.75, while taller screens keep the authored
        // scale.
        float scaleRate = BaseApplication.BaseSingleton.Height / 1136f;
        if (scaleRate < 1)
        {
            mUIObject.transform.localScale = new Vector3(scaleRate, scaleRate, scaleRate);
        }
    }

    /// <summary>
    /// Static, so it is shared across pops and across windows. It is passed to UIStore.BuyGiftBag
    /// on purchase, and OnBack invokes it once and then clears it.
    /// </summary>
    public static Action m_callback = null;

    public void OnBack()
    {
        // The callback is cleared after running, so it fires at most once per assignment.
        if (m_callback != null)
            m_callback();
        m_callback = null;
        analyticsPosition = string.Empty;
        // The pop-up is closed only when this window is the current one; otherwise only the
        // callback and analytics state are reset.
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // OnShow assumes m_BagId names a configured bag, since bag is dereferenced straight away.
        GiftBag bag = CapsConfig.GiftBags.Find(p => p.Id == m_BagId);
        m_titletxt.text = bag.Name;
        // Type 2 bags are the limited ones, whose BuyCount PopGitBag checks, so only they show the
        // limit markers.
        m_limitTrans1.gameObject.SetActive(bag.type == 2);
        m_limitTrans2.gameObject.SetActive(bag.type == 2);
        m_showTime = Timer.GetSysTimeSinceStartUp();
        m_noAds.gameObject.SetActive(false);
        // The no-ads board shows when the remove-ads threshold is above 0.1 and the bag's pay
        // price reaches it. For example, with a threshold of 4.99, a bag at 9.99 shows it. Bag 12
        // also shows it regardless of price, and neither case applies once remove-ads has been
        // bought.
        if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f && bag.PayPrice >= GameEnviroment.Instance.PurchaseRemoveAds && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            m_noAds.gameObject.SetActive(true);
        }
        else if (bag.Id == 12 && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            m_noAds.gameObject.SetActive(true);
        }
        Transform rewardBoard;
        // Bags with up to four rewards use the second board and those with five or more use the
        // first; only the chosen board is active.
        if (bag.Rewards.Items.Count <= 4)
        {
            rewardBoard = m_rewardBoard2;
            m_rewardBoard.gameObject.SetActive(false);
            m_rewardBoard2.gameObject.SetActive(true);
        }
        else
        {
            rewardBoard = m_rewardBoard;
            m_rewardBoard.gameObject.SetActive(true);
            m_rewardBoard2.gameObject.SetActive(false);
        }

        m_priceNow.text = string.Format(Localization.Get("PriceFormat"), bag.PayPrice);
        m_priceOld.text = Localization.Get("UIGiftOriginPrice") + "" + string.Format(Localization.Get("PriceFormat"), bag.Price);
        // Shows the discount as a whole percentage. For example, Price 10 and PayPrice 7 give (10
        // − 7) / 10 = 0.3, shown as 30%.
        m_priceSale.text = ((bag.Price - bag.PayPrice) / bag.Price).ToString("P0");
        // The store's own price string is preferred, and the formatted PayPrice is used only when
        // the payment manager has no entry for PayIndex.
        if (PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex) != null)
        {
            m_okText.text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
        }
        else
        {
            m_okText.text = string.Format(Localization.Get("PriceFormat"), bag.PayPrice);
        }


        // The slots are named RewardItem1 to RewardItem6; slots beyond the bag's reward count are
        // hidden.
        for (int i = 0; i < 6; ++i)
        {
            Transform item = rewardBoard.Find("RewardItem" + (i + 1));
            if (i < bag.Rewards.Items.Count)
            {
                item.gameObject.SetActive(true);
                UISprite icon = item.FindChild("RewardIcon").GetComponent<UISprite>();
                // Gold and PetPoint use fixed sprites and items use their item id as the sprite
                // name. Any other reward type keeps whatever sprite the slot already had.
                switch (bag.Rewards.Items[i].Type)
                {
                    case GameRewardType.Gold:
                        icon.spriteName = "BoxGold";
                        break;
                    case GameRewardType.PetPoint:
                        icon.spriteName = "BoxPetPoint";
                        break;
                    case GameRewardType.Item:
                        icon.spriteName = bag.Rewards.Items[i].ItemId.ToString();
                        break;
                }
                item.FindChild("Num").GetComponent<UILabel>().text = "x" + bag.Rewards.Items[i].Value;
                // Rewards with a positive TimeLimit get a time marker.
                item.Find("LimitTimeImg").gameObject.SetActive(bag.Rewards.Items[i].TimeLimit > 0);
            }
            else if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        m_isPop = true;
        // Closing within two seconds of OnShow lowers or raises the pay score by the
        // CloseGiftIn2Sec amount.
        if(Timer.GetSysTimeSinceStartUp() - m_showTime < 2f)
        {
            LocalUser.Current.ChangePayScore(PayScores.CloseGiftIn2Sec);
        }
    }

    void OnConfirm()
    {
        // The bag is looked up again by m_BagId, and nothing happens if no bag matches.
        GiftBag bag = CapsConfig.GiftBags.Find(p => p.Id == m_BagId);

        if (bag != null)
        {
            if (bag.PayType == 0)
            {
                // PayType 0 bags are paid in coins, which the store's BuyGiftBag charges; if coins
                // are short the coin store opens instead.
                if (LocalUser.Current.Coins >= bag.Price)
                {
                    BuyGiftBag(bag);
                }
                else
                {
                    PaymentManager.GetInstance().CartType = "UIGift";
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
            else
            {
                BuyGiftBag(bag);
            }
        }
    }

    void BuyGiftBag(GiftBag bag)
    {
        // The analytics event carries the pay price as its value. CartType is set to "UIGift"
        // before the store call, as in the coin-shortfall path.
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("GiftBag:TryToBuy_" + bag.Name, bag.PayPrice);
        }
        PaymentManager.GetInstance().CartType = "UIGift";
        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(bag.Id, m_callback);
    }

    #endregion
    #region Static

    public static bool IsLimitGiftBagAvailable()
    {
        return false;
    }

    /// <summary>
    /// For non-payers past 40 stages, half the time (NextDouble above 0.5) an interstitial is tried
    /// instead of a gift. It returns true whenever that roll passes, even if no ad is shown, so the
    /// caller skips the gift. The JellyJam skin passes the "discount" ad position.
    /// </summary>
    static bool PopAds()
    {
        if (LocalUser.Current.GetPayLevel() == PayLevel.NonPayer && LocalUser.Current.StageAvailableCount > 40 && GlobalVars.Seed.NextDouble() > 0.5)
        {
            string position = string.Empty;
            if(GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                position = "discount";
            }
            if (!GlobalVars.Ads.HasBuyRemoveAds && GlobalVars.Ads.ShowInsertAD(true, position))
            {
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddDesignEvent("Ads:GiftBag Replace");
            }

            return true;
        }
        return false;
    }
    /// <summary>
    /// Set once a timed bag window has been popped. After that, PopGitBag only continues when no UI
    /// button is current or the current button is GiftBagBtn.
    /// </summary>
    static bool m_hasPopTimeBag = false;

    /// <summary>
    /// Returns true only when a gift window was shown or queued. bagId requests a specific bag,
    /// bLimit draws from limited bags, bRandom chooses between a random pick and the first
    /// candidate, and bPopAD allows PopAds to take over.
    /// </summary>
    public static bool PopGitBag(int bagId = -1, bool bLimit = false, bool bRandom = true, bool bPopAD = true )
    {
        if(!GameEnviroment.Instance.OpenGift)
        {
            return false;
        }

        if (LocalUser.Current.StageAvailableCount < CustomConfig.OpenGiftStage)
            return false;
        if (bPopAD && PopAds())
            return false;
        System.DateTime theTime;
        bool isFestivailTime = GlobalVars.IsFestival(out theTime);
        // Outside a festival, a player with more than 100 coins and no stored timed bag gets no
        // offer.
        if (!isFestivailTime && LocalUser.Current.Coins > 100 && DB.GetInt("TimeBag", -1) == -1)
        {
            return false;
        }
        if (m_hasPopTimeBag && UIButton.current != null && UIButton.current.name != "GiftBagBtn")
            return false;
        bool offerTimeBag = false;
        // A stored timed bag id replaces the bagId argument; the argument is used only when
        // nothing is stored.
        bagId = DB.GetInt("TimeBag", bagId);
        // Timed offers are considered only for these two skins.
        if (GameEnviroment.Instance.CurSkin == SkinName.Match3 || GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
        {
            bool PopGiftByTime = false;
            DateTime popDate = new System.DateTime(DB.GetLong("PopTimeBagDate", 0));
            if (isFestivailTime)
            {
                // During a festival, a timed bag is due if the last one popped before the festival
                // time or more than three days ago.
                PopGiftByTime = popDate < theTime ? true : (GlobalVars.TimeNow - popDate).TotalDays > 3 ? true : false;
            }
            else if (PaymentManager.PurchaseInTotal > 0)
            {
                // For players who have paid before, a timed bag is due after more than three days
                // since the last one and more than 36 hours since LowCoinsTime. When LowCoinsTime
                // was never saved it defaults to now, giving 0 hours and so no offer.
                PopGiftByTime = (GlobalVars.TimeNow - new System.DateTime(DB.GetLong("PopTimeBagDate", 0))).TotalDays > 3 && (GlobalVars.TimeNow - new System.DateTime(DB.GetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks))).TotalHours > 36;
            }
            // The timed offer applies only when no bag id was requested or stored.
            if (PopGiftByTime && bagId == -1)
            {
                offerTimeBag = true;
            }
        }

        GiftBag bag = null;
        List<GiftBag> bags = new List<GiftBag>();
        if (bagId > -1)
        {
            bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == bagId);
            if (bag == null)
            {
                Debug.LogError("bagid " + bagId + " not found!please check config!");
                return false;
            }
            if (bag.type == 2)
            {
                // A limited bag already bought BuyCount times is dropped, so the selection below
                // picks a different one.
                if (LocalUser.Current.HasBuyGiftBags[bagId] >= bag.BuyCount)
                    bag = null;
            }
        }
        // Sets the price band, with exclusive bounds. Non-payers get bags under 5. Payers with a
        // maximum purchase below 1 get bags above 1. Others get bags above their maximum minus
        // 0.1; for example, 4.99 gives bags above 4.89 and below 999.
        float minPrice = 0f;
        float maxPrice = 999f;
        if (!LocalUser.Current.GameStatistics.HasPayment)
        {
            maxPrice = 5f;
        }
        else if (LocalUser.Current.GameStatistics.MaxPurchase < 1f)
        {
            minPrice = 1f;
        }
        else
        {
            minPrice = LocalUser.Current.GameStatistics.MaxPurchase - 0.1f;
        }

        if (bag == null)
        {
            if (offerTimeBag)
            {
                // A maximum purchase of 0.99 or less gives bag 13, exactly 4.99 or 9.99 gives bag
                // 14, and anything else gives bag 15. If that bag is missing, the empty candidate
                // list below leads to returning false.
                if (LocalUser.Current.GameStatistics.MaxPurchase <= 0.99f)
                {
                    bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 13);
                }
                else if (LocalUser.Current.GameStatistics.MaxPurchase == 4.99f || LocalUser.Current.GameStatistics.MaxPurchase == 9.99f)
                {
                    bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 14);
                }
                else
                {
                    bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 15);
                }
                if (bag != null)
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("GiftBag:LimitStart_" + bag.Name);
                    }
                    UIGiftTime.m_flyTime = true;
                    UIGiftTime.timeBag = bag;
                    // These stored values feed the TimeBag and PopTimeBagDate reads above on later
                    // calls; the offer expires one day from now.
                    DB.SetInt("TimeBag", bag.Id);
                    DB.SetLong("TimeBagExpireDate", GlobalVars.TimeNow.AddDays(1).Ticks);
                    DB.SetLong("PopTimeBagDate", GlobalVars.TimeNow.Ticks);
                    m_hasPopTimeBag = true;
                    // In the map flow the window is queued through SetPopWindowInMap; elsewhere it
                    // pops straight away as a sub-window.
                    if (GlobalVars.CurAppFlow == TAppFlow.Map)
                    {
                        GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
                    }
                    else
                    {
                        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
                    }
                    return true;
                }
            }
            else if (bLimit)
            {

                // Limited candidates must be type 2, not sold out and inside the band. They are
                // sorted by price, so with bRandom false the cheapest one is chosen.
                bags = CapsConfig.GiftBags.Where(p => p.type == 2 && LocalUser.Current.HasBuyGiftBags[p.Id] < p.BuyCount && p.PayPrice > minPrice && p.PayPrice < maxPrice).OrderBy(p => p.PayPrice).ToList();
            }
            else
            {
                // Regular candidates keep config order, so with bRandom false the first configured
                // match is chosen.
                bags = CapsConfig.GiftBags.Where(p => p.type == 0 && p.PayPrice > minPrice && p.PayPrice < maxPrice).ToList();
            }
            if (bags.Count > 0)
            {
                if (bRandom)
                {
                    bag = bags[m_seed.Next(0, bags.Count)];
                }
                else
                {
                    bag = bags[0];
                }
            }
        }
        if (bag == null)
        {
            return false;
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("GiftBag:ShowGift_" + bag.Name);
        }

        // A type 1 bag reached by id opens UIGiftTime without writing the timed-bag records to DB.
        if (bag.type == 1)
        {
            m_hasPopTimeBag = true;
            UIGiftTime.timeBag = bag;
            if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
            }
            else
            {
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
            }
        }
        else
        {
            UIGift gift = UIWindowManager.Singleton.GetUIWindow<UIGift>();
            // The window instance is shared, so the id must be set before it is shown for OnShow
            // to read the right bag.
            gift.m_BagId = bag.Id;
            if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                GlobalVars.SetPopWindowInMap(gift);
            }
            else
            {
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(gift);
            }
        }

        return true;
    }
    #endregion

    public override void OnUpdate()
    {
        base.OnUpdate();
    }


    /// <summary>
    /// Activates every descendant depth-first, logging each parent and child name.
    /// </summary>
    void OnShowChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            OnShowChild(parent.GetChild(i));
            parent.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Logs the parent name, name and text of each label under parent.
    /// </summary>
    void OnShowText(Transform parent)
    {
        UILabel[] labels = parent.transform.GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; ++i)
        {
            Debug.Log("字体父对象的名字是：" + labels[i].transform.parent.name + "字体的名字是：" + labels[i].transform.name + "字体是" + labels[i].text);
        }
    }

}

/*
 * Runs a three-tab store popup for gift bags, single items and coin packages, on top of the
 * UIWindow lifecycle. OnCreate loads the StoreSetting table, caches child transforms, wires click
 * handlers and subscribes to login-state and payment events. OnShow reloads the persisted
 * time-limited bag, and SetTab shows one panel and calls its Refresh method. BuyGiftBag records
 * the bag being bought in m_curBuyingGiftBag and then either spends coins or hands off to
 * PaymentManager. ProcessBuyGiftBag then grants the rewards, persists purchase counts and redraws.
 * OnUpdate counts the time-limited bag down and clears it when it expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;
using GameAnalyticsSDK;
using Spine.Unity;
using UnityEngine.Events;

/// <summary>
/// Fields are shared across the refresh methods: m_timeBagPayIndex, written by RefreshGoldPackage,
/// decides which coin button RefreshGold hides, and m_curBuyingGiftBag links BuyGiftBag to
/// ProcessBuyGiftBag.
/// </summary>
public class UIStore : UIWindow
{
    /// <summary>
    /// One row of the StoreSetting table. For type 1 rows, condition is a [min, max) range on the
    /// user's MaxPurchase, displays lists the six coin-button numbers in layout order, and special
    /// names the button drawn highlighted.
    /// </summary>
    class StoreSettingItem
    {
        public int id { get; set; }
        public int type { get; set; }
        /// <summary>
        /// Holds two values only when the column starts with "payment"; otherwise it stays empty.
        /// </summary>
        public List<float> condition { get; set; }
        public List<int> displays{ get; set; }
        public int special { get; set; }
    }
    private float m_lastConnectTime;

    private Transform m_itemTrans;

    private Transform m_goldTrans;

    private Transform m_giftTrans;

    /// <summary>
    /// The extra "BuyItem0Btn" slot shows either the time-limited bag or the double-coins offer;
    /// RefreshGoldPackage hides it when neither applies.
    /// </summary>
    private Transform m_timeGiftBagBtn;
    /// <summary>
    /// Element 0 is the row in the scene; RefreshGiftBag clones it for further bags and keeps the
    /// clones for reuse on later refreshes.
    /// </summary>
    private List<Transform> m_giftBagList = new List<Transform>();

    private Transform m_body;

    private UIButton m_tab1;
    private UIButton m_tab2;
    private UIButton m_tab3;
    /// <summary>
    /// Moves the highlight under the selected tab; only the FishCrush branch of SetTab uses it.
    /// </summary>
    private TweenPosition m_slidePos;

    /// <summary>
    /// SetTab treats any value other than GIFT or ITEM as the coin tab, NONE included.
    /// </summary>
    public enum StoreTab
    {
        GIFT,
        ITEM,
        COIN,
        NONE
    }

    /// <summary>
    /// Filled in OnCreate with items flagged IsStore that have a positive StoreOrder, sorted by
    /// StoreOrder ascending.
    /// </summary>
    private List<GameItem> m_storeItems;

    private List<UISprite> m_heartIconList = new List<UISprite>();

    private TweenAlpha m_wifiAlpha;
    private UILabel m_videoCountDownLabel;
    /// <summary>
    /// Server flag in minutes; RefreshWatchVideoBtn multiplies it by 60 to get seconds.
    /// </summary>
    private int m_watchVideoAD;
    /// <summary>
    /// Slot i holds the "BuyItem(i+1)Btn" transform, so the six entries map to buttons 1 to 6.
    /// </summary>
    private Transform[] m_coinBtnList = new Transform[6];
    /// <summary>
    /// Compared with Timer.GetSysTimeSinceStartUp, so it must use the same time base in seconds.
    /// </summary>
    public double LastWatchVideoTime;
    /// <summary>
    /// Set in OnShow and read in OnHide to detect a close within two seconds.
    /// </summary>
    private float m_showTime;
    private List<StoreSettingItem> m_configs = new List<StoreSettingItem>();
    private UILabel m_timePackCountDown;
    
    public UIStore()
    {
    }

    /// <summary>
    /// Reads five tab-separated columns per row. Columns 2 to 4 are split on both "," and ":" with
    /// empty entries dropped. For example, "payment:0,9.99" gives ["payment","0","9.99"], so
    /// condition becomes [0, 9.99]. Every row is appended, whatever its type.
    /// </summary>
    private void LoadStoreSetting()
    {
        var file = ResourceManager.Singleton.LoadTextFile("StoreSetting");
        ConfigOperator cs = new ConfigOperator();
        var dataList = cs.ReadTextTable(file, new string[] { "\t" });
        foreach (var l in dataList)
        {
            StoreSettingItem setting = new StoreSettingItem();
            setting.id = l[0].ToInt();
            setting.type = l[1].ToInt();

            setting.condition = new List<float>();
            var conditionParts = l[2].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);

            // Any other tag leaves condition empty.
            if (conditionParts[0] == "payment")
            {
                setting.condition.Add(conditionParts[1].ToSingle());
                setting.condition.Add(conditionParts[2].ToSingle());
            }

            setting.displays = new List<int>();
            var displayParts = l[3].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);

            // A "money" display column needs at least six numbers after the tag, because exactly
            // six are read.
            if (displayParts[0] == "money")
            {
                for (int i = 0; i < 6;i++)
                {
                    setting.displays.Add(displayParts[i+1].ToInt());
                }
            }

            var specialParts = l[4].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);

            // Without a "money" tag, special keeps its default 0. That matches no button from 1 to
            // 6, so no button is highlighted.
            if (specialParts[0] == "money")
            {
                 setting.special = specialParts[1].ToInt();
            }
            m_configs.Add(setting);
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        Debug.Log("lordetec--UIStore--OnCreate");
        // Must run before any refresh, because RefreshGold reads m_configs.
        LoadStoreSetting();
        // Used only to fade out the network tip once login succeeds.
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        m_storeItems = CapsConfig.GameItems.Where(p => p.IsStore && p.StoreOrder > 0).OrderBy(p => p.StoreOrder).ToList();
        
        m_body = GetChildComponent<Transform>("Other");
        
        // In the DessertCrush skin the "India" node is hidden when present.
        if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            Transform India = GetChildComponent<Transform>("India");
            if (India != null)
                India.gameObject.SetActive(false);
        }

        m_body.gameObject.SetActive(true);

        m_videoCountDownLabel = GetChildComponent<UILabel>("VideoCountDown");
        m_videoCountDownLabel.gameObject.SetActive(false);

        m_itemTrans = m_body.FindComponent<Transform>("StoreItemTrans");
        m_goldTrans = m_body.FindComponent<Transform>("GoldTrans");
        m_giftTrans = m_body.FindComponent<Transform>("GiftBagTrans");

        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_tab3 = GetChildComponent<UIButton>("TabBtn3");

        m_timeGiftBagBtn = GetChildComponent<Transform>("BuyItem0Btn");
        m_timePackCountDown = GetChildComponent<UILabel>("TimeBagCountDown");

        // Fades the network tip out and deactivates it when the fade ends. Clearing onFinished
        // first stops completion handlers from piling up across repeated clicks.
        AddChildComponentMouseClick("CloseWifiBtn", () =>
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                m_wifiAlpha.onFinished.Add(new EventDelegate(() =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                }));
            }
        });


       
        // With fewer than 100 coins and a video available, the close button opens the
        // watch-for-coins window instead of closing. That happens if no reward video has been
        // recorded yet (time 0) or more than 600 seconds have passed since the last one. For
        // example, last at 100 s and now 650 s gives 550, so the window simply closes.
        m_body.AddChildComponentMouseClick("CloseBtn", () =>
        {
            if (LocalUser.Current.Coins < 100 && GlobalVars.Ads.CanPlayVideo())
            {
                if (UIAdsGetCoins.m_lastRewardVideoTime == 0 || Timer.GetSysTimeSinceStartUp() - UIAdsGetCoins.m_lastRewardVideoTime > 600f)
                {
                    BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIAdsGetCoins>());
                    return;
                }
            }
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        var coinPackages = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
        // Binds "CoinBtn1".."CoinBtnN" to BuyCoins with the 1-based package number. The loop
        // variable is copied into index so each closure keeps its own number rather than the final
        // value of p.
        for (int p = 1; p <= coinPackages.Count; p++)
        {
            int index = p;
            m_body.AddChildComponentMouseClick("CoinBtn" + index, () =>
            {
                PaymentManager.GetInstance().BuyCoins(index);
            });
        }

        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SetTab(StoreTab.GIFT);
            LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SetTab(StoreTab.ITEM);
        });
        AddChildComponentMouseClick("TabBtn3", () =>
        {
            SetTab(StoreTab.COIN);
        });
        m_goldTrans.FindComponents<UISprite>("HeartIcon", m_heartIconList);
        // Scaling RemoveAds to zero hides it while leaving the object active.
        for (int i = 0; i < 6; i++)
        {
            m_coinBtnList[i] = m_goldTrans.FindComponent<Transform>("BuyItem" + (i + 1) + "Btn");
            m_coinBtnList[i].transform.Find("RemoveAds").localScale = Vector3.zero;
        }
        // The single item row in the scene becomes the template that RefreshItems clones.
        m_items.Add(m_itemTrans.FindComponent<Transform>("Item"));
        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
        m_wifiAlpha = GetChildComponent<TweenAlpha>("WifiTrans");


        m_giftBagList.Add(m_giftTrans.FindComponent<Transform>("GiftItem1"));

        // Scales down only on screens shorter than the 1136 design height and never scales up. For
        // example, a height of 960 gives about 0.845.
        float scale = BaseApplication.BaseSingleton.Height / 1136f;
        if (scale < 1)
        {
            mUIObject.transform.localScale = new Vector3(scale, scale, scale);
        }

        PaymentManager paymentManager = PaymentManager.GetInstance();
        // myGiftPack gains a handler, but myGiftPackPayIndex is assigned. An external purchase can
        // therefore select the bag by pay index through SetAdddPurchasGiftBag and then grant it
        // through ProcessBuyGiftBag.
        paymentManager.myGiftPack += ProcessBuyGiftBag;
        paymentManager.myGiftPackPayIndex = SetAdddPurchasGiftBag;
        // Created up front because ProcessBuyGiftBag later feeds its rewards into UINewItem.
        UIWindowManager.Singleton.CreateWindow<UINewItem>();
    }

    /// <summary>
    /// Grants a fixed 10 coins and records the reward in analytics when enabled. It then
    /// re-evaluates the video board.
    /// </summary>
    public void OnGetVideoReward()
    {
        PaymentManager.CoinsEvent = "StoreVideo";
        PaymentManager.GetInstance().AddCoins(10);
        UIMessageBox.Show(string.Format(Localization.Get("VideoRewarded"), 10));
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Ads:GetCoinsFromRewardedVideo");
            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", 10f, "Ads", "StoreVideo");
        }
        TDGAVirtualCurrency.OnReward(10d, "Ads");
        LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);
        RefreshWatchVideoBtn();
    }

    /// <summary>
    /// Chooses among the watch-video board, the countdown label, or neither. Both are hidden first
    /// so that every early return leaves them off.
    /// </summary>
    private void RefreshWatchVideoBtn()
    {
        Transform board = GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoAD = ServerFlag.Instance.GetIntFlag("WatchVideoAD");

        double displayTime = m_watchVideoAD * 60d;
        board.gameObject.SetActive(false);
        m_videoCountDownLabel.gameObject.SetActive(false);

        // TestAD only overrides the first group, a zero or negative flag or a pay score at or
        // above the normal threshold. Any past payment, or no playable video, still hides the
        // board.
        if (!GameEnviroment.Instance.TestAD && (m_watchVideoAD <= 0 || LocalUser.Current.PayScore >= CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val) || LocalUser.Current.GameStatistics.HasPayment || !GlobalVars.Ads.CanPlayVideo())
        {
            board.gameObject.SetActive(false);
            return;
        }

        // For example, a flag of 5 gives 300 seconds. With the last watch at 1000 s and now 1200
        // s, 200 is not over 300, so the countdown label shows instead of the board.
        if (Timer.GetSysTimeSinceStartUp() - LastWatchVideoTime > displayTime)
        {
            board.gameObject.SetActive(true);
            m_videoCountDownLabel.gameObject.SetActive(false);
        }
        else
        {
            m_videoCountDownLabel.gameObject.SetActive(true);
            board.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each frame, while the countdown label is visible and a time bag is active, rewrites the
    /// remaining time.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_timePackCountDown != null)
        {
            if (m_timePackCountDown.gameObject.activeSelf)
            {
                // MinValue and -1 are the markers for having no time bag.
                if (m_timeBagExpireDate != DateTime.MinValue && m_timeBagId > -1)
                {
                    m_timePackCountDown.text = (m_timeBagExpireDate - GlobalVars.TimeNow).ToString();
                    long remain;
                    bool running;
                    // GetTimeCountDownString also reports how much time remains through remain.
                    m_timePackCountDown.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, m_timeBagExpireDate, out remain, out running);
                    // On expiry the bag is forgotten in memory and in DB. RefreshGold then hides
                    // the time slot and lays the coin buttons out again.
                    if (remain == 0)
                    {
                        m_timeBagId = -1;
                        DB.DeleteKey("TimeBag");
                        m_timeBagExpireDate = DateTime.MinValue;
                        RefreshGold();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only LoginSuccess is handled; every other state leaves the network tip as it is.
    /// </summary>
    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        if (state == KiiLoginState.LoginSuccess)
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                m_wifiAlpha.onFinished.Add(new EventDelegate(() =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                }));
            }
        }
    }

    /// <summary>
    /// Lists the bags marked ShowInStore in Order sequence and reuses or clones one row per bag.
    /// Rows for bags that are bought out or not open are hidden and take no space. Visible rows
    /// stack down from y=320 in steps of 220, so the third visible row lands at 320 - 440 = -120.
    /// </summary>
    private void RefreshGiftBag()
    {
        var giftBags = CapsConfig.GiftBags.Where(p => p.ShowInStore).OrderBy(p => p.Order).ToList();
        int top = 320;
        int maxCount = giftBags.Count;
        for (int i = 0; i < maxCount; i++)
        {
            Transform giftTrans;
            if (i < m_giftBagList.Count)
                giftTrans = m_giftBagList[i];
            else if (m_giftBagList.Count < maxCount && m_giftBagList.Count <= i)
            {
                giftTrans = UIToolkits.Instantiate(m_giftBagList[0].gameObject).transform;
                m_giftBagList.Add(giftTrans);
            }
            else
                continue;
            var bag = giftBags[i];
            // A BuyCount of -1 means unlimited; otherwise the row hides once the purchase count
            // stored under the bag's Id reaches BuyCount.
            if (bag.BuyCount != -1 && bag.BuyCount <= LocalUser.Current.HasBuyGiftBags[giftBags[i].Id])
            {
                giftTrans.gameObject.SetActive(false);
                continue;
            }
            if (!giftBags[i].IsOpen)
            {
                giftTrans.gameObject.SetActive(false);
                continue;
            }
            else
                giftTrans.gameObject.SetActive(true);
            giftTrans.LocalPositionY(top);
            top -= 220;

            var giftBagBtn = giftTrans.FindComponent<UIButton>("Texture");
            var giftBagSalePrice = giftTrans.FindComponent<UILabel>("SalePrice");
            var giftBagPrice = giftTrans.FindComponent<UILabel>("Price");
            var BestValue = giftTrans.FindComponent<UILabel>("SmallTitle");
            var giftBagName = giftTrans.FindComponent<UILabel>("GiftBagName");
            var paymentItem = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex);
            // "Price" shows the payment item's price and "SalePrice" shows the bag's own Price.
            giftBagPrice.text = string.Format(Localization.Get("PriceFormat"), paymentItem.Price);
            giftBagSalePrice.text = string.Format(Localization.Get("PriceFormat"), bag.Price);
            giftBagName.text = ChinesizationBagName(bag.Name);
            if (BestValue.text.Equals("Best Value"))
            {
                BestValue.text = "最划算";
            }
            var giftItems = giftTrans.FindComponent<Transform>("List");
            // There are six fixed reward slots, and those past the reward count are hidden. Gold
            // uses one shared sprite and items use their ItemId as the sprite name. Other reward
            // types keep the slot's previous sprite but still show their count.
            for (int j = 0; j < 6; j++)
            {
                var giftItem = giftItems.FindComponent<UISprite>("Item" + (j + 1));
                if (j >= bag.Rewards.Items.Count)
                {
                    giftItem.gameObject.SetActive(false);
                }
                else
                {
                    giftItem.gameObject.SetActive(true);
                    var itemNum = giftItem.transform.FindComponent<UILabel>("ItemNum");
                    if (bag.Rewards.Items[j].Type == GameRewardType.Gold)
                        giftItem.spriteName = "BoxGold";
                    else if (bag.Rewards.Items[j].Type == GameRewardType.Item)
                        giftItem.spriteName = bag.Rewards.Items[j].ItemId.ToString();
                    itemNum.text = "x" + bag.Rewards.Items[j].Value;
                }
            }
            giftBagBtn.normalSprite = bag.ImgBg;
            // The click handler is replaced on every refresh with one for this row's bag.
            EventDelegate.Set(giftBagBtn.onClick, new EventDelegate.Callback(delegate()
            {
                Debug.Log("lordetec--网络状态：" + CloudLoginManager.Instance.CurrLoginState);
                // Clicks are ignored unless the user is logged in or deliberately offline.
                if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
                    return;
                else
                {
                    // A nonzero PayType goes straight to the money purchase. Coin bags ask for
                    // confirmation when affordable; otherwise the user is offered the coin tab.
                    if (bag.PayType != 0)
                        BuyGiftBag(bag.Id);
                    else
                    {
                        if (LocalUser.Current.Coins >= bag.Price)
                        {
                            var message = string.Format(Localization.Get("PurchaseGiftConfirm"), bag.Name);
                            // The confirm text uses size 40 for English and 30 for every other
                            // language.
                            if (GameEnviroment.Instance.CurLanguage == Language.English)
                            {
                                UIMessageBox.SetFontSize(40);
                            }
                            else
                            {
                                UIMessageBox.SetFontSize(30);
                            }
                            UIMessageBox.ShowConfirm(message, false, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            }, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                                BuyGiftBag(bag.Id);
                            }, Localization.Get("Cancel"), Localization.Get("Confirm"));
                        }
                        else
                        {
                            UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            }, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                                SetTab(StoreTab.COIN);
                            }, Localization.Get("Cancel"), Localization.Get("Confirm"));
                        }
                    }
                }
            }));
        }
    }

    /// <summary>
    /// Matches on Id across all bags and stores the bag and callback that ProcessBuyGiftBag reads.
    /// Coin bags pay with Price truncated to int, so 49.5 costs 49. A failed spend does nothing
    /// further. Money bags pass their PayIndex to PaymentManager, with ProcessBuyGiftBag as the
    /// completion.
    /// </summary>
    public void BuyGiftBag(int giftBagID, Action callback = null)
    {
        Debug.Log("lordetec--UIStore--BuyGiftBag:" + giftBagID);
        foreach (var item in CapsConfig.GiftBags)
        {
            if (item.Id == giftBagID)
            {
                m_curBuyingGiftBag = item;
                m_buyGiftCallback = callback;
                if (item.PayType == 0)
                {
                    if (PaymentManager.GetInstance().ConsumeCoins((int)item.Price))
                    {
                        ProcessBuyGiftBag();
                        if (!GlobalVars.DeveloperMode)
                        {
                            TDGAItem.OnPurchase(item.Name, 1, item.Price);
                            TDGAItem.OnUse(item.Name, 1);
                        }
                        // After a coin purchase the store switches to the items tab.
                        SetTab(StoreTab.ITEM);
                        if (GlobalVars.UseSFX)
                            AudioController.Play("Purchase");
                    }
                }
                else
                    PaymentManager.GetInstance().BuyGiftBag(m_curBuyingGiftBag.PayIndex, () => { ProcessBuyGiftBag(); });
            }
        }
    }

    /// <summary>
    /// Works on m_curBuyingGiftBag, so BuyGiftBag or SetAdddPurchasGiftBag must have set it first.
    /// Gold, pet points and items are granted and queued for UINewItem; other reward types are
    /// skipped. The purchase count is then increased, persisted and uploaded, and the gift list is
    /// redrawn so a bag that reached its BuyCount disappears.
    /// </summary>
    public void ProcessBuyGiftBag()
    {
        foreach (var item in m_curBuyingGiftBag.Rewards.Items)
        {
            if (item.Type == GameRewardType.Gold)
            {
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", item.Value, "Purchase", "GiftBag");
                PaymentManager.CoinsEvent = "Store_GiftPack";
                PaymentManager.GetInstance().AddCoins(item.Value);
                UINewItem.AppendGold(item.Value);
            }
            if (item.Type == GameRewardType.PetPoint)
            {
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "PetPoint", item.Value, "Purchase", "GiftBag");
                PetManager.Singleton.AddPetPoint(item.Value);
            }
            if (item.Type == GameRewardType.Item)
            {
                GameUserItemManager.ItemEvent = "Store_GiftPack";
                GameUserItemManager.Instance.AddItem(item.ItemId, item.Value, item.TimeLimit);
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, item.ItemId.ToString().Replace("_", string.Empty), item.Value, "Purchase", "GiftBag");
                UINewItem.AppendItem(item.ItemId, item.Value);
            }
        }
        // Indexed by bag Id, the same array RefreshGiftBag checks against BuyCount.
        LocalUser.Current.HasBuyGiftBags[m_curBuyingGiftBag.Id]++;
        // Buying bag 12 also turns ads off, hides the banner and persists "AdsRemoved".
        if (m_curBuyingGiftBag.Id == 12)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
            GlobalVars.Ads.HideBanner();
            DB.SetInt("AdsRemoved", 1);
        }
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();
        RefreshGiftBag();
        // The stored callback is passed on here and may be null.
        UINewItem.ShowItems(m_buyGiftCallback);
        if (m_buyGiftCallback == null)
        {
            Debug.Log("lordetec--购买礼包回调为空");
        }
        if (GlobalVars.UseSFX)
            AudioController.Play("Purchase");


        if (GameEnviroment.Instance.EnableGA)
        {
            // Two design events are sent: one per bag name and one that also carries
            // UIGift.analyticsPosition.
            GA_Wrapper.AddDesignEvent("GiftBag:Buy_" + m_curBuyingGiftBag.Name, m_curBuyingGiftBag.PayPrice);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("GiftBag:" + UIGift.analyticsPosition + ":Buy_" + m_curBuyingGiftBag.Name, m_curBuyingGiftBag.PayPrice);
        }

        // For a type 1 bag, the HUD countdown, the DB key and both time-bag fields are cleared.
        // RefreshGold then hides the time slot and lays the coin buttons out again.
        if (m_curBuyingGiftBag.type == 1)
        {
            ((CookyHudManager)HudManager.Instance).m_giftCountDownTime = DateTime.MinValue;
            DB.DeleteKey("TimeBag");
            m_timeBagId = -1;
            m_timeBagPayIndex = 0;
            RefreshGold();
        }
    }
    private Action m_buyGiftCallback;

    /// <summary>
    /// When neither logged in nor offline, starts a login retry and fades the network tip in.
    /// Otherwise it fades a visible tip out and, once the fade ends, applies the selected tab
    /// again.
    /// </summary>
    private void CheckNetState()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            Debug.Log("lordetec--UIStore--CheckNetState");
            CloudLoginManager.Instance.RetryAutoLogin();
            m_wifiAlpha.gameObject.SetActive(true);
            m_wifiAlpha.onFinished.Clear();
            m_wifiAlpha.PlayForward();
            return;
        }
        if (m_wifiAlpha.gameObject.activeSelf)
		{
			m_wifiAlpha.PlayReverse();
			m_wifiAlpha.onFinished.Clear();
			m_wifiAlpha.onFinished.Add(new EventDelegate(() =>
			{
				m_wifiAlpha.gameObject.SetActive(false);
				SetTab(m_selectTabIndex);
			}));
		}
    }

    /// <summary>
    /// Shows one panel and refreshes it, in one of two styles depending on skin. FishCrush animates
    /// a sliding highlight and scales the tabs; other skins swap tab sprites. Either way the scroll
    /// view resets only when the tab actually changes.
    /// </summary>
    public void SetTab(StoreTab tabindex = StoreTab.COIN)
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            UIButton button;
            if (tabindex == StoreTab.GIFT)
            {
                button = m_tab1;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                m_scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
            }
            else if (tabindex == StoreTab.ITEM)
            {
                button = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                m_scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
            }
            else
            {
                button = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                m_scrollview = m_goldTrans.FindComponent<UIScrollView>("GoldItemTrans");
                RefreshGold();
            }
            // The previous tab shrinks back and is enabled again once its tween ends; currentBt
            // keeps that tab for the closure after m_currentTap moves on.
            if (m_currentTap != null && m_currentTap != button)
            {
                if (m_scrollview != null)
                    m_scrollview.ResetPosition();
                var currentBt = m_currentTap;
                TweenScale scale = m_currentTap.GetComponent<TweenScale>();
                scale.PlayReverse();
                EventDelegate.Set(scale.onFinished, () => { currentBt.enabled = true; });
            }
            m_currentTap = button;
            m_selectTabIndex = tabindex;
            TweenScale tabScale = button.GetComponent<TweenScale>();
            // Disabling the selected tab stops it from being clicked again.
            button.enabled = false;
            m_slidePos.ResetToBeginning();
            // Setting from to the previous target slides the highlight from the last tab to the
            // new one at a fixed y of 65.
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(button.transform.localPosition.x, 65, button.transform.localPosition.z);
            m_slidePos.PlayForward();
            // The selected tab grows only after the slide ends.
            EventDelegate.Set(m_slidePos.onFinished, () => { tabScale.PlayForward(); });
            return;
        }
        else
        {
            // All three tabs are reset to their normal sprites, then the selected one gets its
            // bright sprite.
            m_tab3.normalSprite = "store_button_Coins_page";
            m_tab2.normalSprite = "store_button_Items_page";
            m_tab1.normalSprite = "store_button_Packs_page";
            UIButton button;
            if (tabindex == StoreTab.GIFT)
            {
                button = m_tab1;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                m_scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
                button.normalSprite = "store_button_PacksBright_page";
            }
            else if (tabindex == StoreTab.ITEM)
            {
                button = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                m_scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
                button.normalSprite = "store_button_ItemsBright_page";
            }
            else
            {
                button = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                m_scrollview = m_goldTrans.FindComponent<UIScrollView>("GoldItemTrans");
                RefreshGold();
                button.normalSprite = "store_button_CoinsBright_page";
            }
            if (m_currentTap != null && m_currentTap != button)
            {
                if (m_scrollview != null)
                    m_scrollview.ResetPosition();
            }
            m_currentTap = button;
            m_selectTabIndex = tabindex;
            return;
        }
    }

    

    /// <summary>
    /// Lays out the coin panel. RefreshGoldPackage runs first to set m_timeBagPayIndex. The first
    /// type 1 config whose [min, max) range holds MaxPurchase is then applied, and if none matches
    /// the buttons stay where they are. Finally the remove-ads markers are hidden when they don't
    /// apply.
    /// </summary>
    private void RefreshGold()
    {
        var coinPackages = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
        // In the CandyWorld skin on the oppo_India channel, only the first package is kept.
        // RefreshGoldPackage, called next, may set m_timeBagPayIndex again.
        if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld && GameEnviroment.Instance.EditorChannel == Channel.oppo_India)
        {
            m_timeBagPayIndex = 0;
            coinPackages = new List<PaymentManager.PaymentSubItem>(){coinPackages[0]};
        }
        RefreshGoldPackage();
        foreach (var setting in m_configs.Where(p => p.type == 1))
        {
            if (LocalUser.Current.GameStatistics.MaxPurchase >= setting.condition[0] && LocalUser.Current.GameStatistics.MaxPurchase < setting.condition[1])
            {
                int top;
                // The grid starts lower (60 instead of 270) when the time slot occupies the top.
                if (m_timeBagPayIndex > 0)
                    top = 60;
                else
                    top = 270;
                int deltY = -285;
                int idx = 0;
                // displays[i] gives the 1-based button number p. The button matching the time
                // bag's pay index is hidden and takes no slot. Visible buttons fill two columns,
                // at x of -150 and 150, with rows 285 apart. Starting at 270, idx 0 goes to
                // (-150,270), idx 1 to (150,270) and idx 2 to (-150,-15).
                for (int i = 0; i < coinPackages.Count; i++)
                {
                    int p = setting.displays[i];
                    Transform btn = GetChildComponent<Transform>("BuyItem" + p + "Btn");
                    if (p == m_timeBagPayIndex)
                    {
                        btn.gameObject.SetActive(false);
                        continue;
                    }
                    else
                        btn.gameObject.SetActive(true);
                    var priceTxt = m_body.FindComponent<UILabel>("PriceBtnText" + p);
                    priceTxt.text = coinPackages[p - 1].PriceStr;
                    var coinBtn = btn.FindComponent<UIButton>("CoinBtn" + p);
                    UILabel extraLabel = btn.FindComponent<UILabel>("ExtraLabel");

                    if (p == setting.special)
                    {
                        coinBtn.normalSprite = "BtnMidOrange";
                    }
                    else
                    {
                        coinBtn.normalSprite = "BtnMid";
                    }
                    btn.LocalPositionY(top + deltY * (idx / 2));
                    btn.LocalPositionX(-150 + 300 * (idx % 2));
                    var label = btn.FindComponent<UILabel>("LabelCoin");
                    // CoinBase and CoinExtra are 0-based, hence p - 1.
                    int baseCoin = CustomConfig.CoinBase[p - 1];
                    int extraCoin = CustomConfig.CoinExtra[p - 1];
                    if (label != null)
                    {
                        label.text = "x " + (baseCoin + extraCoin);
                    }
                    if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f)
                    {
                        if (extraLabel != null)
                        {
                            // Shows the bonus share, extra/(base+extra), truncated and padded to
                            // two digits. A base of 100 with 25 extra gives 20, and 95 with 5
                            // extra gives "05".
                            extraLabel.text = string.Format("{0:D2}% 折扣", (int)((float)extraCoin / (baseCoin + extraCoin) * 100));
                        }
                    }
                    else
                    {
                        if (extraLabel != null)
                        {
                            extraLabel.text = string.Empty;
                        }
                    }
                    idx++;
                }
                // Heart tips and icons show only when the heart cap is 5 and extra-heart purchases
                // are enabled.
                if (HeartManager.MaxHeartCount == 5 && GameEnviroment.Instance.PurchaseExtraHeart)
                {
                    this.GetChildComponent<Transform>("HeartTips").gameObject.SetActive(true);
                    foreach (var item in m_heartIconList)
                    {
                        item.gameObject.SetActive(true);
                    }
                }
                else
                {
                    this.GetChildComponent<Transform>("HeartTips").gameObject.SetActive(false);
                    foreach (var item in m_heartIconList)
                    {
                        item.gameObject.SetActive(false);
                    }
                }
                break;
            }
        }
        List<UISprite> removeAdsSprite = new List<UISprite>();
        mUIObject.transform.FindComponents<UISprite>("RemoveAds", removeAdsSprite);
        // Remove-ads markers are deactivated once ads are removed or when the feature value is
        // under 0.1.
        if (GlobalVars.Ads.HasBuyRemoveAds || GameEnviroment.Instance.PurchaseRemoveAds < 0.1f)
        {
            foreach (var item in removeAdsSprite)
            {
                item.gameObject.SetActive(false);
            }
        }
    }
    private void SetHeartIconVisible(bool bVis)
    {

    }
    /// <summary>
    /// Fills a four-column grid anchored at the template row, 140 apart across and 200 down. Item 5
    /// lands at column 1, row 1, so at x0+140, y0-200. Clones are added while there are fewer rows
    /// than items, and existing rows are reused.
    /// </summary>
    private void RefreshItems()
    {

        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform itemTran;
            if (i > 0)
            {
                if (m_items.Count < m_storeItems.Count)
                {
                    itemTran = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                    m_items.Add(itemTran);
                }
            }
            itemTran = m_items[i];
            itemTran.name = "Item" + i;
            itemTran.LocalPositionX(m_items[0].localPosition.x + (i % 4) * 140);
            itemTran.LocalPositionY(m_items[0].localPosition.y - (i / 4) * 200);
            itemTran.FindComponent<UILabel>("ItemName").text = Localization.Get("ItemName" + (int)m_storeItems[i].Item);
            itemTran.FindComponent<UISprite>("ItemIcon").spriteName = m_storeItems[i].Item.ToString();
            itemTran.FindComponent<UILabel>("ItemPrice").text = m_storeItems[i].Price.ToString();
            var itemBtn = itemTran.FindComponent<UIButton>("ItemBtn");
            // Copied per iteration so each click handler keeps its own item.
            var bindItem = m_storeItems[i];
            itemBtn.gameObject.AddChildComponentMouseClick(new EventDelegate.Callback(() =>
            {
				// With enough coins the item is handed to UIGetItem through GlobalVars.UsingItem;
				// otherwise the user is offered the coin tab.
				if (LocalUser.Current.Coins >= bindItem.Price)
				{
                    GlobalVars.UsingItem = bindItem.Item;
                    PaymentManager.GetInstance().CartType = "UIStore";
                    UIWindowManager.Singleton.GetUIWindow<UIGetItem>().ShowItems();
				}
				else
				{
					UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
					{
						BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
					}, () =>
					{
						BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
						SetTab(StoreTab.COIN);
					}, Localization.Get("Cancel"), Localization.Get("Confirm"));
				}
            }));
        }
    }
    private List<Transform> m_items = new List<Transform>();

    /// <summary>
    /// Null until the first SetTab, so the first call skips the previous-tab handling.
    /// </summary>
    private UIButton m_currentTap;
    private UIScrollView m_scrollview;
    private StoreTab m_selectTabIndex;

    /// <summary>
    /// Reloads the time bag from DB and reads its expiry ticks only when an id greater than -1 is
    /// stored. It then resets the scroll, records the show time for OnHide and hides the ad-related
    /// nodes.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        m_timeBagId = DB.GetInt("TimeBag", -1);
        if (m_timeBagId > -1)
        {
            m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate", 0));
        }
        if (m_scrollview != null)
            m_scrollview.ResetPosition();
        m_showTime = Timer.GetSysTimeSinceStartUp ();
        HideAllGamObj();
    }

    #region
    /// <summary>
    /// Handles three cases for the extra slot. A stored bag id above 0 shows that bag. Otherwise,
    /// with double coins on and PurchaseInTotal between 0.1 and 99.99, a bag is picked by spend
    /// tier. In every other case the slot is hidden.
    /// </summary>
    private void RefreshGoldPackage()
    {
        if (m_timeGiftBagBtn != null)
        {
            int bagId = DB.GetInt("TimeBag", -1);
            if (bagId > 0)
            {
                // The expiry is read lazily if OnShow has not loaded it.
                if (m_timeBagExpireDate == DateTime.MinValue)
                {
                    m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate", 0));
                }
                var bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == bagId);
                // Recording the pay index lets RefreshGold hide the coin button that would
                // duplicate this offer.
                m_timeBagPayIndex = bag.PayIndex;
                m_timeGiftBagBtn.gameObject.SetActive(true);
                UIToolkits.FindComponent<UILabel>(m_timeGiftBagBtn.transform, "TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                UIToolkits.FindComponent<UISprite>(m_timeGiftBagBtn.transform, "Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                UIToolkits.FindComponent<UISprite>(m_timeGiftBagBtn.transform, "Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                UIToolkits.FindComponent<UILabel>(m_timeGiftBagBtn.transform, "LabelCoin").text = bag.Rewards.Items[0].Value.ToString();
                EventDelegate.Set(GetChildComponent<UIButton>("TimeBagBtn").onClick, () =>
                {
                    BuyGiftBag(bagId);
                });
            }
            else if (GameEnviroment.Instance.OpenDoubleCoins && PaymentManager.PurchaseInTotal > 0.1f && PaymentManager.PurchaseInTotal < 99.99f)
            {
                // The tier comes from total spend: under 9.99 gives bag 13, under 19.99 gives bag
                // 14, and up to 99.99 gives bag 15. A total of 12.0 picks bag 14.
                if (PaymentManager.PurchaseInTotal < 9.99f)
                {
                    bagId = 13;
                }
                else if (PaymentManager.PurchaseInTotal < 19.99f)
                {
                    bagId = 14;
                }
                else if (PaymentManager.PurchaseInTotal < 99.99f)
                {
                    bagId = 15;
                }
                var bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == bagId);
                m_timeBagPayIndex = bag.PayIndex;
                m_timeGiftBagBtn.gameObject.SetActive(true);
                int realReward = bag.Rewards.Items[0].Value * 2;
                UIToolkits.FindComponent<UILabel>(m_timeGiftBagBtn.transform, "TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                UIToolkits.FindComponent<UISprite>(m_timeGiftBagBtn.transform, "Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                UIToolkits.FindComponent<UISprite>(m_timeGiftBagBtn.transform, "Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                UIToolkits.FindComponent<UILabel>(m_timeGiftBagBtn.transform, "LabelCoin").text = bag.Rewards.Items[0].Value.ToString() + " x 2 = " + realReward;
                // Computed as realReward / (price / 0.99 * 100 + realReward) * 100, truncated. A
                // price of 0.99 and a reward of 100 give a realReward of 200, and
                // 200/(100+200)*100 = 66.
                UIToolkits.FindComponent<UILabel>(m_timeGiftBagBtn.transform, "ExtraLabel").text = string.Format("{0:D2}% 折扣", (int)((float)realReward / (PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).Price / 0.99d * 100 + realReward) * 100));
                // The handler is replaced on every refresh with one for the current bagId.
                EventDelegate.Set(GetChildComponent<UIButton>("TimeBagBtn").onClick, () =>
                {
                    BuyGiftBag(bagId);
                });
            }
            else
            {
                m_timeGiftBagBtn.gameObject.SetActive(false);
            }
            if (m_scrollview != null)
                m_scrollview.ResetPosition();
        }
    }
    #endregion

    /// <summary>
    /// The cast truncates, so a close after 1.9 seconds counts and one after 2.0 does not.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        if ((int)(Timer.GetSysTimeSinceStartUp () - m_showTime) < 2)
        {
            LocalUser.Current.ChangePayScore(PayScores.CloseMallIn2Sec);
        }
    }


    /// <summary>
    /// Same fade-out pattern as the close-wifi button: clear the completion handlers, then
    /// deactivate when the fade ends.
    /// </summary>
    private void CloseWifiTips()
    {
        if (m_wifiAlpha.gameObject.activeSelf)
        {
            m_wifiAlpha.PlayReverse();
            m_wifiAlpha.onFinished.Clear();
            m_wifiAlpha.onFinished.Add(new EventDelegate(() =>
            {
                m_wifiAlpha.gameObject.SetActive(false);
            }));
        }
    }

    /// <summary>
    /// Does the same as the TabBtn1 handler wired in OnCreate.
    /// </summary>
    private void OnGiftTabClick()
    {
        SetTab(StoreTab.GIFT);
        LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
    }

    private void OnItemTabClick()
    {
        SetTab(StoreTab.ITEM);
    }

    private void OnCoinTabClick()
    {
        SetTab(StoreTab.COIN);
    }

    /// <summary>
    /// 0 means no time slot; otherwise it is the pay index of the bag in the slot, and RefreshGold
    /// hides the coin button with that number.
    /// </summary>
    int m_timeBagPayIndex;
    private GiftBag m_curBuyingGiftBag;
    /// <summary>
    /// DateTime.MinValue marks that no expiry is loaded.
    /// </summary>
    private DateTime m_timeBagExpireDate;
    /// <summary>
    /// -1 marks that there is no active time bag.
    /// </summary>
    private int m_timeBagId;

    /// <summary>
    /// Returns a Chinese display name for the nine English bag names listed, and any other name
    /// unchanged.
    /// </summary>
    private string ChinesizationBagName(string name)
	{
        if(name.Equals("Super Valuable"))
		{
            name = "超值礼包";
        }
        else if (name.Equals("Mega Valuable"))
		{
            name = "超大礼包";
        }
        else if (name.Equals("Level Pack"))
		{
            name = "等级礼包";
        }
        else if (name.Equals("Heart Pack"))
        {
            name = "精力礼包";
        }
        else if (name.Equals("Economy Pack"))
        {
            name = "经济适用包";
        }
        else if (name.Equals("Mega Need"))
        {
            name = "彩虹礼包";
        }
        else if (name.Equals("Mega Fans"))
        {
            name = "超级粉丝礼包";
        }
        else if (name.Equals("Mega Luxury"))
        {
            name = "奢华礼包";
        }
        else if (name.Equals("Step Pack"))
        {
            name = "进阶礼包";
        }

        return name;
	}

    /// <summary>
    /// Activates every descendant depth-first, logging each parent and child name on the way.
    /// </summary>
    private void OnShowChild(Transform parent)
    {
        for(int i = 0; i < parent.childCount; i++)
        {
            Debug.Log("父对象的名字是" + parent.name + "子对象的名字是" + parent.GetChild(i).name);
            OnShowChild(parent.GetChild(i));
            parent.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Logs each label under parent, including inactive ones only if GetComponentsInChildren
    /// includes them, with its parent name and text.
    /// </summary>
    private void OnShowText(Transform parent)
    {
        UILabel[] label = parent.transform.GetComponentsInChildren<UILabel>();
        for(int i = 0;i < label.Length;i++)
        {
            Debug.Log("字体父对象的名字是：" + label[i].transform.parent.name + "字体的名字是：" + label[i].transform.name + "字体是" + label[i].text);
        }
    }

    /// <summary>
    /// Each fixed path is checked before use, because a Unity Transform that isn't found tests as
    /// false. Remove-ads nodes are hidden by zero scale and the ad tip text is cleared.
    /// </summary>
    private void HideAllGamObj()
	{
        if (mUIObject.transform.Find("Body/Other/GoldTrans/GoldItemTrans/GameObject/BuyItem0Btn/RemoveAds"))
        {
            mUIObject.transform.Find("Body/Other/GoldTrans/GoldItemTrans/GameObject/BuyItem0Btn/RemoveAds").localScale = Vector3.zero;
        }
        if (mUIObject.transform.Find("Body/Other/GoldTrans/RemoveAds"))
        {
            mUIObject.transform.Find("Body/Other/GoldTrans/RemoveAds").localScale = Vector3.zero;
        }
        if (mUIObject.transform.Find("Body/Other/GoldTrans/HeartTips/AdsTipsTxt"))
        {
            mUIObject.transform.Find("Body/Other/GoldTrans/HeartTips/AdsTipsTxt").GetComponent<UILabel>().text = "";
        }
    }

    /// <summary>
    /// Selects the bag to grant by pay index. When several bags share one, the last in the list
    /// wins.
    /// </summary>
    private void SetAdddPurchasGiftBag(int giftBagPayIndex)
    {
        foreach (var item in CapsConfig.GiftBags)
        {
            if (item.PayIndex == giftBagPayIndex)
            {
                m_curBuyingGiftBag = item;
            }
        }
    }
}

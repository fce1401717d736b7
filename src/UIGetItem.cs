/*
 * Runs the popup for buying the item named by GlobalVars.UsingItem, either one unit at full price
 * or three at 85% of their total. OnShow loads the item's config, icon and text; each buy button
 * sets the count and coin cost, and OnBuy spends coins, logs analytics by game flow, grants the
 * item and closes the window. When coins run short it offers the coin store, directly or through a
 * confirm box. m_canPopStore, set after the show effect, decides whether closing goes through the
 * game state's popup stack or a plain HideWindow.
 */
using GameAnalyticsSDK.Wrapper;
using System;
using UnityEngine;

public class UIGetItem : UIWindow
{
    /// <summary>
    /// Units bought by the last button press; reset to 1 whenever the window is refreshed.
    /// </summary>
    private int m_buycount = 1;

    private UILabel m_needGold;
    private UILabel m_itemNum;
    private UILabel m_itemName;
    private UILabel m_itemDes;
    private UILabel m_old3Gold;
    private UILabel m_now3Gold;

    private UISprite m_dark;

    /// <summary>
    /// Coins charged for m_buycount units, set by a button handler just before OnBuy.
    /// </summary>
    private int m_useGold;

    private GameItem m_buyItem;
    /// <summary>
    /// True only while this window is the game state's current popup; set after the show effect and
    /// cleared on hide.
    /// </summary>
    private bool m_canPopStore;
    public override void OnCreate()
    {
        base.OnCreate();
        m_needGold = GetChildComponent<UILabel>("NeedGold");
        m_old3Gold = GetChildComponent<UILabel>("PriceOld");
        m_now3Gold = GetChildComponent<UILabel>("PriceNow");
        m_itemNum = GetChildComponent<UILabel>("ItemNum");
        m_itemName = GetChildComponent<UILabel>("ItemName");
        m_itemDes = GetChildComponent<UILabel>("ItemDes");
        m_dark = GetChildComponent<UISprite>("Dark");

        AddChildComponentMouseClick("Buy1Btn", delegate
        {
            m_buycount = 1;
            m_useGold = m_buycount * m_buyItem.Price;
            OnBuy();
        });

        AddChildComponentMouseClick("Buy3Btn", delegate
        {
            m_buycount = 3;
            // Integer arithmetic truncates the discount: at price 50, 3 * 50 * 85 / 100 = 12750 /
            // 100 = 127.
            m_useGold = m_buycount * m_buyItem.Price * 85 / 100;
            OnBuy();
        });

        AddChildComponentMouseClick("CloseBtn", delegate
        {
            // Closes through the popup stack if the window was opened there, otherwise just hides
            // it; OnBuy closes the same way.
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else
            {
                HideWindow(true);
            }
        });
    }

    public void ShowItems()
    {
        m_dark.gameObject.SetActive(true);
        ShowWindow();
    }

    private void RefreshItem()
    {
        // GlobalVars.UsingItem must be set before the window shows, since its integer value
        // indexes CapsConfig.GameItems.
        m_buyItem = CapsConfig.GameItems[(int)GlobalVars.UsingItem];
        m_buycount = 1;
        GetChildComponent<UISprite>("ItemIcon").spriteName = m_buyItem.Item.ToString();
        m_itemName.text = Localization.Get("ItemName" + ((int)m_buyItem.Item));
        m_itemDes.text = Localization.Get("Intro_" + m_buyItem.Item.ToString());
        m_itemNum.text = m_buycount.ToString();
        m_needGold.text = m_buyItem.Price.ToString();
        // Shows the undiscounted three-unit price beside the truncated 85% price that Buy3Btn
        // charges.
        m_old3Gold.text = (m_buyItem.Price * 3).ToString();
        m_now3Gold.text = (m_buyItem.Price * 3 * 85 / 100).ToString();
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshItem();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() is UIGetItem)
        {
            m_canPopStore = true;
        }
        else
        {
            m_canPopStore = false;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        m_canPopStore = false;
        m_dark.gameObject.SetActive(false);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    private void OnBuy()
    {
        // ConsumeCoins picks the branch: on success the item is granted; on failure nothing is
        // granted and the store is offered.
        if (PaymentManager.GetInstance().ConsumeCoins(m_useGold))
        {
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                // Analytics events differ by flow: normal and map, riddle, and every other flow
                // counted as challenge.
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.Map)
                {
                    string level = string.Format("{0}Stage", GlobalVars.CurStageNum);
                    GA_Wrapper.AddDesignEvent("Item:GameBuy" + m_buycount.ToString() + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("BuyItemByItem" + ":" + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("BuyItemByStage" + ":" + level, m_useGold);
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InGame", GlobalVars.UsingItem.ToString());
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", string.Empty), m_buycount, "Purchase", "GamePurchase");
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle || GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
                {
                    string level = string.Format("{0}Stage", RiddleManager.Singleton.GetCurrentRiddleId());
                    GA_Wrapper.AddDesignEvent("Item:RiddleBuy" + m_buycount.ToString() + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("Riddle" + ":" + "BuyItem" + ":" + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("Riddle" + ":" + "BuyItemInStage" + ":" + level, m_useGold);
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InRiddle", GlobalVars.UsingItem.ToString());
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", string.Empty), m_buycount, "Purchase", "RiddlePurchase");
                }
                else
                {
                    // Coins spent in a challenge are also added to ChallengeManager's running
                    // total on this path.
                    ChallengeManager.CostCoinsInChallenge += m_useGold;
                    GA_Wrapper.AddDesignEvent("Item:ChallengeBuy" + m_buycount.ToString() + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("Challenge" + ":" + "BuyItem" + GlobalVars.UsingItem.ToString(), m_useGold);
                    GA_Wrapper.AddDesignEvent("Challenge" + ":" + "BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), m_useGold);
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InChallenge", GlobalVars.UsingItem.ToString());
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", string.Empty), m_buycount, "Purchase", "ChallengePurchase");
                }
            }

            GameUserItemManager.Instance.AddItem(GlobalVars.UsingItem, m_buycount);
            // Reported with the unit price, even for the discounted three-pack.
            TDGAItem.OnPurchase(GlobalVars.UsingItem.ToString(), m_buycount, m_buyItem.Price);

            // In a game mode, the six in-game items refresh the bottom bar's buttons and select
            // the bought item there; other items and flows skip this.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                switch (GlobalVars.UsingItem)
                {
                    case PurchasedItem.ItemInGame_Resort:
                    case PurchasedItem.ItemInGame_Hammer:
                    case PurchasedItem.ItemInGame_ChocoStoper:
                    case PurchasedItem.ItemInGame_TimeStoper:
                    case PurchasedItem.ItemInGame_Exchange:
                    case PurchasedItem.ItemInGame_Rainbow:
                        {
                            UIGameBottom uicomp = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                            uicomp.UpdateItemButtons();
                            uicomp.ChooseUseItem(GlobalVars.UsingItem);
                            break;
                        }
                }
            }
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else
            {
                HideWindow(true);
            }
        }
        else
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
            }
            // -> 弹出没有钱的提示弹窗， 增加“OpenShop:NotEnoughMoney”埋点

            if (m_canPopStore)
            {
                // Opened from the popup stack: the store's coin tab is pushed through whichever
                // state is current, game or login.
                if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                {
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
            }
            else
            {
                // Otherwise the window hides first and then asks for confirmation; the first
                // callback only closes the popup, and the second also switches the store window to
                // its coin tab.
                HideWindow(() =>
                {
                    UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, ()=>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                    }, ()=>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                        UIWindowManager.Singleton.GetUIWindow<UIStore>().SetTab(UIStore.StoreTab.COIN);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                }); 
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Clears the item choice, so a later show needs UsingItem set again.
        GlobalVars.UsingItem = PurchasedItem.None;
    }
}

/*
 * Keeps one shared PaymentManager, created on first use, that holds the catalog of purchasable
 * items and runs the purchase flow for the game. Each catalog item is keyed by a pay index and
 * holds one sub-item per purchase method, with the product id, price and coin reward. Init loads
 * the saved coin balance, registers every product id with an IAPManager and starts the store SDK;
 * OnInitSucceed then copies store prices into the sub-items. The Buy methods check their guards
 * and call Pay, which records the current item and sub-item, sends charge-request analytics and
 * starts the store purchase. Store success callbacks only queue receipts, and Update later applies
 * them through the buy callback or a default reward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

using System.Linq;

using Facebook.Unity;
using Newtonsoft.Json.Linq;


public partial class PaymentManager
{
    /// <summary>
    /// Set by the constructor, so every new PaymentManager replaces the instance that GetInstance
    /// returns.
    /// </summary>
    static PaymentManager m_instance;
    /// <summary>
    /// BuyCoins, BuyItem and BuyGiftBag show the PaymentNotReady message and return while this is
    /// false.
    /// </summary>
    public bool InitPaymentSDKResult = false;
    /// <summary>
    /// Passed as the cart type in the GameAnalytics business events sent by
    /// PaymentSuccessStatistics.
    /// </summary>
    public string CartType;  //购买途径

    public PaymentManager()
    {
        m_instance = this;
    }

    /// <summary>
    /// Creates the instance on first use; the constructor, not this method, stores it in
    /// m_instance.
    /// </summary>
    public static PaymentManager GetInstance()
    {

        if (m_instance == null)
        {
            new PaymentManager();
        }
        return m_instance;
    }

    /// <summary>
    /// When true, Init creates the pay implementation but does not start it; Reconnect can start it
    /// later.
    /// </summary>
    public static bool DelayInit = false;
    PayImplement m_payImplement = null;

    /// <summary>
    /// Order id for the charge analytics: Pay sets it from the current UTC ticks, and
    /// PaymentSuccessStatistics reports success under the same id. Each new Pay overwrites it.
    /// </summary>
    public long CurPurchasingOrder;

    /// <summary>
    /// In-memory coin balance. Every change is also written to the DB key "Coins" and to
    /// LocalUser.Current.Coins, so all three stay equal.
    /// </summary>
    ObscuredInt m_coinCount = 0;

    /// <summary>
    /// Purchase method used whenever a caller passes PurchaseMethod.None, and the one that the
    /// GetPaymentSubItem(int), GetShopStoreCoinsPackage() and GetDefaultSubItem lookups rely on.
    /// </summary>
    PurchaseMethod m_payingMethod = PurchaseMethod.None;

    public PurchaseMethod PayingMethod
    {
        get { return m_payingMethod; }
        set
        {
            m_payingMethod = value;
				UnityEngine.Debug.Log("[Payment]-------------------------------------- PayingMethod = " + value);
        }
    }

    public PayPriority PaymentPriority = PayPriority.SDK;

    /// <summary>
    /// Set by Pay, run once by Update when the purchase succeeds, then cleared. Restore also clears
    /// it, so restored purchases take Update's default-reward path.
    /// </summary>
    System.Action m_buyCallback = null;

    /// <summary>
    /// Stored by RegisterSubscriptionCallBack. OnUpdateSubscriptionDate calls them directly, so
    /// they must be registered before it runs.
    /// </summary>
    System.Action m_subscriptionCallback = null;
    System.Action m_subscriptionCancelCallback = null;

    /// <summary>
    /// Update calls these for purchases that arrive with no buy callback and a pay index above 6:
    /// first the index delegate, then the parameterless one.
    /// </summary>
    public System.Action myGiftPack;
    public System.Action<int> myGiftPackPayIndex;


    /// <summary>
    /// sdk里面去除不可用products
    /// </summary>
    /// <param name="productsMap"></param>
    public void RefreshAvailableProducts(Dictionary<string, int> productsMap)
    {
        // Drops every sub-item whose product id is missing from productsMap and copies the map
        // value into Order for the rest. Removing from a collection during foreach invalidates its
        // enumerator, so each removal breaks out and the whole method recurses until a pass
        // removes nothing. Example: an item with sub-items for products X and Y, and a map holding
        // only X. Pass one removes Y and recurses; pass two sets X's Order and returns.
        bool needRecall = false;
        foreach (PaymentItem item in PaymentItems)
        {
            foreach (var subItem in item.SubItems)
            {
                int order = 0;
                if (!productsMap.TryGetValue(subItem.Value.ProductId, out order))
                {
                    item.SubItems.Remove(subItem.Key);
                    needRecall = true;
                    break;
                }
                else
                {
                    // This only changes a property of the stored sub-item, not the dictionary, so
                    // the enumeration can go on.
                    item.SubItems[subItem.Key].Order = order;
                }
            }

            // An item left with no sub-items is removed from the catalog. This also forces a fresh
            // pass, because PaymentItems is being enumerated.
            if (item.SubItems.Count == 0)
            {
                PaymentItems.Remove(item);
                needRecall = true;
                break;
            }
        }

        if (needRecall)
        {
            this.RefreshAvailableProducts(productsMap);
            return;
        }
    }

    #region Client API

    public void Init()
    {
        // The saved balance is loaded before the store starts, so purchases delivered early are
        // added to the stored coins.
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;

        m_payImplement = new IAPManager();
        // Products must be registered before InitPayment, so every AddPaymentItem call has to
        // happen before Init.
        AddProductsToPayImplement();

        if (m_payImplement != null)
        {
		if (!DelayInit)
			m_payImplement.InitPayment();
		}
	}

    /// <summary>
    /// Replaces each configured PriceStr with the store's price string, but only when the
    /// implementation returns a non-empty one; otherwise the configured text stays.
    /// </summary>
    public void OnInitSucceed()
    {
        foreach (PaymentItem item in PaymentItems)
        {
            foreach (var subItem in item.SubItems)
            {
                string price = m_payImplement.GetProductPrice(subItem.Value.ProductId);
                if (price != string.Empty)
                    subItem.Value.PriceStr = price;
            }
        }
    }

    /// <summary>
    /// Registers the product id of every sub-item, across all purchase methods, with the pay
    /// implementation.
    /// </summary>
    void AddProductsToPayImplement()
    {
        foreach (PaymentItem item in PaymentItems)
        {
            foreach (var subItem in item.SubItems)
            {
                m_payImplement.AddProduct(subItem.Value.ProductId);
            }
        }
    }

    public void RenewSubscriptions()
    {
        m_payImplement.RenewSubscriptions();
    }

    public PayImplement CurremtPayImplement
    {
        get { return m_payImplement; }
    }

    #endregion

    #region PaymentItem

    public enum PaymentGiveType
    {
        Gold = 0,
        HeartLimit = 3
    }

    /// <summary>
    /// Kept in insertion order. The lookups by index, name or product id return the first match.
    /// </summary>
    List<PaymentItem> PaymentItems = new List<PaymentItem>();
    Dictionary<int, Action> m_defaultCallBackMap = new Dictionary<int, Action>();

	/// <summary>
	/// Finds the item with this pay index, or creates it (CoinPackage is true only when coins &gt;
	/// 0 at creation), then adds a sub-item for payType. A second sub-item with the same pay index
	/// and method makes Dictionary.Add throw.
	/// </summary>
	public PaymentItem AddPaymentItem(int payindex, string itemName, string productId, string priceStr, float price, int coins, PurchaseMethod payType = PurchaseMethod.None)
	{
		// A default payType takes the current PayingMethod, so that method must be set before
		// items are registered this way.
		if (payType == PurchaseMethod.None) {
			payType = this.PayingMethod;
		}
		PaymentItem entity = null;
		// The loop does not break, so if several items share the index the last one is used.
		for (int i = 0; i < PaymentItems.Count; i++) {
			if (PaymentItems [i].PayIndex == payindex) {
				entity = PaymentItems [i];
			}
		}
		if (entity == null) {
			PaymentItems.Add (new PaymentItem () {
				ItemName = itemName,
				PayIndex = payindex,
				CoinPackage = coins > 0,
			});

			entity = PaymentItems [PaymentItems.Count - 1];
		}
		entity.AddPaymentSubItem(productId, priceStr, price, payType, coins).PayItem = entity;
		return entity;
	}

	/// <summary>
	/// Creates an item with no sub-items and throws on a duplicate pay index. showInStore becomes
	/// CoinPackage, which decides whether the item is listed by GetShopStoreCoinsPackage.
	/// </summary>
	public PaymentItem AddPaymentItem(int payindex, string itemName, bool showInStore = false)
	{
		if (PaymentItems.Where(p => p.PayIndex == payindex).Count() > 0)
			throw new Exception("duplicate payindex!");

		PaymentItems.Add (new PaymentItem () {
			ItemName = itemName,
			PayIndex = payindex,
			CoinPackage = showInStore,
		});

		return PaymentItems[PaymentItems.Count - 1];
	}

	public PaymentItem GetPaymentItemByIndex(int payindex)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
                return PaymentItems[i];
        }

        return null;
    }

	public PaymentItem GetPaymentItemByName(string name)
	{
		for (int i = 0; i < PaymentItems.Count; i++)
		{
			if (PaymentItems[i].ItemName.Equals(name))
				return PaymentItems[i];
		}

		return null;
	}


	/// <summary>
	/// Returns null when the item is missing or has no sub-item for the current PayingMethod.
	/// Unlike Pay, it never falls back to another method.
	/// </summary>
	public PaymentSubItem GetPaymentSubItem(int payindex)
	{
		return PaymentItems.Where(p => p.PayIndex == payindex && p.SubItems.ContainsKey(PayingMethod))
							.Select(p => p.SubItems[PayingMethod]).FirstOrDefault();
	}

	public PaymentSubItem GetPaymentSubItem(int payindex, PurchaseMethod payMethod)
	{
		var p = PaymentItems.Where(item => item.PayIndex == payindex).FirstOrDefault();
		if (p == null)
			return null;

		if (p.SubItems.ContainsKey(payMethod))
			return p.SubItems[payMethod];

		return null;
	}

	/// <summary>
	/// Linear search over every sub-item of every item. Update uses it to find a product when no
	/// purchase is in progress.
	/// </summary>
	public PaymentSubItem GetPaymentItemProductID(string id)
	{
		foreach(var item in PaymentItems)
		{
			foreach (var subitem in item.SubItems)
			{
				if (subitem.Value.ProductId == id)
					return subitem.Value;
			}
		}

		return null;
	}

    #endregion

    /// <summary>
    /// Starts the store SDK again, for example after DelayInit skipped it or after an earlier
    /// failure.
    /// </summary>
    public void Reconnect()
    {
        if (m_payImplement != null)
        {
            m_payImplement.InitPayment();
        }
    }

    #region Coins Management

    /// <summary>
    /// Re-reads the saved balance, replacing the in-memory value with what DB holds.
    /// </summary>
    public void ReloadCoins()
    {
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;
    }

    /// <summary>
    /// Counts below 1 are ignored. The new balance is saved to DB at once, and the "LowCoinsTime"
    /// mark that ConsumeCoins sets below 100 coins is removed once the balance goes above 100.
    /// </summary>
    public void AddCoins(int count, bool bPlaySound = true)
    {
        if (count < 1)
            return;

        if (GlobalVars.UseSFX && bPlaySound == true)
        {
            AudioController.Play("Purchase");
        }

        m_coinCount += count;
        DB.SetInt("Coins", m_coinCount);
        DB.Save();

        LocalUser.Current.Coins = m_coinCount;

        if (m_coinCount > 100)
            DB.DeleteKey("LowCoinsTime");
    }

    /// <summary>
    /// Returns false with no change when count is not positive, when the balance is above
    /// 100,000,000, or when coins are short. Example: balance 150 and count 60 leave 90, add 60 to
    /// TotalCostGold and store the current ticks as "LowCoinsTime" unless that key already exists.
    /// Unlike AddCoins, this does not call DB.Save.
    /// </summary>
    public bool ConsumeCoins(int count)
    {
        if (count <= 0)
            return false;

        if (m_coinCount > 100000000)
        {
            if (GameEnviroment.Instance.EnableGA)
                Debug.LogError("Coins Error!!!");

            return false;
        }

        if (m_coinCount >= count)
        {
            m_coinCount -= count;
            LocalUser.Current.GameStatistics.TotalCostGold += count;

            DB.SetInt("Coins", m_coinCount);
            LocalUser.Current.Coins = m_coinCount;
            if (m_coinCount < 100 && !DB.HasKey("LowCoinsTime"))
                DB.SetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks);

            return true;
        }
        else
            return false;
    }

    #endregion

    #region General Pay Function

    public void BuyCoins(int index, PurchaseMethod payType = PurchaseMethod.None, Action callback = null)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true);
            return;
        }
        if (!InitPaymentSDKResult)
        {
            // When the message closes during a game mode, the player goes to the end-game UI if
            // the stage's StepLimit is 0 and the fail reason is StepLimit; otherwise the game
            // resumes.
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), true,()=> {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0
					    && GameLogic.Singleton.GetFailReason () == TGameFailReason.StepLimit)
						GameState.Instance.PopUpGameEndUI ();
					else
						GameLogic.Singleton.ResumeGame (true);
				}
			});
            return;
        }

		// With no callback, a successful coin purchase runs OnBuyCoinPackageSuccess and grants the
		// sub-item's coins.
		if (callback == null)
			callback = OnBuyCoinPackageSuccess;
		
        Pay(index, callback, payType);
    }

    /// <summary>
    /// Same checks as BuyCoins, but a null callback stays null, so on success Update picks the
    /// default reward: coins for pay index 6 or below, otherwise the gift pack delegates.
    /// </summary>
    public void BuyItem(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true);
            return;
        }
        if (!InitPaymentSDKResult)
        {
			UIMessageBox.Show(Localization.Get("PaymentNotReady"), true,()=> {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0
					    && GameLogic.Singleton.GetFailReason () == TGameFailReason.StepLimit)
						GameState.Instance.PopUpGameEndUI ();
					else
						GameLogic.Singleton.ResumeGame (true);
				}
			});
            return;
        }

        Pay(index, callback, payType);
    }
	/// <summary>
	/// Runs the same steps as BuyItem.
	/// </summary>
	public void BuyGiftBag(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
	{
        Debug.Log("mira--PaymentManager--BuyGiftBag:"+index);
		if (GameEnviroment.Instance.HideStore == 1)
		{
			UIMessageBox.Show(Localization.Get("StoreHided"), true);
			return;
		}
		if (!InitPaymentSDKResult)
		{
			UIMessageBox.Show(Localization.Get("PaymentNotReady"), true,()=> {
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
				    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
					if (GameLogic.Singleton.PlayingStageData.StepLimit == 0
					    && GameLogic.Singleton.GetFailReason () == TGameFailReason.StepLimit)
						GameState.Instance.PopUpGameEndUI ();
					else
						GameLogic.Singleton.ResumeGame (true);
				}
			});
			return;
		}

		Pay(index, callback, payType);
	}

    /// <summary>
    /// Clearing the buy callback makes purchases restored by the store go through Update's
    /// default-reward path.
    /// </summary>
    public void Restore()
    {
        m_buyCallback = null;
        m_payImplement.RestorePurchases();
    }

    /// <summary>
    /// Replaces any callbacks registered earlier.
    /// </summary>
    public void RegisterSubscriptionCallBack(Action sucCallBack, Action cancelCallBack)
    {
        Debug.Log("RegisterSubscriptionCallBack");
        m_subscriptionCallback = sucCallBack;
        m_subscriptionCancelCallback = cancelCallBack;
    }

    public bool CheckBook(int index, Action callback = null)
    {
        return false;

    }

    public void RegisterDefaultCallBack(int index, Action callback)
    {
    }

    /// <summary>
    /// 购买
    /// </summary>
    /// <param name="index"></param>
    /// <param name="callback"></param>
    /// <param name="payMethod"></param>
    public void Pay(int index, Action callback = null, PurchaseMethod payMethod = PurchaseMethod.None)
    {
        // After a failed init, Pay only restarts the init and returns; the caller has to try the
        // purchase again.
        if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.InitFailue)
        {
            m_payImplement.InitPayment();
            return;
        }

        // While the SDK is still starting, the request is dropped with no message.
        if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.Initing)
        {
            return;
        }

        m_currentPayingItem = GetPaymentItemByIndex(index);
        if (payMethod == PurchaseMethod.None)
        {
            payMethod = this.PayingMethod;
        }
        // If the item has no sub-item for the requested method, the first sub-item in dictionary
        // order is used instead. An item with no sub-items returns here, after m_currentPayingItem
        // has already been changed.
        if (!m_currentPayingItem.SubItems.TryGetValue(payMethod, out m_currentPayingSubItem))
        {
            Debug.Log("PayingMethod " + payMethod.ToString() + "  in " + m_currentPayingItem.ItemName + "  is not available!");

            if (m_currentPayingItem.SubItems.Count <= 0)
            {
                return;
            }

            m_currentPayingSubItem = m_currentPayingItem.SubItems.Values.FirstOrDefault();
            Debug.Log("Change to " + m_currentPayingSubItem.PayType.ToString());
        }

        Debug.Log("[Payment] index = " + index
                    + "  itemName = " + m_currentPayingItem.ItemName
                    + "  payindex = " + m_currentPayingItem.PayIndex);

        // Replaces any callback still waiting from an earlier purchase.
        m_buyCallback = callback;
        if (m_currentPayingItem == null)
        {
            throw new Exception("Payment method =" + PayingMethod.ToString() + " index=" + index + "  not found");
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("WantToPurchase", m_currentPayingSubItem.Price);
        }
        CurPurchasingOrder = DateTime.UtcNow.Ticks;

		// The gift gold reported to analytics is the sub-item's GiveCoins when positive. Otherwise
		// it is the sum of the Gold rewards of the first type-0 gift bag with the same PayIndex.
		// Example: GiveCoins 0 and rewards Gold 100 and Gold 50 give 150. Config errors are logged
		// and do not stop the purchase.
		int giftGold = 0;
        if (this.m_currentPayingSubItem.GiveCoins > 0)
        {
            giftGold = m_currentPayingSubItem.GiveCoins;
        }
        else
        {
			try
			{
				var gifts = CapsConfig.GiftBags.Where(p => p.type == 0 && p.PayIndex == m_currentPayingItem.PayIndex).ToList();
				if (gifts.Count > 0)
				{
					for (var j = 0; j < gifts[0].Rewards.Items.Count; j++)
					{
						if (gifts[0].Rewards.Items[j].Type == GameRewardType.Gold)
						{
							giftGold += gifts[0].Rewards.Items[j].Value;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.ToString());
			}
        }

        // In Challenge mode the charge name gets a "Challenge_" prefix; otherwise the item name is
        // used as it is.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            TDGAVirtualCurrency.OnChargeRequest(CurPurchasingOrder.ToString(),
                                                "Challenge_" + m_currentPayingItem.ItemName,
                                                m_currentPayingSubItem.Price,
                                                GameEnviroment.Instance.Currency,
                                                giftGold,
													m_currentPayingSubItem.PayType.ToString());
        }
        else
        {
            TDGAVirtualCurrency.OnChargeRequest(CurPurchasingOrder.ToString(),
                                                m_currentPayingItem.ItemName,
                                                m_currentPayingSubItem.Price,
                                                GameEnviroment.Instance.Currency,
													giftGold,
													m_currentPayingSubItem.PayType.ToString());
        }

        // The wait window is shown for up to 60 seconds, only when the implementation asks for it.
        // The purchase result handlers close it.
        if (m_payImplement.IsShowWaitUI())
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60, Localization.Get("UIPayWait"));

        // Resume ads are switched off before the purchase is handed to the store.
        GlobalVars.Ads.SetResumeAdOff(true);

        // The result comes back through OnPurchased, OnPurchaseFailed or OnPurchaseCanceled.
        m_payImplement.Purchase(m_currentPayingSubItem.ProductId, m_currentPayingSubItem.PayType);
    }

    #endregion

    /// <summary>
    /// 获取 store coins package
    /// </summary>
    /// <returns></returns>
    public List<PaymentSubItem> GetShopStoreCoinsPackage()
    {
        // Store coin packages for the current PayingMethod. Items without a sub-item for that
        // method are left out.
        return PaymentItems.Where(p => p.CoinPackage)
            .Where(p => p.SubItems.ContainsKey(PayingMethod))
                            .Select(p => p.SubItems[PayingMethod]).ToList();
    }

	public List<PaymentSubItem> GetShopStoreCoinsPackage(PurchaseMethod method)
	{
		return PaymentItems.Where(p => p.CoinPackage)
			.Where(p => p.SubItems.ContainsKey(method))
			.Select(p => p.SubItems[method]).ToList();
	}

	/// <summary>
	/// For each coin package, takes GiveCoins minus the price times 10, truncated, and returns the
	/// largest result, or 0 when there are none. Example: GiveCoins 120 at Price 9.99 gives 120 -
	/// 99 = 21.
	/// </summary>
	public int GetMaxGiveGold(PurchaseMethod method)
	{
		List<PaymentSubItem> list = GetShopStoreCoinsPackage (method);
		if (list.Count > 0) {
			return list.Max (p => p.GiveCoins - (int)(p.Price * 10));
		} else {
			return 0;
		}
	}

    /// <summary>
    /// Counts coin packages for every method, so it can be higher than the length of the
    /// GetShopStoreCoinsPackage list.
    /// </summary>
    public int GetShopStoreCoinsPackageCount()
    {
        return PaymentItems.Where(p => p.CoinPackage).Count();
    }

    /// <summary>
    /// One product for one purchase method. Order is set by RefreshAvailableProducts (default 0),
    /// and AddMaxHeartCount is read by OnBuyCoinPackageSuccess.
    /// </summary>
    public class PaymentSubItem
    {
        public string ProductId { get; set; }
        public string PriceStr { get; set; }
        public float Price { get; set; }
        public PurchaseMethod PayType { get; set; }
        public int GiveCoins { get; set; }
        public int AddMaxHeartCount = 0;
        public PaymentItem PayItem;
        public int Order { get; set; }
        public string SdkPayType { get; set; }
    }

    /// <summary>
    /// Groups the sub-items for one pay index, at most one per purchase method.
    /// </summary>
    public class PaymentItem
    {
        public PaymentItem()
        {
            this.SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
        }

        public int PayIndex { get; set; }
        public string ItemName { get; set; }
        public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; set; }
        public bool CoinPackage { get; set; }
        public string adjustKey { get; set; }

        /// <summary>
        /// Dictionary.Add throws if this item already has a sub-item for payType.
        /// </summary>
        public PaymentSubItem AddPaymentSubItem(string productId, string priceStr, float price, PurchaseMethod payType, int coins)
        {
            PaymentSubItem item = new PaymentSubItem();
            item.ProductId = productId;
            item.PriceStr = priceStr;
            item.Price = price;
            item.GiveCoins = coins;
            item.PayItem = this;
            item.PayType = payType;
            this.SubItems.Add(payType, item);
            return item;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when the item has no sub-item for the
        /// current PayingMethod.
        /// </summary>
        public PaymentSubItem GetDefaultSubItem()
        {
            return SubItems[PaymentManager.GetInstance().PayingMethod];
        }

        /// <summary>
        /// Returns the sub-item with the smallest Order (the first one on ties), or null when the
        /// item has none.
        /// </summary>
        public PaymentSubItem GetMinOrderSubItem()
        {
            PaymentSubItem result = null;
            foreach(var item in this.SubItems.Values)
            {
                if (result == null)
                    result = item;
                else if (item.Order < result.Order)
                    result = item;
            }
            return result;
        }

        /// <summary>
        /// Starts from 9999, so an item with no sub-items, or with all orders at 9999 or above,
        /// returns 9999.
        /// </summary>
        public int GetMinSubOrder()
        {
            int min = 9999;
            foreach (var item in this.SubItems.Values)
            {
                if (item.Order < min)
                    min = item.Order;
            }
            return min;
        }
    }

    /// <summary>
    /// Receipts keyed by product id, waiting for Update. A second report of the same product before
    /// Update runs makes Dictionary.Add throw.
    /// </summary>
    Dictionary<string, string> m_purchaseSucceedList = new Dictionary<string, string>();  //productId, receipt

    PaymentManager.PaymentItem m_currentPayingItem = null;
    PaymentManager.PaymentSubItem m_currentPayingSubItem = null;

    /// <summary>
    /// Running total of spending, saved to DB in Update and compared with PurchaseRemoveAds there.
    /// </summary>
    public static float PurchaseInTotal = default(float);

    public static string CoinsEvent = string.Empty;

    /// <summary>
    /// Only queues the purchase, so rewards and UI changes happen in Update rather than inside the
    /// store callback.
    /// </summary>
    public void OnPurchased(string productID, string receipt = "")
    {
        Debug.Log("mira--PaymentManager--OnPurchased:" + productID);
        m_purchaseSucceedList.Add(productID, receipt);
    }

    /// <summary>
    /// Closes the wait window, then checks the dates in order. A cancel date in or after the year
    /// threshold in the code runs the cancel callback. Otherwise, an expiry in the past while
    /// GetVipDays is -1 or more also runs the cancel callback. Otherwise, GetVipDays below 0 runs
    /// the success callback. Returns true only when a callback ran.
    /// </summary>
    public bool OnUpdateSubscriptionDate(DateTime expiredDate, DateTime cancelDate)
    {
        Debug.Log("OnUpdateSubscriptionDate + ex=" + expiredDate.ToString() + " cancel = " + cancelDate.ToString());

        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        if (cancelDate.Year >= 2017)
        {
            m_subscriptionCancelCallback();
            return true;
        }

        if (expiredDate < DateTime.Now && LocalUser.Current.GetVipDays() > -1)
        {
            m_subscriptionCancelCallback();
            return true;
        }

        if (LocalUser.Current.GetVipDays() < 0)
        {
            m_subscriptionCallback();
            return true;
        }

        return false;
    }

    public void OnPurchaseFailed(string productID, string receipt = "")
    {
        Debug.Log("mira--PaymentManager--OnPurchaseFailed:");
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        // When the message closes, the player goes back to the game the same way as in the
        // not-ready case, a TryToBuy pay score of 0 is recorded, and an interstitial ad may show
        // unless remove-ads was bought.
        UIMessageBox.Show(Localization.Get("PurchaseFailed"), true, () =>
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    if (GameLogic.Singleton.PlayingStageData.StepLimit == 0
                        && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                        GameState.Instance.PopUpGameEndUI();
                    else
                        GameLogic.Singleton.ResumeGame(true);
                }

                LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);

                string traceEvent = string.Empty;
                // Only the JellyJam skin passes a trace event name to the ad call.
                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                {
                    traceEvent = "purchaseFailed";
                }
                if (!GlobalVars.Ads.HasBuyRemoveAds && GlobalVars.Ads.ShowInsertAD(false, traceEvent))
                {
                    if (GameEnviroment.Instance.EnableGA)
                        GA_Wrapper.AddDesignEvent("Ads:PurchaseFailed");
                }
            }
            );
    }

    /// <summary>
    /// Same follow-up as a failed purchase, but it runs at once instead of when the message closes.
    /// </summary>
    public void OnPurchaseCanceled()
    {
        Debug.Log("mira--PaymentManager--OnPurchaseCanceled:");
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        UIMessageBox.Show(Localization.Get("PurchaseCancelled"), true);

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (GameLogic.Singleton.PlayingStageData.StepLimit == 0
                && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                GameState.Instance.PopUpGameEndUI();
            else
                GameLogic.Singleton.ResumeGame(true);
        }

        LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);

        string traceEvent = string.Empty;
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            traceEvent = "purchaseCancel";
        }
        if (!GlobalVars.Ads.HasBuyRemoveAds && GlobalVars.Ads.ShowInsertAD(false, traceEvent))
        {
            if (GameEnviroment.Instance.EnableGA)
                GA_Wrapper.AddDesignEvent("Ads:PurchaseCancel");
        }
    }

    /// <summary>
    /// Parameterless overload so it can be passed as the Action callback in BuyCoins.
    /// </summary>
    public void OnBuyCoinPackageSuccess()
    {
        Debug.Log("mira--PaymentManager--OnBuyCoinPackageSuccess");
        OnBuyCoinPackageSuccess(true);
    }

    /// <summary>
    /// Grants the coins of m_currentPayingSubItem, so Pay or Update must have set it. AddCoins
    /// ignores 0. Max hearts are only raised, never lowered, and only when the feature is enabled;
    /// the new value is saved to DB.
    /// </summary>
    public void OnBuyCoinPackageSuccess(bool isShowMessage)
    {
        Debug.Log("mira--PaymentManager--OnBuyCoinPackageSuccess");

        int coinCount = 0;
        CoinsEvent = "Store_Coins";

        AddCoins(m_currentPayingSubItem.GiveCoins);
        coinCount += m_currentPayingSubItem.GiveCoins;

        int maxHeartCount = 0;
        if (m_currentPayingSubItem.AddMaxHeartCount > 0
            && GameEnviroment.Instance.PurchaseExtraHeart
            && HeartManager.MaxHeartCount < m_currentPayingSubItem.AddMaxHeartCount)
        {
            HeartManager.MaxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
            maxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
            DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);
        }

        if (isShowMessage)
        {
            if (maxHeartCount > 0)
            {
                // The message gets the coin count of this purchase only.
                UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceedAndAddHeardTo6"), coinCount), false);
            }
            else
            {
                UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceed"), coinCount), false);
            }
        }
    }

    public PaymentManager.PaymentItem GetCurrentPaymentItem()
    {
        return m_currentPayingItem;
    }

    public PaymentManager.PaymentSubItem GetCurrentPaymentSubItem()
    {
        return this.m_currentPayingSubItem;
    }

    /// <summary>
    /// Has to be called regularly by its owner so queued purchases are applied. Each entry is
    /// wrapped in its own try block, so one failure does not block the rest. The queue is cleared
    /// after every entry has been handled.
    /// </summary>
    public void Update()
    {
        if (m_purchaseSucceedList.Count > 0)
        {
            Debug.Log("mira--PaymentManager--Count:" + m_purchaseSucceedList.Count);
            UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();

            foreach (var item in m_purchaseSucceedList)
            {
				try {
					PaymentSubItem entity = null;
					// While a purchase is in progress, only a receipt for that product is applied;
					// other entries are thrown away when the queue is cleared.
					if (m_currentPayingSubItem != null) {
						Debug.Log ("mira--PaymentManager--Update1当前支付不为空:" + m_currentPayingSubItem.ProductId);
						if (m_currentPayingSubItem.ProductId == item.Key) {
							entity = m_currentPayingSubItem;
						}
					} else {
						// With no purchase in progress (for example after a restore), the sub-item
						// is looked up by product id.
						entity = GetPaymentItemProductID (item.Key);
						Debug.Log ("mira--PaymentManager--Update111:" + entity.ProductId);
					}

					if (entity != null) {
						Debug.Log ("mira--PaymentManager--Update2:");
						if (LocalUser.Current.GameStatistics != null) {
							LocalUser.Current.GameStatistics.HasPayment = true;

							LocalUser.Current.GameStatistics.PayGetGolds (entity.PayItem.PayIndex, entity.GiveCoins);
							if (entity.Price > LocalUser.Current.GameStatistics.MaxPurchase) {
								LocalUser.Current.GameStatistics.MaxPurchase = entity.Price;
							}
							Debug.Log ("mira--PaymentManager--Update3:");
						}

						// A pending callback means the purchase came from Pay. Spending totals,
						// success statistics and the remove-ads threshold are updated before the
						// callback runs once.
						if (m_buyCallback != null) {
							Debug.Log ("mira--PaymentManager--Update4:" + item.Value);
							PurchaseInTotal += entity.Price;
							DB.SetFloat ("PurchaseInTotal", PurchaseInTotal);

							// 支付成功统计
							PaymentSuccessStatistics (item.Value);

							if (PurchaseInTotal >= GameEnviroment.Instance.PurchaseRemoveAds) {
								GlobalVars.Ads.HasBuyRemoveAds = true;
							}

							m_buyCallback.Invoke ();
							m_buyCallback = null;
						} else {
							// Setting the current sub-item lets OnBuyCoinPackageSuccess grant the
							// coins of this product.
							int payIndex = entity.PayItem.PayIndex;
							m_currentPayingSubItem = entity;

							Debug.Log ("mira--PaymentManager--Update5:" + item.Value + "支付的下标" + payIndex);
							if (payIndex <= 6) {
								OnBuyCoinPackageSuccess ();
							} else {
								if (myGiftPackPayIndex != null) {
									myGiftPackPayIndex (payIndex);
								}
								if (myGiftPack != null) {
									myGiftPack ();
								}
							}
						}
						// The price is truncated to an int for the pay score.
						LocalUser.Current.ChangePayScore (PayScores.Buy, (int)entity.Price);
					}
				} catch (Exception ex) {
					Debug.LogError (ex.ToString ());
				}
            }

            m_purchaseSucceedList.Clear();
        }
    }

    /// <summary>
    /// Reports a successful purchase of m_currentPayingItem to the analytics services and counts it
    /// in "PaymentCount". The stage label pads to three digits: StageAvailableCount 7 gives
    /// "Stage007".
    /// </summary>
    void PaymentSuccessStatistics(string receipt = "")
    {
        Debug.Log("mira--PaymentManager--PaymentSuccessStatistics");

		DB.SetInt("PaymentCount", DB.GetInt ("PaymentCount", 0) + 1);

        String curStage = String.Format("Stage{0:D3}", LocalUser.Current.StageAvailableCount);
        string eventName;
        if (m_currentPayingItem.CoinPackage)
        {
            eventName = "CoinPack";
        }
        else
        {
            eventName = "GiftBag";
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            // A non-empty receipt must be JSON with a "Payload" field, which is itself JSON with
            // "json" and "signature" fields. A parse error throws out to Update's catch.
            if (!String.IsNullOrEmpty(receipt))
            {
                JObject receiptResult = JObject.Parse(receipt);

                // Sent only for the JewelMania skin with an initialized Facebook SDK, and only for
                // three exact price values.
                if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania && FB.IsInitialized)
                {
                    if (m_currentPayingSubItem.Price == 4.99f)
                    {
                        FB.LogPurchase(m_currentPayingSubItem.Price, "USD", null);
                    }
                    else if (m_currentPayingSubItem.Price == 9.99f)
                    {
                        FB.LogPurchase(m_currentPayingSubItem.Price, "USD", null);
                    }
                    else if (m_currentPayingSubItem.Price == 19.99f)
                    {
                        FB.LogPurchase(m_currentPayingSubItem.Price, "USD", null);
                    }
                }

                JObject receiptPayload = JObject.Parse(receiptResult["Payload"].ToString());
                // Business events take the price in cents, truncated: 2.5 becomes 250.
                GameAnalytics.NewBusinessEventGooglePlay(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), eventName, m_currentPayingItem.ItemName, CartType, receiptPayload["json"].ToString(), receiptPayload["signature"].ToString());
            }
            else
            {
                GameAnalytics.NewBusinessEvent(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), eventName, m_currentPayingItem.ItemName, CartType);
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GA_Wrapper.AddDesignEvent("BuyCoins:Challenge"+ ChallengeManager.CurrChallengeProgress, m_currentPayingSubItem.Price);
            }
            else
            {
                GA_Wrapper.AddDesignEvent("BuyCoins:" + curStage, m_currentPayingSubItem.Price);
            }

            if (PurchaseInTotal < 0.01f)
            {
                GA_Wrapper.AddDesignEvent("FirstPay");
                GA_Wrapper.AddDesignEvent("FirstBuyPlayTime:" + m_currentPayingItem.ItemName, BaseApplication.BaseSingleton.GetPlayTime());
                GA_Wrapper.AddDesignEvent("FirstBuyStageCount:" + curStage);
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GA_Wrapper.AddDesignEvent("Challenge:FirstPay");
                }
                GA_Wrapper.AddDesignEvent("TimeStage:FirstPay" + GlobalVars.ABTest);
            }

            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", m_currentPayingSubItem.GiveCoins, "Purchase", "goldPack");
            GA_Wrapper.AddDesignEvent("TimeStage:Pay" + GlobalVars.ABTest);
        }

        // Uses the order id set by Pay, pairing with the earlier OnChargeRequest.
        TDGAVirtualCurrency.OnChargeSuccess(CurPurchasingOrder.ToString());

        // The item is copied to a local first, so a later Pay that changes m_currentPayingItem
        // does not change what the revenue callback reports.
        PaymentItem adjust = m_currentPayingItem;

        Adjust.Instance.TrackVerfyRevenue(
            () =>
            {
                Adjust.Instance.TrackRevenue(adjust.adjustKey, adjust.GetDefaultSubItem().Price);
            }
        );
    }

    #region 优先返回最小的指定index

    /// <summary>
    /// Turns the indexes into catalog items, skipping missing ones, and returns the item with the
    /// smallest GetMinSubOrder (the first on ties), or null. Example: minimum orders 3 and 1 return
    /// the second item.
    /// </summary>
    public PaymentItem GetMinOrderItem(PayIndex[] indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Length; i++)
        {
            PaymentItem item = GetPaymentItemByIndex((int)indexes[i]);
            if (item != null)
                items.Add(item);
        }

        PaymentItem result = null;
        foreach (var item in items)
        {
            if (result == null)
                result = item;
            else if (item.GetMinSubOrder() < result.GetMinSubOrder())
                result = item;
        }

        return result;
    }

    /// <summary>
    /// Same selection as the PayIndex[] overload, for plain int indexes.
    /// </summary>
    public PaymentItem GetMinOrderItem(List<int> indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Count; i++)
        {
            PaymentItem item = GetPaymentItemByIndex(indexes[i]);
            if (item != null)
                items.Add(item);
        }

        PaymentItem result = null;
        foreach (var item in items)
        {
            if (result == null)
                result = item;
            else if (item.GetMinSubOrder() < result.GetMinSubOrder())
                result = item;
        }

        return result;
    }

    #endregion
}

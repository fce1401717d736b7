/*
 * Connects the game's purchase flow to Unity IAP. Product ids are gathered first; InitPayment then
 * registers each one and starts the store, which answers through OnInitialized or
 * OnInitializeFailed. Purchase and RestorePurchases need the controller and extensions that arrive
 * in OnInitialized, so before that they fail or only log. Every store answer is passed on to
 * PaymentManager, and a finished purchase first goes through Verify for its receipt.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's binding for the app stores, on Unity IAP. PaymentManager.Init creates it, adds the
/// catalogue's product ids and starts it; the store's answers go back to PaymentManager (prices,
/// available products, purchases, failures). A paid purchase is only queued there:
/// PaymentManager.Update grants it.
/// </summary>
public class IAPManager : PayImplement, IStoreListener
{
    /// <summary>
    /// Set by Adjust.onCreate: checks a Google Play purchase (product id, purchase token,
    /// developer payload) with the Adjust purchase verification.
    /// </summary>
    public static Action<string, string, string> verifySuccess;

    /// <summary>
    /// Ids are kept unique. The builder reads this list once, in InitPayment, so any id added after
    /// a successful init is never registered.
    /// </summary>
    private readonly List<string> m_productIds = new List<string>();
    private IStoreController m_controller;
    private IExtensionProvider m_extensions;
    /// <summary>
    /// Starts as InitFailue, so a purchase before init fails at once. It becomes Initing in
    /// InitPayment, then InitSuccess or InitFailue again in the store callbacks.
    /// </summary>
    private PayImplementState m_initState = PayImplementState.InitFailue;

    public IAPManager()
    {
        // The purchase verification joins the store binding when the binding is made.
        Adjust.Instance.onCreate();
    }

    public void AddProduct(string productID)
    {
        if (!m_productIds.Contains(productID))
        {
            m_productIds.Add(productID);
        }
    }

    public PayImplementState GetInitState()
    {
        return m_initState;
    }

    public string GetProductPrice(string productID)
    {
        if (m_controller == null)
        {
            return string.Empty;
        }
        Product product = m_controller.products.WithID(productID);
        if (product == null || product.metadata == null || product.metadata.localizedPriceString == null)
        {
            return string.Empty;
        }
        return product.metadata.localizedPriceString;
    }

    public void InitPayment()
    {
        // Blocks a second start while one is pending or after one has succeeded. After a failure
        // the state is InitFailue and the controller is still null, so calling it again retries.
        if (m_initState == PayImplementState.Initing || m_controller != null)
        {
            return;
        }
        m_initState = PayImplementState.Initing;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in m_productIds)
        {
            // Every id is registered as a consumable, so returning Complete in ProcessPurchase
            // lets the same product be bought again.
            builder.AddProduct(id, ProductType.Consumable);
        }
        Debug.Log("[IAPManager] init with " + m_productIds.Count + " products");
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsShowWaitUI()
    {
        return true;
    }

    public void Purchase(string productID, PurchaseMethod payType, string sdkPayType = "")
    {
        // Both guards report the failure to PaymentManager straight away, with an empty second
        // argument, instead of waiting for a store callback.
        if (m_controller == null || m_initState != PayImplementState.InitSuccess)
        {
            Debug.Log("[IAPManager] purchase " + productID + ": the store is not initialized");
            PaymentManager.GetInstance().OnPurchaseFailed(productID, string.Empty);
            return;
        }
        Product product = m_controller.products.WithID(productID);
        // A product the store did not return, or one it marks unavailable, fails the same way.
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("[IAPManager] purchase " + productID + ": not available");
            PaymentManager.GetInstance().OnPurchaseFailed(productID, string.Empty);
            return;
        }
        Debug.Log("[IAPManager] purchase " + productID);
        // The result arrives later, through ProcessPurchase or OnPurchaseFailed.
        m_controller.InitiatePurchase(product);
    }

    public void RestorePurchases()
    {
        if (m_extensions == null)
        {
            Debug.Log("[IAPManager] restore: the store is not initialized");
            return;
        }
        // A restored purchase comes back through ProcessPurchase, as a new one does.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // The iPhone and macOS players use the Apple extension; every other platform uses
            // Google Play's.
            m_extensions.GetExtension<IAppleExtensions>().RestoreTransactions(OnRestored);
        }
        else
        {
            m_extensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(OnRestored);
        }
    }

    public void RenewSubscriptions()
    {
        // The store delivers the owned subscriptions again with their receipts.
        RestorePurchases();
    }

    private void OnRestored(bool result)
    {
        // The result is only logged; nothing goes to PaymentManager from here.
        Debug.Log("[IAPManager] restore finished: " + result);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_controller = controller;
        m_extensions = extensions;
        m_initState = PayImplementState.InitSuccess;

        // Each product the store offers, with its place in the store's list.
        var available = new Dictionary<string, int>();
        Product[] products = controller.products.all;
        for (int i = 0; i < products.Length; i++)
        {
            if (products[i].availableToPurchase)
            {
                // The value is the product's index in products.all. For example, with a
                // (available), b (unavailable) and c (available), the map is {a:0, c:2}.
                available[products[i].definition.id] = i;
            }
        }
        Debug.Log("[IAPManager] initialized, " + available.Count + " products available");
        PaymentManager payment = PaymentManager.GetInstance();
        payment.RefreshAvailableProducts(available);
        payment.OnInitSucceed();
        payment.InitPaymentSDKResult = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("[IAPManager] init failed: " + error);
        // The controller stays null, so Purchase keeps failing until InitPayment is called again
        // and succeeds.
        m_initState = PayImplementState.InitFailue;
        PaymentManager.GetInstance().InitPaymentSDKResult = false;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        string productId = product.definition.id;
        // A null receipt becomes empty; Verify skips it, and PaymentManager gets the empty string.
        string receipt = product.receipt ?? string.Empty;
        Debug.Log("[IAPManager] purchased " + productId + ", transaction " + product.transactionID);
        Verify(productId, receipt);
        PaymentManager.GetInstance().OnPurchased(productId, receipt);
        // Complete ends the transaction with the store at once, so the store does not deliver the
        // same purchase again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // The store may pass no product; the failure is then reported with an empty id.
        string productId = product != null ? product.definition.id : string.Empty;
        Debug.Log("[IAPManager] purchase " + productId + " failed: " + failureReason);
        // A cancel by the user goes to OnPurchaseCanceled, which takes no product id; every other
        // reason counts as a failure of that product.
        if (failureReason == PurchaseFailureReason.UserCancelled)
        {
            PaymentManager.GetInstance().OnPurchaseCanceled();
        }
        else
        {
            PaymentManager.GetInstance().OnPurchaseFailed(productId, string.Empty);
        }
    }

    /// <summary>
    /// Hands a Google Play receipt (its Payload holds the purchase "json") to the purchase
    /// verification, when Adjust has set it.
    /// </summary>
    private static void Verify(string productId, string receipt)
    {
        if (verifySuccess == null || string.IsNullOrEmpty(receipt))
        {
            return;
        }
        try
        {
            JObject receiptJson = JObject.Parse(receipt);
            JToken payload = receiptJson["Payload"];
            if (payload == null)
            {
                return;
            }
            // Payload and its "json" field are themselves JSON text, hence three parses. A Payload
            // that is not such JSON, or one without "json", throws and ends in the catch, so only
            // receipts of this shape reach verifySuccess.
            JObject payloadJson = JObject.Parse(payload.ToString());
            JObject purchase = JObject.Parse(payloadJson["json"].ToString());
            // A missing field becomes an empty string, so verifySuccess is still called.
            string token = (string)purchase["purchaseToken"] ?? string.Empty;
            string developerPayload = (string)purchase["developerPayload"] ?? string.Empty;
            verifySuccess(productId, token, developerPayload);
        }
        catch (Exception ex)
        {
            // The error is only logged; ProcessPurchase still passes the purchase to
            // PaymentManager afterwards.
            Debug.LogError("[IAPManager] receipt not readable: " + ex.Message);
        }
    }
}

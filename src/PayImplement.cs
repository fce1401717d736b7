/// <summary>
/// What a payment binding (an app store or a channel's SDK) offers the PaymentManager. The
/// binding reports back through PaymentManager: OnPurchased, OnPurchaseFailed, OnPurchaseCanceled,
/// OnInitSucceed and RefreshAvailableProducts.
/// </summary>
public interface PayImplement
{
    /// <summary>Registers a product id of the catalogue before InitPayment.</summary>
    void AddProduct(string productID);

    PayImplementState GetInitState();

    /// <summary>The store's price text of a product, or an empty string when it has none.</summary>
    string GetProductPrice(string productID);

    void InitPayment();

    /// <summary>True when the wait window should cover the screen while a purchase runs.</summary>
    bool IsShowWaitUI();

    /// <summary>Starts buying a product; sdkPayType is the channel SDK's own pay type, when it has one.</summary>
    void Purchase(string productID, PurchaseMethod payType, string sdkPayType = "");

    void RestorePurchases();

    void RenewSubscriptions();
}

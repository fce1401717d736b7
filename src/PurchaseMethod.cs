// The bindings name the purchase method PurchaseMethod, the catalogue (Initor) names it
// PaymentManager.PurchaseMethod: both are this one enum.
global using PurchaseMethod = PaymentManager.PurchaseMethod;

public partial class PaymentManager
{
    /// <summary>
    /// The way a product is paid for: each PaymentItem keeps one sub item per method.
    /// </summary>
    public enum PurchaseMethod
    {
        None,
        WP_MG,
        Unity_IAP,
    }
}

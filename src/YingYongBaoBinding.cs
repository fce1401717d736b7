/*
 * Implements PayImplement as a MonoBehaviour with fixed answers: initialization always counts as
 * succeeded, prices are empty and a waiting UI is requested. Purchase, restore and renewal are
 * implemented explicitly and have no effect.
 */
using UnityEngine;

public class YingYongBaoBinding :MonoBehaviour, PayImplement
{
    [DebugIPayment]
    public void AddProduct(string productID)
    {

    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    [DebugIPayment]
    public string GetProductPrice(string productID)
    {
        return string.Empty;
    }

    public void InitPayment()
    {

    }

    public bool IsShowWaitUI()
    {
        return true;
    }

    /// <summary>
    /// Because this is an explicit interface implementation, Purchase can only be called through a
    /// PayImplement reference, not on the component directly.
    /// </summary>
    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {

    }

    void PayImplement.RestorePurchases()
    {
        
    }

    void PayImplement.RenewSubscriptions()
    {
        
    }
}

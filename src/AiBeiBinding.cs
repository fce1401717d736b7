/*
 * A MonoBehaviour that fills the PayImplement contract with fixed answers. It always reports that
 * initialization succeeded, returns an empty price for every product and asks for the waiting UI.
 * Purchase, restore and renewal calls have no effect.
 */
using UnityEngine;

public class AiBeiBinding : MonoBehaviour , PayImplement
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

    public void Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {

    }


    void PayImplement.RestorePurchases()
    {
        
    }

    void PayImplement.RenewSubscriptions()
    {
        
    }
}

// Stand-in for the TalkingData Game Analytics Unity SDK: records nothing, one Debug.Log line per tracking call.
using UnityEngine;

public static class TalkingDataGA
{
    // No device: the same id every run, so a headless run is repeatable.
    private const string DeviceId = "headless-device";

    public static void OnStart(string appId, string channelId)
    {
        Debug.Log("[TalkingData] start app " + appId + " channel " + channelId);
    }

    public static string GetDeviceId()
    {
        return DeviceId;
    }
}

public enum AccountType
{
    ANONYMOUS = 0,
    REGISTERED = 1
}

public class TDGAAccount
{
    private readonly string m_accountId;

    private TDGAAccount(string accountId)
    {
        m_accountId = accountId;
    }

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("[TalkingData] account " + accountId);
        return new TDGAAccount(accountId);
    }

    public void SetAccountName(string accountName)
    {
        Debug.Log("[TalkingData] account " + m_accountId + " name " + accountName);
    }

    public void SetAccountType(AccountType type)
    {
        Debug.Log("[TalkingData] account " + m_accountId + " type " + type);
    }

    public void SetLevel(int level)
    {
        Debug.Log("[TalkingData] account " + m_accountId + " level " + level);
    }

    public void SetGameServer(string gameServer)
    {
        Debug.Log("[TalkingData] account " + m_accountId + " server " + gameServer);
    }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        Debug.Log("[TalkingData] item purchase " + item + " x" + itemNumber + " at " + priceInVirtualCurrency);
    }

    public static void OnUse(string item, int itemNumber)
    {
        Debug.Log("[TalkingData] item use " + item + " x" + itemNumber);
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        Debug.Log("[TalkingData] mission begin " + missionId);
    }

    public static void OnCompleted(string missionId)
    {
        Debug.Log("[TalkingData] mission completed " + missionId);
    }
}

public static class TDGAVirtualCurrency
{
    /// <summary>
    /// The SDK keeps this order so a later OnChargeSuccess with the same orderId can complete it;
    /// this stub keeps nothing, so OnChargeSuccess logs any orderId, with or without a request
    /// before it.
    /// </summary>
    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
    {
        Debug.Log(string.Format("[TalkingData] charge request {0} {1} {2} {3} -> {4} via {5}", orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType));
    }

    public static void OnChargeSuccess(string orderId)
    {
        Debug.Log("[TalkingData] charge success " + orderId);
    }

    public static void OnReward(double virtualCurrencyAmount, string reason)
    {
        Debug.Log("[TalkingData] reward " + virtualCurrencyAmount + " for " + reason);
    }
}

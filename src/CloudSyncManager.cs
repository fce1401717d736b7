using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Moves the player's data between the save and the cloud account (CloudLoginManager.CurrentUser).
/// Each synced attribute has a method that reads it from the save for the cloud, and may have one
/// that writes the cloud's value into the save; InitCustomerSyncMethod registers them.
/// </summary>
public class CloudSyncManager
{
    private class SyncMethod
    {
        public Func<JToken> ToCloud;
        public Action<JToken> ToClient;
    }

    private readonly Dictionary<string, SyncMethod> m_syncMethods = new Dictionary<string, SyncMethod>();

    public CloudSyncManager()
    {
        Instance = this;
    }

    public static CloudSyncManager Instance { get; private set; }

    /// <summary>Registers the attributes that are synced, each under its name in the cloud account.</summary>
    public void InitCustomerSyncMethod()
    {
        m_syncMethods.Clear();
        AddSyncMethod("AvailabeStage", () => JToken.FromObject(LocalUser.Current.StageAvailableCount), null);
        AddSyncMethod("FinishedStageCount", () => JToken.FromObject(LocalUser.Current.FinishedStageCount), null);
        AddSyncMethod("TotalStar", () => JToken.FromObject(LocalUser.Current.TotalStar), null);
        AddSyncMethod("NeedMoveHeadToNextStage", () => JToken.FromObject(LocalUser.Current.NeedMoveHeadToNextStage), null);
        AddSyncMethod("Scores", () => string.Join(",", LocalUser.Current.StageScores), null);
        AddSyncMethod("Stars", () => string.Join(",", LocalUser.Current.StageStars), null);
        AddSyncMethod("ChannelName", () => GameEnviroment.Instance.ChannelName, null);
        AddSyncMethod("DisplayName", () => LocalUser.Current.GetDisplayName(), value =>
        {
            // A name the player chose on another device comes back to this one.
            string name = value.ToString();
            if (CloudLoginManager.Instance.CurrentUser.UserType != KiiUserType.NewAnonymousUser && !string.IsNullOrEmpty(name))
            {
                LocalUser.Current.DisplayName = name;
                DB.SetString("DisplayName", name);
            }
        });
        AddSyncMethod("HeadUrl", () => CloudLoginManager.Instance.GetUserHeadStr(), value =>
        {
            // An uploaded head picture is kept by its address.
            string url = value.ToString();
            if (url.Contains("http"))
            {
                DB.SetString("HeadUrl", url);
            }
        });
    }

    private void AddSyncMethod(string name, Func<JToken> toCloud, Action<JToken> toClient)
    {
        m_syncMethods[name] = new SyncMethod { ToCloud = toCloud, ToClient = toClient };
    }

    /// <summary>Writes the cloud account's synced attributes into the save, then calls onFinished.</summary>
    public void SyncDataToClient(Action onFinished)
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        foreach (var method in m_syncMethods)
        {
            JToken value = user[method.Key];
            if (method.Value.ToClient != null && value != null && value.Type != JTokenType.Null)
            {
                method.Value.ToClient(value);
            }
        }
        if (onFinished != null)
        {
            onFinished();
        }
    }

    /// <summary>Copies the synced attributes from the save into the cloud account, before it is saved.</summary>
    public void SyncDataToCloud()
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        foreach (var method in m_syncMethods)
        {
            user[method.Key] = method.Value.ToCloud();
        }
    }
}

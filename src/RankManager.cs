using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Loads and caches the ranking of the player's challenge room from the cloud's server code: the
/// top rows, the player's rank (0: not ranked) and the number of players in the room. The list
/// holds at most 20 rows; when the player ranks below 20, rows 11 to 20 are the ten around the
/// player (MyRank - 5 to MyRank + 4), as UIChallengeList.DisplayList numbers them.
/// </summary>
public class RankManager
{
    public enum LoadingState
    {
        Idle,
        Loading,
        Succeed,
        Failed,
    }

    /// <summary>The server-code endpoint that answers a room's ranking.</summary>
    private const string RankEndPoint = "getChallengeRankList";
    private const int ListSize = 20;
    /// <summary>Seconds a loaded ranking is used before it is loaded again.</summary>
    private const float CacheSeconds = 300f;

    public static RankManager Singleton { get; private set; }

    public int MyRank { get; private set; }
    public int CurrChallengeUserCount { get; private set; }
    public LoadingState CurLoadingState { get; set; }

    private List<CloudChallenge> m_rankList = new List<CloudChallenge>();
    private bool m_hasCache;
    private float m_cacheTime;

    public RankManager()
    {
        Singleton = this;
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>
    /// Loads the ranking of the player's room and calls onFinished once it is there. A load that
    /// fails ends in Failed and calls nothing. With checkLoading, a call while a load runs does
    /// nothing; a caller that set Loading itself first passes false.
    /// </summary>
    public void InitChallengeData(Action onFinished, bool checkLoading = true)
    {
        if (checkLoading && IsLoadingRank())
        {
            return;
        }
        CurLoadingState = LoadingState.Loading;
        var user = CloudLoginManager.Instance.CurrentUser;
        var paras = new JObject();
        paras["roomId"] = user.ChallengeRoomId;
        paras["userId"] = user.Account;
        paras["count"] = ListSize;
        new CloudServerCodeEntry().Execute(RankEndPoint, paras, (json, state) =>
        {
            JToken result = json == null ? null : (json["returnedValue"] ?? json);
            if (result == null || state == null || !state.ResponseSuccess)
            {
                Debug.Log("RankManager: the challenge ranking could not be loaded");
                CurLoadingState = LoadingState.Failed;
                return;
            }
            ReadRanking(result);
            m_hasCache = true;
            m_cacheTime = Timer.GetSysTimeSinceStartUp();
            CurLoadingState = LoadingState.Succeed;
            if (onFinished != null)
            {
                onFinished();
            }
        });
    }

    private void ReadRanking(JToken result)
    {
        CurrChallengeUserCount = result.Value<int?>("userCount") ?? 0;
        MyRank = result.Value<int?>("myRank") ?? 0;
        m_rankList = new List<CloudChallenge>();
        var list = result["list"] as JArray;
        if (list == null)
        {
            return;
        }
        foreach (var row in list)
        {
            if (m_rankList.Count >= ListSize)
            {
                break;
            }
            m_rankList.Add(CloudChallenge.FromJson(row));
        }
    }

    /// <summary>True while a loaded ranking is kept and not yet too old.</summary>
    public bool IsCachedDataAvailable()
    {
        return m_hasCache;
    }

    public bool IsLoadingRank()
    {
        return CurLoadingState == LoadingState.Loading;
    }

    /// <summary>The rows of the ranking; empty until one is loaded.</summary>
    public List<CloudChallenge> GetRankList()
    {
        return m_rankList;
    }

    /// <summary>
    /// Ends the challenge run: keeps the run as today's result when it beats the stored one (more
    /// stages, or as many with a higher score), uploads the user data, and with refreshRank drops
    /// the cached ranking so the lobby loads it again.
    /// </summary>
    public void QuitChallenge(bool refreshRank)
    {
        var user = CloudLoginManager.Instance.CurrentUser;
        int progress = Mathf.Max(0, ChallengeManager.CurrChallengeProgress);
        if (progress > user.ChallengeLevel ||
            (progress == user.ChallengeLevel && ChallengeManager.CurrChallengeScore > user.ChallengeScore))
        {
            user.ChallengeLevel = progress;
            user.ChallengeScore = ChallengeManager.CurrChallengeScore;
            CloudLoginManager.Instance.UploadUserData();
        }

        if (GameEnviroment.Instance.EnableGA && ChallengeManager.CostCoinsInChallenge > 0)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:CostCoins", ChallengeManager.CostCoinsInChallenge);
        }
        ChallengeManager.CostCoinsInChallenge = 0;

        if (refreshRank)
        {
            ClearCache();
        }
    }

    public void ClearCache()
    {
        m_hasCache = false;
        m_rankList = new List<CloudChallenge>();
        MyRank = 0;
        CurrChallengeUserCount = 0;
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>Called every fixed frame: drops a ranking older than the cache time.</summary>
    public void Update()
    {
        if (m_hasCache && Timer.GetSysTimeSinceStartUp() - m_cacheTime > CacheSeconds)
        {
            m_hasCache = false;
        }
    }
}

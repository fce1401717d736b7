using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's data on the cloud server beyond the player's own account: the downloaded
/// configuration, the friends and messages (public data), friend suggestions and requests, the
/// stage rankings and the challenge rooms and rankings. Server-side work goes through the server
/// code end points (CloudServerCodeEntry), whose answer is under "returnedValue"; shared lists go
/// through buckets. Every call ends in its callbacks, a failed one in the error callback.
/// </summary>
public class CloudStore
{
    /// <summary>Seconds between two refreshes of the public data while logged in.</summary>
    private const float RefreshInterval = 300f;

    private float m_lastRefreshTime;

    public CloudStore()
    {
        Instance = this;
        ServerConfig = new CloudConfig();
        CurrLevelChallengeRankList = new List<CloudChallenge>();
        ChallengeWeekList = new List<CloudChallenge>();
        m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();
        isInitFinished = true;
    }

    public static CloudStore Instance { get; private set; }

    /// <summary>True once the store is made; the loading waits for it.</summary>
    public static bool isInitFinished;

    /// <summary>The downloaded configuration files.</summary>
    public CloudConfig ServerConfig { get; set; }

    /// <summary>The ranking of the challenge stage being played, for the rivals shown in the game.</summary>
    public List<CloudChallenge> CurrLevelChallengeRankList { get; private set; }

    /// <summary>The week's challenge ranking, best first.</summary>
    public List<CloudChallenge> ChallengeWeekList { get; private set; }

    /// <summary>The player's place in ChallengeWeekList (1 is the first); 0 when not in it.</summary>
    public int ChallengeWeekRank { get; set; }

    /// <summary>While logged in, refreshes the friends and messages every few minutes.</summary>
    public void Update()
    {
        if (CloudLoginManager.Instance == null || CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }
        if (Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime > RefreshInterval)
        {
            m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();
            CloudLoginManager.Instance.RefreshMyPublicData();
        }
    }

    /// <summary>
    /// Asks the server about the game: a newer configuration than the one kept is saved
    /// ("DownloadedConfigContent", gzipped JSON of file name to text) and added to ServerConfig.
    /// </summary>
    public void GetGameInformation(Action callback)
    {
        JObject paras = new JObject();
        paras["version"] = GameEnviroment.Instance.clientVersionNumber;
        paras["channel"] = GameEnviroment.Instance.ChannelName;
        paras["configVersion"] = DB.GetInt("DownloadedConfigVersion");
        CallServer("getGameInformation", paras, result =>
        {
            int configVersion = result.Value<int?>("ConfigVersion") ?? 0;
            string content = result.Value<string>("ConfigContent");
            if (configVersion > DB.GetInt("DownloadedConfigVersion") && !string.IsNullOrEmpty(content))
            {
                DB.SetString("DownloadedConfigContent", content);
                DB.SetInt("DownloadedConfigVersion", configVersion);
                var files = JsonConvert.DeserializeObject<Dictionary<string, string>>(ZipHelper.GZipDecompressString(content));
                foreach (var file in files)
                {
                    ServerConfig.LocalMap[file.Key] = file.Value;
                }
            }
            if (callback != null)
            {
                callback();
            }
        }, () =>
        {
            CloudLog.Log("[kiicloud] get game information failed");
        });
    }

    /// <summary>Loads the user's attributes as the server has them, their friends and their unread messages.</summary>
    public void RefreshPublicData(CloudGameUser user, Action onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["userId"] = user.UserId;
        CallServer("getPublicData", paras, result =>
        {
            JObject userJson = result["user"] as JObject;
            if (userJson != null)
            {
                user.Read(userJson);
            }
            user.ServerTime = CloudHttp.ServerTime;
            user.Friends = ReadList(result["friends"], CloudFriendData.FromJson);

            CloudBucket bucket = new CloudBucket(CloudMessageData.BucketName, BucketScope.Application);
            bucket.Query(new CloudQuery(CloudClause.Equals("ToUserId", user.UserId)), (list, state) =>
            {
                if (!state.ResponseSuccess)
                {
                    if (onError != null)
                    {
                        onError();
                    }
                    return;
                }
                user.Messages = list.Select(CloudMessageData.FromObject).ToList();
                if (onSuccess != null)
                {
                    onSuccess();
                }
            });
        }, onError);
    }

    /// <summary>True for a player fit to be suggested to others: not marked as cheating, with room for friends.</summary>
    public bool CheckUserQuality()
    {
        CloudLoginManager login = CloudLoginManager.Instance;
        return !login.CheatUser && login.CurrentUser.Friends.Count < 20;
    }

    /// <summary>The friend with that user id, or null when the player has no such friend.</summary>
    public CloudFriendData GetFriend(string userId)
    {
        return CloudLoginManager.Instance.CurrentUser.Friends.FirstOrDefault(p => p.FriendUserId == userId);
    }

    /// <summary>What the cloud shows of another player (name, head, stage reached).</summary>
    public void GetUserPublicInfo(string userId, Action<CloudFriendData> onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["userId"] = userId;
        CallServer("getUserPublicInfo", paras, result =>
        {
            if (onSuccess != null)
            {
                onSuccess(CloudFriendData.FromJson(result));
            }
        }, onError);
    }

    /// <summary>Today's suggested players, leaving out the player and their friends.</summary>
    public void GetNominationFriends(Action<List<CloudFriendNomination>> onSuccess, Action onError)
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        CloudBucket bucket = new CloudBucket("GameFriendNomination" + user.ServerTime.Year + user.ServerTime.DayOfYear, BucketScope.Application);
        bucket.Query(new CloudQuery(CloudClause.All()), (list, state) =>
        {
            if (!state.ResponseSuccess)
            {
                if (onError != null)
                {
                    onError();
                }
                return;
            }
            var nominations = list.Select(CloudFriendNomination.FromObject)
                .Where(p => p.UserId != user.UserId && !user.Friends.Any(f => f.FriendUserId == p.UserId))
                .ToList();
            if (onSuccess != null)
            {
                onSuccess(nominations);
            }
        });
    }

    /// <summary>Sends a friend request to the player with that number; onError gets the reason.</summary>
    public void SendAddGameFriendRequest(int numberId, Action onSuccess, Action<string> onError)
    {
        JObject paras = new JObject();
        paras["numberId"] = numberId;
        CallServer("findUserByNumberId", paras, result =>
        {
            string userId = result.Value<string>("UserId");
            if (string.IsNullOrEmpty(userId))
            {
                if (onError != null)
                {
                    onError("no user with number " + numberId);
                }
                return;
            }
            UploadGameMessage(userId, KiiMsgType.SendFriendRequest, null, onSuccess, () =>
            {
                if (onError != null)
                {
                    onError("the request could not be sent");
                }
            });
        }, () =>
        {
            if (onError != null)
            {
                onError("the server did not answer");
            }
        });
    }

    /// <summary>Leaves a message for another player in the "GameMessage" bucket.</summary>
    public void UploadGameMessage(string toUserId, KiiMsgType msgType, string msgData, Action onSuccess, Action onError = null)
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        CloudObject message = new CloudBucket(CloudMessageData.BucketName, BucketScope.Application).CreateNewObj();
        message["FromUserId"] = user.UserId;
        message["ToUserId"] = toUserId;
        message["MsgType"] = (int)msgType;
        message["MsgData"] = msgData ?? string.Empty;
        message["FromName"] = user.DisplayName;
        message["FromHead"] = user.HeadUrl;
        message.Save((obj, state) =>
        {
            if (state.ResponseSuccess)
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            else if (onError != null)
            {
                onError();
            }
        });
    }

    /// <summary>The world ranking of a stage (extraGroup "Riddle" for the riddle stages), best first.</summary>
    public void GetLevelScoreData(int stage, string extraGroup, Action<List<CloudLevelData>> onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["stage"] = stage;
        paras["group"] = extraGroup ?? string.Empty;
        CallServer("getLevelScoreRank", paras, result =>
        {
            if (onSuccess != null)
            {
                onSuccess(ReadList(result["list"] ?? result, CloudLevelData.FromJson));
            }
        }, onError);
    }

    /// <summary>Loads the ranking of a week of challenges into ChallengeWeekList.</summary>
    public void GetChallengeWeekRank(int week, Action onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["week"] = week;
        paras["roomId"] = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        CallServer("getChallengeWeekRank", paras, result =>
        {
            ChallengeWeekList = ReadList(result["list"] ?? result, CloudChallenge.FromJson);
            if (onSuccess != null)
            {
                onSuccess();
            }
        }, onError);
    }

    /// <summary>Puts the player in a challenge room chosen by the server; keeps the rooms it lists.</summary>
    public void AutoJoinRoom(Action onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["userId"] = CloudLoginManager.Instance.CurrentUser.UserId;
        CallServer("autoJoinRoom", paras, result => OnRoomJoined(result, onSuccess, onError), onError);
    }

    /// <summary>Moves the player to the challenge room they chose.</summary>
    public void ChangeChallengeRoom(int roomId, Action onSuccess, Action onError)
    {
        JObject paras = new JObject();
        paras["userId"] = CloudLoginManager.Instance.CurrentUser.UserId;
        paras["roomId"] = roomId;
        CallServer("changeChallengeRoom", paras, result => OnRoomJoined(result, onSuccess, onError), onError);
    }

    /// <summary>
    /// Loads the ranking of a challenge stage around a score into CurrLevelChallengeRankList; with
    /// clearOld the old stage's ranking is dropped at once, so no rival of it is shown meanwhile.
    /// </summary>
    public void GetChallengeLevelScoreRankList(int level, int score, bool clearOld)
    {
        if (clearOld)
        {
            CurrLevelChallengeRankList = new List<CloudChallenge>();
        }
        JObject paras = new JObject();
        paras["level"] = level;
        paras["score"] = score;
        paras["roomId"] = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        CallServer("getChallengeLevelScoreRankList", paras, result =>
        {
            CurrLevelChallengeRankList = ReadList(result["list"] ?? result, CloudChallenge.FromJson);
        }, null);
    }

    /// <summary>
    /// Asks the player's rank in the room for stages passed and score: keeps it in
    /// ChallengeManager.CurrChallengeRank, and the places gained in CurrChallengeRankChange.
    /// onFinished runs once the rank is there.
    /// </summary>
    public void GetMyChallengeRankByScore(int level, int score, Action onFinished)
    {
        JObject paras = new JObject();
        paras["level"] = level;
        paras["score"] = score;
        paras["roomId"] = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        CallServer("getChallengeRankByScore", paras, result =>
        {
            int rank = result.Value<int?>("rank") ?? 0;
            ChallengeManager.CurrChallengeRankChange = ChallengeManager.CurrChallengeRank > 0 && rank > 0 ? ChallengeManager.CurrChallengeRank - rank : 0;
            ChallengeManager.CurrChallengeRank = rank;
            if (onFinished != null)
            {
                onFinished();
            }
        }, null);
    }

    private void OnRoomJoined(JToken result, Action onSuccess, Action onError)
    {
        int roomId = result.Value<int?>("roomId") ?? 0;
        if (roomId == 0)
        {
            if (onError != null)
            {
                onError();
            }
            return;
        }
        CloudLoginManager.Instance.CurrentUser.ChallengeRoomId = roomId;
        if (result["rooms"] != null)
        {
            ChallengeManager.ChallengeRooms = ReadList(result["rooms"], CloudRoom.FromJson);
        }
        if (onSuccess != null)
        {
            onSuccess();
        }
    }

    /// <summary>Runs a server code end point; onSuccess gets its returned value.</summary>
    private static void CallServer(string serverPoint, JObject paras, Action<JToken> onSuccess, Action onError)
    {
        new CloudServerCodeEntry().Execute(serverPoint, paras, (json, state) =>
        {
            JToken result = json == null ? null : (json["returnedValue"] ?? json);
            if (result == null || result.Type == JTokenType.Null || state == null || !state.ResponseSuccess)
            {
                CloudLog.Log("[kiicloud] " + serverPoint + " failed");
                if (onError != null)
                {
                    onError();
                }
                return;
            }
            onSuccess(result);
        });
    }

    private static List<T> ReadList<T>(JToken list, Func<JToken, T> read)
    {
        JArray array = list as JArray;
        if (array == null)
        {
            return new List<T>();
        }
        return array.Select(read).ToList();
    }
}

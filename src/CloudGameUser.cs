using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's cloud account with the game's fields (stage reached, head, challenge results...).
/// The fields are kept as the server's JSON attributes: the indexer and the typed properties read
/// and write the same values, and Register, Update and Save send them all. Friends and Messages
/// come with the public data (CloudStore.RefreshPublicData).
/// </summary>
public class CloudGameUser : CloudUser
{
    private JObject m_data = new JObject();

    public CloudGameUser()
    {
        Friends = new List<CloudFriendData>();
        Messages = new List<CloudMessageData>();
        LoginTime = DateTime.UtcNow;
    }

    /// <summary>One attribute of the account, or null when it has none.</summary>
    public JToken this[string key]
    {
        get { return m_data[key]; }
        set { m_data[key] = value; }
    }

    public List<CloudFriendData> Friends { get; set; }

    /// <summary>The messages other players sent and this player has not read yet.</summary>
    public List<CloudMessageData> Messages { get; set; }

    /// <summary>The server's clock when the last login finished.</summary>
    public DateTime LoginTime { get; set; }

    public string DisplayName
    {
        get { return GetString("DisplayName"); }
        set { m_data["DisplayName"] = value; }
    }

    public KiiUserType UserType
    {
        get { return (KiiUserType)GetInt("UserType", 0); }
        set { m_data["UserType"] = (int)value; }
    }

    /// <summary>A head picture's address, or the number of one of the game's heads.</summary>
    public string HeadUrl
    {
        get { return GetString("HeadUrl"); }
        set { m_data["HeadUrl"] = value; }
    }

    public int AvailabeStage
    {
        get { return GetInt("AvailabeStage", 0); }
        set { m_data["AvailabeStage"] = value; }
    }

    /// <summary>The short number other players type to add this player as a friend.</summary>
    public int NumberId
    {
        get { return GetInt("NumberId", 0); }
        set { m_data["NumberId"] = value; }
    }

    /// <summary>Above 0 when the server marked the account as cheating.</summary>
    public int CheatUser
    {
        get { return GetInt("CheatUser", 0); }
        set { m_data["CheatUser"] = value; }
    }

    public int ChallengeReputation
    {
        get { return GetInt("ChallengeReputation", 0); }
        set { m_data["ChallengeReputation"] = value; }
    }

    /// <summary>Stages passed in today's challenge; -1 when the player has not played it today.</summary>
    public int ChallengeLevel
    {
        get { return GetInt("ChallengeLevel", -1); }
        set { m_data["ChallengeLevel"] = value; }
    }

    public int ChallengeScore
    {
        get { return GetInt("ChallengeScore", 0); }
        set { m_data["ChallengeScore"] = value; }
    }

    /// <summary>The challenge room the player is in; 0 when none yet.</summary>
    public int ChallengeRoomId
    {
        get { return GetInt("ChallengeRoomId", 0); }
        set { m_data["ChallengeRoomId"] = value; }
    }

    /// <summary>The stars of each stage, kept in the "Stars" attribute as "3,2,..." text.</summary>
    public StarList Stars
    {
        get
        {
            string stars = GetString("Stars");
            return new StarList(stars.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().ToInt()));
        }
    }

    /// <summary>Creates the account with its attributes; the callback gets the HTTP status (409: it exists).</summary>
    public void Register(Action<int, CloudRequestState> callback)
    {
        JObject body = (JObject)m_data.DeepClone();
        body["loginName"] = Account;
        body["password"] = Passward;
        body["displayName"] = DisplayName;
        CloudHttp.Send(HTTPMethods.Post, CloudHttp.AppUrl("/users"), "application/vnd.kii.RegistrationRequest+json", body, (json, state) =>
        {
            if (state.ResponseSuccess && json != null && json["userID"] != null)
            {
                UserId = (string)json["userID"];
            }
            ServerTime = CloudHttp.ServerTime;
            if (callback != null)
            {
                callback(state.ResponseCode, state);
            }
        });
    }

    /// <summary>Logs in with Account and Passward and loads the attributes; the callback gets null on failure.</summary>
    public void Login(Action<CloudGameUser, CloudRequestState> callback)
    {
        RequestToken((ok, state) =>
        {
            if (!ok)
            {
                if (callback != null)
                {
                    callback(null, state);
                }
                return;
            }
            Load(callback);
        });
    }

    /// <summary>Logs in with a token kept from an earlier login and loads the attributes.</summary>
    public void LoginWithToken(string token, Action<CloudGameUser, CloudRequestState> callback)
    {
        CloudInitializing.Instance.Token = token;
        Load(callback);
    }

    /// <summary>Sends the attributes to the server; the callback gets null on failure (409: the login name is taken).</summary>
    public void Update(Action<CloudGameUser, CloudRequestState> callback)
    {
        JObject body = (JObject)m_data.DeepClone();
        body["loginName"] = Account;
        body["displayName"] = DisplayName;
        CloudHttp.Send(HTTPMethods.Post, CloudHttp.AppUrl(UserPath()), "application/vnd.kii.UserUpdateRequest+json", body, (json, state) =>
        {
            ServerTime = CloudHttp.ServerTime;
            if (callback != null)
            {
                callback(state.ResponseSuccess ? this : null, state);
            }
        });
    }

    public void Save(Action onSuccess, Action onError)
    {
        Update((user, state) =>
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

    /// <summary>Deletes the account on the server.</summary>
    public void Clear(Action onSuccess, Action onError)
    {
        CloudHttp.Send(HTTPMethods.Delete, CloudHttp.AppUrl(UserPath()), null, (byte[])null, (json, state) =>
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

    /// <summary>Takes the account's attributes from the server's JSON of the user.</summary>
    public void Read(JObject json)
    {
        foreach (var property in json.Properties())
        {
            switch (property.Name)
            {
                case "userID":
                    UserId = (string)property.Value;
                    break;
                case "loginName":
                    Account = (string)property.Value;
                    break;
                case "displayName":
                    m_data["DisplayName"] = property.Value;
                    break;
                case "internalUserID":
                    break;
                default:
                    m_data[property.Name] = property.Value;
                    break;
            }
        }
    }

    private void Load(Action<CloudGameUser, CloudRequestState> callback)
    {
        CloudHttp.Send(HTTPMethods.Get, CloudHttp.AppUrl("/users/me"), null, (byte[])null, (json, state) =>
        {
            bool ok = state.ResponseSuccess && json is JObject;
            if (ok)
            {
                Read((JObject)json);
                ServerTime = CloudHttp.ServerTime;
            }
            if (callback != null)
            {
                callback(ok ? this : null, state);
            }
        });
    }

    private string UserPath()
    {
        return string.IsNullOrEmpty(UserId) ? "/users/me" : "/users/" + UserId;
    }

    private string GetString(string key)
    {
        JToken value = m_data[key];
        return value == null || value.Type == JTokenType.Null ? string.Empty : value.ToString();
    }

    private int GetInt(string key, int defaultValue)
    {
        JToken value = m_data[key];
        if (value == null || value.Type == JTokenType.Null)
        {
            return defaultValue;
        }
        int result;
        return int.TryParse(value.ToString(), out result) ? result : defaultValue;
    }

    /// <summary>The stars of the stages, with their total.</summary>
    public class StarList : List<int>
    {
        public StarList(IEnumerable<int> stars)
            : base(stars)
        {
        }

        public int Sum()
        {
            int sum = 0;
            foreach (int star in this)
            {
                sum += star;
            }
            return sum;
        }
    }
}

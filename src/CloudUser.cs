using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// A cloud account: its login name (Account) and password, and the id the server gave it.
/// Login asks the server for a token and keeps it in CloudInitializing.
/// </summary>
public class CloudUser
{
    public string Account { get; set; }

    public string Passward { get; set; }

    /// <summary>The server's id of the account; empty until it registered or logged in.</summary>
    public string UserId { get; set; }

    /// <summary>The server's clock when the account last heard from it.</summary>
    public DateTime ServerTime { get; set; }

    public CloudUser()
    {
        Account = string.Empty;
        Passward = string.Empty;
        UserId = string.Empty;
        ServerTime = DateTime.UtcNow;
    }

    /// <summary>Logs in with Account and Passward; the callback gets this user, or null on failure.</summary>
    public void Login(Action<CloudUser, CloudRequestState> callback)
    {
        RequestToken((ok, state) =>
        {
            if (callback != null)
            {
                callback(ok ? this : null, state);
            }
        });
    }

    /// <summary>
    /// Asks for an access token with the login name and password. On success the token goes to
    /// CloudInitializing and the user id is kept.
    /// </summary>
    protected void RequestToken(Action<bool, CloudRequestState> callback)
    {
        JObject body = new JObject();
        body["username"] = Account;
        body["password"] = Passward;
        string url = CloudInitializing.Instance.Url + "/api/oauth2/token";
        CloudHttp.Send(HTTPMethods.Post, url, "application/json", body, (json, state) =>
        {
            bool ok = state.ResponseSuccess && json != null && json["access_token"] != null;
            if (ok)
            {
                CloudInitializing.Instance.Token = (string)json["access_token"];
                UserId = (string)json["id"] ?? UserId;
                ServerTime = CloudHttp.ServerTime;
            }
            callback(ok, state);
        });
    }
}

using System;
using System.Globalization;
using System.Text;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// Sends one request of the cloud client to the server's REST API (paths under
/// /api/apps/{AppID}) and hands the answer back on the main thread: the JSON body, or null when
/// the request failed or had no body, with its CloudRequestState.
/// </summary>
internal static class CloudHttp
{
    /// <summary>The address of a path under the application, e.g. "/users/me".</summary>
    public static string AppUrl(string path)
    {
        return string.Format("{0}/api/apps/{1}{2}", CloudInitializing.Instance.Url, CloudInitializing.Instance.AppID, path);
    }

    public static void Send(HTTPMethods method, string url, string contentType, JToken body, Action<JToken, CloudRequestState> callback)
    {
        Send(method, url, contentType, body == null ? null : Encoding.UTF8.GetBytes(body.ToString()), callback);
    }

    public static void Send(HTTPMethods method, string url, string contentType, byte[] body, Action<JToken, CloudRequestState> callback)
    {
        HTTPRequest request = new HTTPRequest(new Uri(url), method, (req, resp) =>
        {
            CloudRequestState state = new CloudRequestState(req, resp);
            ReadServerTime(resp);
            JToken json = null;
            if (state.ResponseSuccess && !string.IsNullOrEmpty(state.DataText))
            {
                try
                {
                    json = JToken.Parse(state.DataText);
                }
                catch (Exception e)
                {
                    CloudLog.LogError(e);
                }
            }
            if (!state.ResponseSuccess)
            {
                // A request that got no answer at all is logged by CloudRequestState already.
                if (resp != null)
                {
                    CloudLog.Log("[kiicloud] " + state.Method + " " + state.Url + " failed: " + state.ResponseCode + " " + state.Message);
                }
                CloudRequestState.OnError(req);
            }
            else
            {
                CloudRequestState.OnSuccess(req);
            }
            if (callback != null)
            {
                callback(json, state);
            }
        });
        HeadLoader.Instance.SetHead(request, CloudInitializing.Instance.GetHeadParameters(), contentType);
        if (body != null)
        {
            request.RawData = body;
        }
        HTTPManager.SendRequest(request);
    }

    /// <summary>The server's clock at its last answer (its Date header); now when none came yet.</summary>
    public static DateTime ServerTime
    {
        get { return s_serverTime == DateTime.MinValue ? DateTime.UtcNow : s_serverTime; }
    }

    private static DateTime s_serverTime = DateTime.MinValue;

    private static void ReadServerTime(HTTPResponse response)
    {
        DateTime time;
        string date = response != null ? response.GetFirstHeaderValue("date") : null;
        if (date != null && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out time))
        {
            s_serverTime = time;
        }
    }
}

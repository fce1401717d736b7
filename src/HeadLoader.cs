using BestHTTP;

/// <summary>
/// Puts the headers the cloud server expects on a request: the application's id and key, the
/// user's token when there is one, and the body's content type.
/// </summary>
public class HeadLoader
{
    private static readonly HeadLoader s_instance = new HeadLoader();

    public static HeadLoader Instance
    {
        get { return s_instance; }
    }

    /// <summary>The headers of a call to a server-code end point (a JSON body).</summary>
    public void SetServerEndPointHead(HTTPRequest request, HeadParameters headPars)
    {
        SetHead(request, headPars, "application/json");
    }

    public void SetHead(HTTPRequest request, HeadParameters headPars, string contentType)
    {
        request.SetHeader("X-Kii-AppID", headPars.AppId);
        request.SetHeader("X-Kii-AppKey", headPars.Appkey);
        if (!string.IsNullOrEmpty(headPars.Token))
        {
            request.SetHeader("Authorization", "Bearer " + headPars.Token);
        }
        if (!string.IsNullOrEmpty(contentType))
        {
            request.SetHeader("Content-Type", contentType);
        }
    }
}

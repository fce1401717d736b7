/// <summary>
/// The settings of the cloud client: the server's address and type, the application's id and
/// key, and the logged-in user's token (kept in the save as "kiitoken").
/// </summary>
public class CloudInitializing
{
    /// <summary>
    /// The server's address. The game's server is not part of this build: the setting points at
    /// this machine, on a port nothing listens on, so every request fails at once.
    /// </summary>
    public const string ServerUrl = "http://127.0.0.1:1";

    private static readonly CloudInitializing s_instance = new CloudInitializing();

    private string m_token;
    private bool m_tokenLoaded;

    private CloudInitializing()
    {
        AppID = "match3game";
        AppKey = "match3gamekey";
        ServerType = CloudServerType.LandeTro;
        Url = ServerUrl;
        IsDebug = false;
    }

    public static CloudInitializing Instance
    {
        get { return s_instance; }
    }

    public string AppID { get; private set; }

    public string AppKey { get; private set; }

    public CloudServerType ServerType { get; private set; }

    public string Url { get; private set; }

    /// <summary>When true, the request bodies are kept as text in CloudRequestState.</summary>
    public bool IsDebug { get; private set; }

    /// <summary>The user's access token; read from the save on first use.</summary>
    public string Token
    {
        get
        {
            if (!m_tokenLoaded)
            {
                m_token = DB.GetString("kiitoken", string.Empty);
                m_tokenLoaded = true;
            }
            return m_token;
        }
        set
        {
            m_token = value;
            m_tokenLoaded = true;
        }
    }

    /// <summary>The header settings of a request made now.</summary>
    public HeadParameters GetHeadParameters()
    {
        HeadParameters headPars = new HeadParameters();
        headPars.AppId = AppID;
        headPars.Appkey = AppKey;
        headPars.Token = Token;
        headPars.ServerType = ServerType;
        headPars.Url = Url;
        return headPars;
    }
}

/// <summary>
/// The state of the cloud login, as CloudLoginManager reports it through OnLoginStateChange.
/// </summary>
public enum KiiLoginState
{
    OffLine,
    UnLogin,
    Logining,
    LoginSuccess,
    LoginFailed,
}

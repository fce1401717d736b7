/// <summary>
/// The step the cloud login has reached; RetryAutoLogin starts again from it.
/// </summary>
public enum KiiLoginFlow
{
    None,
    TryLoginAccount,
    TryLoginWithToken,
    TryRegisterUser,
    TryGetShareData,
    EndLogin,
}

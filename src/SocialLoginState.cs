/// <summary>
/// Where the sign-in with a social platform (Facebook) stands.
/// </summary>
public enum SocialLoginState
{
    None,
    Logining,
    Success,
    Failed,
}

/// <summary>
/// Which cloud server the client talks to: Kii's own, or the game's server that answers the same
/// API (its tokens are 60 characters or longer).
/// </summary>
public enum CloudServerType
{
    Kii,
    LandeTro,
}

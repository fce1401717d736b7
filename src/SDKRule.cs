/// <summary>
/// The ad server's settings for one ad SDK, kept by LandeTroADS beside the SDK's app id and key.
/// The SDK side of this build reads none of them.
/// </summary>
public class SDKRule
{
}

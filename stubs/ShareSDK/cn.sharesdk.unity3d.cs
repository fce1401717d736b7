// Stand-in for ShareSDK for Unity (namespace cn.sharesdk.unity3d): UIGameEnd imports it
// but the game calls nothing from it, so the namespace only has to exist.
namespace cn.sharesdk.unity3d
{
    internal static class NamespaceMarker
    {
    }
}

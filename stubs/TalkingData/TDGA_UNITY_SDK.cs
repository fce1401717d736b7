// Stand-in for the TalkingData Unity SDK's namespace TDGA_UNITY_SDK: the game imports it (UIChallengeList)
// but uses its classes from the global namespace, so it only has to exist.
namespace TDGA_UNITY_SDK
{
    internal static class NamespaceMarker
    {
    }
}

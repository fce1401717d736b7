// Stand-in for the Spine runtime for Unity (namespace Spine.Unity): UIStore imports it
// but the game calls nothing from it, so the namespace only has to exist.
namespace Spine.Unity
{
    internal static class NamespaceMarker
    {
    }
}

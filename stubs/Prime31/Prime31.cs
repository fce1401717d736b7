// Stand-in for the Prime31 plugins (namespace Prime31): HudManager imports it
// but the game calls nothing from it, so the namespace only has to exist.
namespace Prime31
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for DOTween (namespace DG.Tweening): CookyMapController and GameArea.Spreading import it
// but the game calls nothing from it, so the namespace only has to exist.
namespace DG.Tweening
{
    internal static class NamespaceMarker
    {
    }
}

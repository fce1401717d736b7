// Stand-in for the Kii Cloud SDK (namespace KiiCorp.Cloud.Storage): UIRankBottom and UIReport import it
// but the game calls nothing from it, so the namespace only has to exist.
namespace KiiCorp.Cloud.Storage
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the Scut/ZyGames client framework (namespace ZyGames.Framework.Game.Service): UIInviteFriendsPop imports it
// but the game calls nothing from it, so the namespace only has to exist.
namespace ZyGames.Framework.Game.Service
{
    internal static class NamespaceMarker
    {
    }
}

// UIChallengeRoomList and UIChallengeRuleAndReward import these namespaces; nothing of them is
// used (the cloud types are in the global namespace, as the other files use them).
namespace Assets.Game.Platform.Cloud
{
}

namespace Assets.Game.Logic.Scripts.Singleton
{
}

// Namespaces that UIGameChallengeHead imports; nothing in them is used.
namespace UIEnum
{
}

namespace FinalEnum
{
}

namespace StageManagerEnum
{
}

namespace CloudEnum
{
}

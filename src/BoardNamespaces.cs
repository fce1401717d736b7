// GameArea imports these namespaces; nothing of them is used.
namespace PassCurveUtils
{
}

namespace gamecore
{
}

// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvent (UnityEngine.Events) namespaces: the
// game imports them and uses nothing from them.
namespace UnityEngine.UI { }
namespace UnityEngine.Events { }

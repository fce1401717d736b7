// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvent (UnityEngine.Events) namespaces: the
// game imports them and uses nothing from them. A namespace exists in a library only with a type.
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace UnityEngine.Events { internal static class NamespaceMarker { } }

// Stand-ins for Unity namespaces that the scripts import but take nothing from: each needs one type to exist.
namespace UnityEngine.Audio { internal static class NamespaceMarker { } }
namespace UnityEngine.EventSystems { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions.Must { internal static class NamespaceMarker { } }

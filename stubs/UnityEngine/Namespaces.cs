// Stand-in for the UnityEngine.SceneManagement / Events / EventSystems / UI namespaces: the code imports them
// (using lines) without using a type from them; scene loads go through Application.LoadLevel*.
namespace UnityEngine.SceneManagement
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.Events
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.EventSystems
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.UI
{
	internal static class NamespaceMarker { }
}

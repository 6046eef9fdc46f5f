// Stand-in for third-party namespaces the code imports but takes no type from (Anti-Cheat Toolkit, Master Audio, AssetBundle Manager, SimpleJSON).
// A namespace reaches the game's build only through a type in it, so each holds one internal marker type.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal static class NamespaceMarker { }
}

namespace DarkTonic.MasterAudio
{
	internal static class NamespaceMarker { }
}

namespace AssetBundles
{
	internal static class NamespaceMarker { }
}

namespace SimpleJSON
{
	internal static class NamespaceMarker { }
}

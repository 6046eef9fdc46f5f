// Stand-in for the Unity engine (UnityEngine namespace): the host is not rebuilt here.
namespace UnityEngine
{
}

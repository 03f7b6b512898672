// Stand-in for the Unity engine: namespaces that the game names in its usings and takes nothing from.
namespace UnityEngine.UI
{
}

namespace UnityEngine.Networking
{
}

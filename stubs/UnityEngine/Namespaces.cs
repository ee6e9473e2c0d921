// Stand-in for the Unity engine: namespaces the project imports but uses nothing from. Each holds one internal
// placeholder so that the `using` line compiles.
namespace UnityEngine.Rendering
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Experimental.Rendering
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Audio
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Networking
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.UIElements
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Purchasing
{
	internal static class NamespacePlaceholder { }
}

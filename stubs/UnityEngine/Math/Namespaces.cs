// Stand-in for UnityEngine namespaces src/ only imports (Unity.Collections, UnityEngine.Animations, UnityEngine.SocialPlatforms, UnityEngine.Rendering.Universal).
namespace Unity.Collections
{
    internal static class E2CollectionsNamespacePlaceholder { }
}

namespace UnityEngine.Animations
{
    internal static class E2AnimationsNamespacePlaceholder { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class E2SocialPlatformsNamespacePlaceholder { }
}

namespace UnityEngine.Rendering.Universal
{
    internal static class E2UniversalNamespacePlaceholder { }
}

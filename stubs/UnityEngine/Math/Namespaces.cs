// Stand-in for UnityEngine namespaces src/ only imports (Unity.Collections, UnityEngine.Animations, UnityEngine.SocialPlatforms, UnityEngine.Rendering.Universal).
namespace Unity.Collections
{
    internal static class CollectionsNamespacePlaceholder { }
}

namespace UnityEngine.Animations
{
    internal static class AnimationsNamespacePlaceholder { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class SocialPlatformsNamespacePlaceholder { }
}

namespace UnityEngine.Rendering.Universal
{
    internal static class UniversalNamespacePlaceholder { }
}

// Stand-in for the UnityEngine.SocialPlatforms.Impl namespace (the engine is not available here).
namespace UnityEngine.SocialPlatforms.Impl
{
    // The code imports this namespace but uses nothing from it; this type only makes it exist.
    internal static class ImplNamespace
    {
    }
}

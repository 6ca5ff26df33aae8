// Stand-in for UnityEngine.AssetBundleManifest (the engine is not available here).

namespace UnityEngine
{
    /// <summary>The list of asset bundles; the AssetBundles stand-in makes it from the bundle folders.</summary>
    public class AssetBundleManifest : Object
    {
        private readonly string[] bundles;

        public AssetBundleManifest(string[] bundles)
        {
            this.bundles = bundles ?? new string[0];
        }

        public string[] GetAllAssetBundles()
        {
            return (string[])bundles.Clone();
        }
    }
}

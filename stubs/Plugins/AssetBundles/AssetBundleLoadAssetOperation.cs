// Stand-in for AssetBundles.AssetBundleLoadAssetOperation (asset bundle manager plugin; the real plugin is not available here).
namespace AssetBundles
{
    /// <summary>
    /// A load of one asset from a bundle; GetAsset gives null when the load failed.
    /// </summary>
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}

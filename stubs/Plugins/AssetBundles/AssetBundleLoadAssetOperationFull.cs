// Stand-in for AssetBundles.AssetBundleLoadAssetOperationFull (asset bundle manager plugin; the real plugin is not available here).
namespace AssetBundles
{
    /// <summary>
    /// An asset load that is finished when it is created: the asset, or an error text.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected UnityEngine.Object asset;
        protected string error;

        public AssetBundleLoadAssetOperationFull(UnityEngine.Object asset, string error)
        {
            this.asset = asset;
            this.error = error;
        }

        public override bool IsDone()
        {
            return true;
        }

        /// <summary>
        /// Null when the load succeeded.
        /// </summary>
        public string GetError()
        {
            return error;
        }

        public override T GetAsset<T>()
        {
            return asset as T;
        }
    }
}

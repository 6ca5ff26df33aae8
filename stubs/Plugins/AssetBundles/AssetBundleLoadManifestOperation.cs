// Stand-in for AssetBundles.AssetBundleLoadManifestOperation (asset bundle manager plugin; the real plugin is not available here).
namespace AssetBundles
{
    /// <summary>
    /// Waits for the platform bundle's download, then loads its manifest and marks the manager
    /// initialized. GetError tells why it failed.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        private readonly AssetBundleLoadBundleOperation download;
        private bool finished;

        public AssetBundleLoadManifestOperation(AssetBundleLoadBundleOperation download) : base(null, null)
        {
            this.download = download;
        }

        public override bool IsDone()
        {
            if (!finished && download.IsDone())
            {
                finished = true;
                if (!string.IsNullOrEmpty(download.Error))
                {
                    error = download.Error;
                }
                else
                {
                    asset = AssetBundleManager.LoadManifest();
                    AssetBundleManager.Initialized = asset != null;
                }
            }

            return finished;
        }

        public override float Progress()
        {
            return download.Progress();
        }
    }
}

// Stand-in for AssetBundles.AssetBundleLoadLevelOperation (asset bundle manager plugin; the real plugin is not available here).
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Loading a scene from a bundle: it follows the scene manager's own async load.
    /// </summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        private readonly AsyncOperation request;

        public AssetBundleLoadLevelOperation(AsyncOperation request)
        {
            this.request = request;
        }

        public override bool IsDone()
        {
            return request == null || request.isDone;
        }

        public override float Progress()
        {
            return request == null ? 1f : request.progress;
        }
    }
}

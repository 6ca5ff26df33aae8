// Stand-in for AssetBundles.AssetBundleLoadOperation (asset bundle manager plugin; the real plugin is not available here).
using System.Collections;

namespace AssetBundles
{
    /// <summary>
    /// A load the caller polls each frame with IsDone(); as an IEnumerator it can also be yielded
    /// or started as a coroutine, and then runs until it is done.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public virtual float Progress()
        {
            return IsDone() ? 1f : 0f;
        }
    }
}

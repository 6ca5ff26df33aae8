// Stand-in for AssetBundles.AssetBundleLoadBundleOperation (asset bundle manager plugin; the real plugin is not available here).
using System;
using UnityEngine.Networking;

namespace AssetBundles
{
    /// <summary>
    /// The download of one bundle: a local folder is checked at once, a remote one is fetched with
    /// an HTTP GET. Error is set when it failed.
    /// </summary>
    public class AssetBundleLoadBundleOperation : AssetBundleLoadOperation
    {
        private readonly UnityWebRequest download;
        private bool done;

        public string Error { get; private set; }

        /// <summary>
        /// A local check that has already finished; error is null when the bundle is there.
        /// </summary>
        public AssetBundleLoadBundleOperation(string error)
        {
            Error = error;
            done = true;
            if (error != null)
            {
                UnityEngine.Debug.LogError(error);
            }
        }

        /// <summary>
        /// Starts fetching url with the engine's web request; the operation is done when the answer
        /// (or the failure) arrives.
        /// </summary>
        public AssetBundleLoadBundleOperation(Uri url)
        {
            download = UnityWebRequest.Get(url.ToString());
            download.Send();
        }

        public override bool IsDone()
        {
            if (!done && download != null && download.isDone)
            {
                if (download.isError)
                {
                    Error = download.error + " (" + download.url + ")";
                }
                else if (download.responseCode >= 400)
                {
                    Error = "HTTP " + download.responseCode + " for " + download.url;
                }
                done = true;
                if (Error != null)
                {
                    UnityEngine.Debug.LogError("Failed downloading bundle: " + Error);
                }
            }

            return done;
        }
    }
}

// Stand-in for AssetBundles.AssetBundleLoadBundleOperation (asset bundle manager plugin; the real plugin is not available here).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AssetBundles
{
    /// <summary>
    /// The download of one bundle: a local folder is checked at once, a remote one is fetched with
    /// an HTTP GET. Error is set when it failed.
    /// </summary>
    public class AssetBundleLoadBundleOperation : AssetBundleLoadOperation
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        private readonly Task<string> download;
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
        /// Starts fetching url; the operation is done when the answer (or the failure) arrives.
        /// </summary>
        public AssetBundleLoadBundleOperation(Uri url)
        {
            download = Fetch(url);
        }

        private static async Task<string> Fetch(Uri url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase + " for " + url;
                    }

                    await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message + " (" + url + ")";
            }
        }

        public override bool IsDone()
        {
            if (!done && download != null && download.IsCompleted)
            {
                Error = download.Result;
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

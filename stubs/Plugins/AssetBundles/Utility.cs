// Stand-in for AssetBundles.Utility (asset bundle manager plugin; the real plugin is not available here).
using UnityEngine;

namespace AssetBundles
{
    public class Utility
    {
        /// <summary>
        /// The folder name of this platform's bundles, which is also the name of the bundle that
        /// holds the manifest: "Android", "iOS", or the player's platform without "Player"
        /// (LinuxPlayer gives "Linux").
        /// </summary>
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                default:
                    return Application.platform.ToString().Replace("Player", string.Empty);
            }
        }
    }
}

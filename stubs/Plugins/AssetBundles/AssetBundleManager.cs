// Stand-in for AssetBundles.AssetBundleManager (asset bundle manager plugin, as customised by the game; the real plugin is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    /// <summary>
    /// Bundles are folders under StreamingAssets/AssetBundles: asset A of bundle B is the file
    /// B/A.json or B/A.txt. A TextAsset request gives the file's text; a ScriptableObject request
    /// fills a new instance with JsonUtility (a top-level "$type" names a subclass of the asked
    /// type; each GameObject field it leaves empty gets the placeholder prefab "bundle/asset/field");
    /// a GameObject request gives a placeholder prefab and needs no file; B/scenes.txt lists the scenes B holds. The manifest in the
    /// platform bundle lists the bundle folders. Loaded assets are kept, so loading the same
    /// asset again gives the same object.
    /// </summary>
    public class AssetBundleManager
    {
        private const string ManifestAssetName = "assetbundlemanifest";
        private const string LocalPrefix = "file://";

        private static string baseDownloadingURL;
        private static readonly Dictionary<string, AssetBundleLoadBundleOperation> downloads = new Dictionary<string, AssetBundleLoadBundleOperation>();
        private static readonly Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();

        /// <summary>
        /// Called with a bundle's name before it is downloaded, so the game can choose where it
        /// comes from (SetSourceAssetBundleURL or SetSourceAssetBundleDirectory).
        /// </summary>
        public static Action<string> setUrlAction;

        /// <summary>
        /// Content version; stored only.
        /// </summary>
        public static int ManifestHash { get; set; }

        public static bool Initialized { get; internal set; }

        /// <summary>
        /// Where bundles are downloaded from: a "file://" folder or an http(s) URL, ending in "/".
        /// Until set it is the local bundle folder.
        /// </summary>
        public static string BaseDownloadingURL
        {
            get { return baseDownloadingURL ?? LocalPrefix + BundleFolder; }
        }

        /// <summary>
        /// StreamingAssets/AssetBundles/, where every bundle's content is read from.
        /// </summary>
        public static string BundleFolder
        {
            get { return Application.streamingAssetsPath + "/AssetBundles/"; }
        }

        /// <summary>
        /// A folder relative to StreamingAssets (e.g. "/AssetBundles/"); local bundles have no
        /// platform folder.
        /// </summary>
        public static void SetSourceAssetBundleDirectory(string relativePath)
        {
            baseDownloadingURL = LocalPrefix + Application.streamingAssetsPath + relativePath;
        }

        /// <summary>
        /// A remote folder; this platform's bundles are in its platform subfolder.
        /// </summary>
        public static void SetSourceAssetBundleURL(string url)
        {
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            baseDownloadingURL = url + Utility.GetPlatformName() + "/";
        }

        /// <summary>
        /// Downloads the platform bundle and reads its manifest; Initialized is set when that
        /// succeeded.
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            Initialized = false;
            return new AssetBundleLoadManifestOperation(DownloadAssetBundle(Utility.GetPlatformName()));
        }

        /// <summary>
        /// A bundle already downloaded (or being downloaded) is not fetched again; a failed one is.
        /// </summary>
        public static AssetBundleLoadBundleOperation DownloadAssetBundle(string bundle)
        {
            AssetBundleLoadBundleOperation operation;
            if (downloads.TryGetValue(bundle, out operation) && (!operation.IsDone() || string.IsNullOrEmpty(operation.Error)))
            {
                return operation;
            }

            if (setUrlAction != null)
            {
                setUrlAction(bundle);
            }

            string url = BaseDownloadingURL;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                operation = new AssetBundleLoadBundleOperation(new Uri(url + bundle));
            }
            else
            {
                // The platform bundle is the bundle folder itself: its manifest is made from the folders.
                string folder = url.StartsWith(LocalPrefix) ? url.Substring(LocalPrefix.Length) : url;
                string path = bundle == Utility.GetPlatformName() ? folder : folder + bundle;
                string error = Directory.Exists(path) ? null : "Failed downloading bundle " + bundle + " from " + url + ": no folder " + path;
                operation = new AssetBundleLoadBundleOperation(error);
            }

            downloads[bundle] = operation;
            return operation;
        }

        /// <summary>
        /// Download progress of a bundle in percent (0 when it was never asked for).
        /// </summary>
        public static int GetProgress(string bundle)
        {
            AssetBundleLoadBundleOperation operation;
            if (!downloads.TryGetValue(bundle, out operation))
            {
                return 0;
            }

            return (int)(operation.Progress() * 100f);
        }

        /// <summary>
        /// Forgets downloads and the manifest, so Initialize and the downloads start over. Loaded
        /// assets stay valid.
        /// </summary>
        public static void Reset()
        {
            downloads.Clear();
            Initialized = false;
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string bundle, string asset, Type type)
        {
            string key = bundle + "/" + asset + "/" + type.FullName;
            UnityEngine.Object loaded;
            if (loadedAssets.TryGetValue(key, out loaded) && loaded != null)
            {
                return new AssetBundleLoadAssetOperationFull(loaded, null);
            }

            string error;
            loaded = LoadAsset(bundle, asset, type, out error);
            if (error != null)
            {
                Debug.LogError(error);
                loaded = null;
            }
            else
            {
                loadedAssets[key] = loaded;
            }

            return new AssetBundleLoadAssetOperationFull(loaded, error);
        }

        /// <summary>
        /// Scene files are not stored: a bundle's scenes.txt lists the scenes it holds, one a line, and such a scene
        /// loads with the objects inspector.json gives it. A scene the bundle doesn't hold gives null.
        /// </summary>
        public static AssetBundleLoadOperation LoadLevelAsync(string bundle, string level, bool additive)
        {
            string scenes = BundleFolder + bundle + "/scenes.txt";
            if (!File.Exists(scenes) || Array.IndexOf(File.ReadAllLines(scenes), level) < 0)
            {
                return null;
            }

            AsyncOperation request = SceneManager.LoadSceneAsync(level, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            return new AssetBundleLoadLevelOperation(request);
        }

        /// <summary>
        /// The manifest lists every folder under the bundle folder; null when there is none.
        /// </summary>
        internal static AssetBundleManifest LoadManifest()
        {
            string root = BundleFolder;
            if (!Directory.Exists(root))
            {
                return null;
            }

            List<string> bundles = new List<string>();
            foreach (string folder in Directory.GetDirectories(root))
            {
                string name = Path.GetFileName(folder);
                if (name != Utility.GetPlatformName())
                {
                    bundles.Add(name);
                }
            }

            bundles.Sort(StringComparer.Ordinal);
            AssetBundleManifest manifest = new AssetBundleManifest(bundles.ToArray());
            manifest.name = "AssetBundleManifest";
            return manifest;
        }

        private static UnityEngine.Object LoadAsset(string bundle, string asset, Type type, out string error)
        {
            error = null;
            if (bundle == Utility.GetPlatformName() && string.Equals(asset, ManifestAssetName, StringComparison.OrdinalIgnoreCase))
            {
                AssetBundleManifest manifest = LoadManifest();
                if (manifest == null)
                {
                    error = "There is no asset bundle folder " + BundleFolder;
                }

                return manifest;
            }

            // Models and other prefabs are not stored: a placeholder stands in for them.
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                return Engine.CreatePlaceholder(asset);
            }

            string folder = BundleFolder + bundle;
            if (!Directory.Exists(folder))
            {
                error = "Asset bundle " + bundle + " is not loaded (no folder " + folder + ")";
                return null;
            }

            string path = FindAssetFile(folder, asset);
            if (path == null)
            {
                error = "There is no asset with name \"" + asset + "\" in " + bundle;
                return null;
            }

            string text = File.ReadAllText(path);
            if (type == typeof(TextAsset) || type == typeof(UnityEngine.Object))
            {
                TextAsset textAsset = new TextAsset(text);
                textAsset.name = asset;
                return textAsset;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type assetType = GetAssetType(text, type, out error);
                if (assetType == null)
                {
                    error = "Asset " + asset + " in " + bundle + ": " + error;
                    return null;
                }

                ScriptableObject scriptable = ScriptableObject.CreateInstance(assetType);
                JsonUtility.FromJsonOverwrite(text, scriptable);
                scriptable.name = asset;
                // Models are not stored either: each model field the file leaves empty gets a placeholder prefab.
                foreach (FieldInfo field in assetType.GetFields())
                {
                    if (field.FieldType == typeof(GameObject) && field.GetValue(scriptable) == null)
                    {
                        field.SetValue(scriptable, Engine.CreatePlaceholder(bundle + "/" + asset + "/" + field.Name));
                    }
                }
                return scriptable;
            }

            error = "Asset " + asset + " in " + bundle + " cannot be loaded as " + type.Name;
            return null;
        }

        /// <summary>
        /// asset.json, then asset.txt; the name is matched without case when the exact file is missing.
        /// </summary>
        private static string FindAssetFile(string folder, string asset)
        {
            foreach (string extension in new string[] { ".json", ".txt" })
            {
                string path = Path.Combine(folder, asset + extension);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            foreach (string path in Directory.GetFiles(folder))
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if ((extension == ".json" || extension == ".txt") && string.Equals(Path.GetFileNameWithoutExtension(path), asset, StringComparison.OrdinalIgnoreCase))
                {
                    return path;
                }
            }

            return null;
        }

        /// <summary>
        /// The asked type, or the subclass named by a top-level "$type" property (class name).
        /// </summary>
        private static Type GetAssetType(string text, Type requested, out string error)
        {
            error = null;
            string typeName = null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    JsonElement element;
                    if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("$type", out element))
                    {
                        typeName = element.GetString();
                    }
                }
            }
            catch (JsonException e)
            {
                error = "invalid JSON: " + e.Message;
                return null;
            }

            if (string.IsNullOrEmpty(typeName) || typeName == requested.Name || typeName == requested.FullName)
            {
                return requested;
            }

            // The subclass lives beside the class the code asks for.
            Type candidate = requested.Assembly.GetType(typeName);
            if (candidate != null && requested.IsAssignableFrom(candidate) && !candidate.IsAbstract)
            {
                return candidate;
            }

            error = "$type " + typeName + " is not a " + requested.Name;
            return null;
        }
    }
}

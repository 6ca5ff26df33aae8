// Stand-in for UnityEngine.Resources (the engine is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Loads from Application.dataPath/Resources/&lt;path&gt;.json|.txt: a TextAsset, or a ScriptableObject of the
    /// asked type filled by JsonUtility. An untyped load of a .json whose object has "$type" (a project
    /// ScriptableObject class name) gives that ScriptableObject. GameObjects are placeholder prefabs; other
    /// assets (Sprite, Material...) are blank instances. Loaded assets are cached per path and type.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, null);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance == typeof(Object) ? null : systemTypeInstance;
            if (type == typeof(GameObject) || (type != null && typeof(Component).IsAssignableFrom(type)))
            {
                // The placeholder prefab is made for any path without checking that a file exists,
                // so GameObject and Component loads here never signal a missing asset, whereas
                // Unity's Resources.Load returns null when nothing is stored at the path.
                GameObject prefab = Placeholders.Prefab(path);
                return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            string key = path + "|" + (type == null ? "" : type.FullName);
            Object asset;
            if (cache.TryGetValue(key, out asset) && !Object.IsNull(asset))
            {
                return asset;
            }
            asset = LoadAsset(path, type);
            if (!ReferenceEquals(asset, null))
            {
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                cache[key] = asset;
            }
            return asset;
        }

        private static Object LoadAsset(string path, Type type)
        {
            string file = FindFile(path);
            string text = file == null ? null : File.ReadAllText(file);
            if (type == null)
            {
                if (text == null)
                {
                    // When no file is found, an untyped load gives a placeholder prefab; Unity
                    // returns null in this case.
                    return Placeholders.Prefab(path);
                }
                Type declared = file.EndsWith(".json") ? DeclaredType(text) : null;
                return declared != null ? FromJson(text, declared) : new TextAsset(text);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return text == null ? null : new TextAsset(text);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (text == null)
                {
                    return null;
                }
                Type declared = DeclaredType(text);
                return FromJson(text, declared != null && type.IsAssignableFrom(declared) ? declared : type);
            }
            try
            {
                // Any other engine type gives a blank instance without looking for a file; Unity
                // returns null when no asset of that type exists at the path.
                return Activator.CreateInstance(type, true) as Object;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Object FromJson(string text, Type type)
        {
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            if (asset != null)
            {
                JsonUtility.FromJsonOverwrite(text, asset);
            }
            return asset;
        }

        private static string FindFile(string path)
        {
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            foreach (string extension in new[] { ".json", ".txt" })
            {
                if (File.Exists(basePath + extension))
                {
                    return basePath + extension;
                }
            }
            return null;
        }

        /// <summary>The project ScriptableObject class a JSON object names in "$type", if any.</summary>
        private static Type DeclaredType(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    JsonElement name;
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("$type", out name) && name.ValueKind == JsonValueKind.String)
                    {
                        return Placeholders.GameType(name.GetString(), typeof(ScriptableObject));
                    }
                }
            }
            catch (JsonException)
            {
            }
            return null;
        }
    }
}

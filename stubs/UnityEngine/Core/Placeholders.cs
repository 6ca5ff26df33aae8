// Part of the stand-in engine: placeholders for scene and prefab content that is not in the repository.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace UnityEngine
{
    /// <summary>
    /// Generic stand-ins for content the editor would have wired: null object fields of project components get
    /// a child object, a ScriptableObject or a blank asset; missing prefabs are placeholder GameObjects.
    /// </summary>
    internal static class Placeholders
    {
        internal const string GameAssemblyName = "Assembly-CSharp";
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static Dictionary<string, Type> gameTypes;

        internal static bool IsGameType(Type type)
        {
            return type.Assembly.GetName().Name == GameAssemblyName;
        }

        /// <summary>
        /// Gives each null public or [SerializeField] field of a project component whose type is a GameObject,
        /// a Component, a ScriptableObject or an asset a placeholder. A component type already being filled up the chain
        /// gets that component; other types already being filled stay null.
        /// </summary>
        internal static void Fill(Component component, HashSet<Type> chain)
        {
            HashSet<Type> inner = chain == null ? new HashSet<Type>() : new HashSet<Type>(chain);
            inner.Add(component.GetType());
            Inspector.Apply(component, inner);
            foreach (FieldInfo field in Fields(component.GetType()))
            {
                if (!Object.IsNull(field.GetValue(component) as Object))
                {
                    continue;
                }
                Object value = NewValue(component, field.FieldType, field.Name, inner);
                if (!Object.IsNull(value))
                {
                    field.SetValue(component, value);
                }
            }
        }

        /// <summary>A placeholder of that type for a field of the component: a child, a ScriptableObject or a blank asset.</summary>
        internal static Object NewValue(Component component, Type type, string name, HashSet<Type> inner)
        {
            try
            {
                if (type == typeof(GameObject))
                {
                    return NewChild(component, name);
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (!type.IsAbstract && (inner == null || !inner.Contains(type)))
                    {
                        GameObject child = NewChild(component, name);
                        return type == typeof(Transform) ? child.transformRef : child.AddComponentInternal(type, inner);
                    }
                    // A reference back up the chain (not to itself) points at the component being filled there,
                    // as the scene's would.
                    for (Transform t = component.transform.parent; inner != null && t != null; t = t.parent)
                    {
                        Component up = t.gameObject.FindComponent(type);
                        if (up != null)
                        {
                            return up;
                        }
                    }
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    if (!type.IsAbstract && (inner == null || !inner.Contains(type)))
                    {
                        return NewAsset(type, name);
                    }
                }
                else if (!type.IsAbstract && type != typeof(Object))
                {
                    return NewAsset(type, name);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>Public and [SerializeField] instance fields of engine object types, declared in project classes.</summary>
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && IsGameType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && typeof(Object).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>A marked child (with a RectTransform, which also serves as a plain Transform, so UI lookups work).</summary>
        private static GameObject NewChild(Component owner, string name)
        {
            GameObject child = new GameObject(name, owner.transform, true);
            child.placeholder = true;
            return child;
        }

        /// <summary>A ScriptableObject (filled from Resources/&lt;CreateAssetMenu fileName&gt;.json when there is one) or a blank asset.</summary>
        internal static Object NewAsset(Type type, string name)
        {
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                CreateAssetMenuAttribute menu = (CreateAssetMenuAttribute)Attribute.GetCustomAttribute(type, typeof(CreateAssetMenuAttribute));
                if (menu != null && !string.IsNullOrEmpty(menu.fileName))
                {
                    string file = Path.Combine(Application.dataPath, "Resources", menu.fileName + ".json");
                    if (File.Exists(file))
                    {
                        JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                    }
                }
            }
            else
            {
                asset = Activator.CreateInstance(type, true) as Object;
            }
            if (!ReferenceEquals(asset, null))
            {
                asset.name = name;
            }
            return asset;
        }

        /// <summary>The project class of that name deriving from baseType (an engine object type), if there is one.</summary>
        internal static Type GameType(string name, Type baseType)
        {
            if (gameTypes == null)
            {
                // The game loaded beside this engine (a process may hold several copies of both).
                AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly);
                Assembly game = null;
                foreach (Assembly a in context.Assemblies)
                {
                    if (a.GetName().Name == GameAssemblyName)
                    {
                        game = a;
                    }
                }
                if (game == null)
                {
                    try
                    {
                        game = context.LoadFromAssemblyName(new AssemblyName(GameAssemblyName));
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                gameTypes = new Dictionary<string, Type>();
                foreach (Type t in game.GetTypes())
                {
                    if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition
                        && (!gameTypes.ContainsKey(t.Name) || string.IsNullOrEmpty(t.Namespace)))
                    {
                        gameTypes[t.Name] = t;
                    }
                }
            }
            Type type;
            return gameTypes.TryGetValue(name, out type) && baseType.IsAssignableFrom(type) ? type : null;
        }

        /// <summary>
        /// The placeholder prefab of a path (one per path): outside every scene, so it gets no messages;
        /// it carries the project component named like the path's last segment, and its root the tag, layer and components inspector.json gives.
        /// </summary>
        internal static GameObject Prefab(string path)
        {
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab) && !Object.IsNull(prefab))
            {
                return prefab;
            }
            string name = path.Substring(path.LastIndexOf('/') + 1);
            prefab = new GameObject(name, null, true);
            prefab.placeholder = true;
            string child = Inspector.PrefabValue(path, "$prefabs");
            Type type = GameType(child ?? name, typeof(Component));
            if (type != null)
            {
                GameObject holder = prefab;
                if (child != null)
                {
                    holder = new GameObject(child, prefab.transform, true);
                    holder.placeholder = true;
                }
                holder.AddComponentInternal(type, null);
            }
            prefab.tag = Inspector.PrefabValue(path, "$tags");
            string layer = Inspector.PrefabValue(path, "$layers");
            prefab.layer = layer == null ? 0 : LayerMask.NameToLayer(layer);
            Inspector.FillPrefab(prefab, path);
            prefabs[path] = prefab;
            return prefab;
        }
    }
}

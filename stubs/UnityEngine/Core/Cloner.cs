// Part of the stand-in engine: Object.Instantiate (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate: copies a GameObject tree (same component types, serialized fields copied, references into
    /// the tree pointed at the copy's counterparts), a ScriptableObject (serialized fields) or an asset.
    /// </summary>
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> engineFieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original)
        {
            return Clone(original, null, true);
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (!ReferenceEquals(component, null))
            {
                go = component.go;
            }
            if (!ReferenceEquals(go, null))
            {
                Dictionary<Object, Object> map = CloneTree(go, parent, worldPositionStays);
                return map[original];
            }
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                CopySerialized(original, copy, new Dictionary<Object, Object>(), 0);
            }
            else
            {
                copy = original.CloneShallow();
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static Dictionary<Object, Object> CloneTree(GameObject source, Transform parent, bool worldPositionStays)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = Build(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component from = pair.Key as Component;
                if (!ReferenceEquals(from, null) && !(from is Transform))
                {
                    CopyComponent(from, (Component)pair.Value, map);
                }
            }
            Transform t = root.transformRef;
            Transform s = source.transformRef;
            if (ReferenceEquals(parent, null) || worldPositionStays)
            {
                Vector3 position = s.position;
                Quaternion rotation = s.rotation;
                Vector3 scale = s.lossyScale;
                Attach(root, parent);
                t.position = position;
                t.rotation = rotation;
                if (!ReferenceEquals(parent, null))
                {
                    Vector3 p = parent.lossyScale;
                    scale = new Vector3(p.x == 0f ? 0f : scale.x / p.x, p.y == 0f ? 0f : scale.y / p.y, p.z == 0f ? 0f : scale.z / p.z);
                }
                t.localScl = scale;
            }
            else
            {
                Attach(root, parent);
            }
            if (root.Running)
            {
                Lifecycle.Activate(root);
            }
            return map;
        }

        private static void Attach(GameObject root, Transform parent)
        {
            if (ReferenceEquals(parent, null))
            {
                root.sceneRecord = SceneManagement.SceneManager.ActiveRecord;
                root.sceneRecord.roots.Add(root);
            }
            else
            {
                root.transformRef.parentRef = parent;
                parent.children.Add(root.transformRef);
            }
        }

        /// <summary>Makes the copy's objects and empty components (not live yet), filling map.</summary>
        private static GameObject Build(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Transform s = source.transformRef;
            RectTransform sr = s as RectTransform;
            GameObject go = new GameObject(source.name, parent, sr != null);
            go.tag = source.tag;
            go.layer = source.layer;
            go.placeholder = source.placeholder;
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            Transform t = go.transformRef;
            t.localPos = s.localPos;
            t.localRot = s.localRot;
            t.localScl = s.localScl;
            if (sr != null)
            {
                RectTransform tr = (RectTransform)t;
                tr.size = sr.size;
                tr.pivotValue = sr.pivotValue;
            }
            map[source] = go;
            map[s] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy;
                try
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    continue;
                }
                copy.go = go;
                go.components.Add(copy);
                Behaviour b = copy as Behaviour;
                if (b != null)
                {
                    b.enabledValue = ((Behaviour)c).enabledValue;
                }
                map[c] = copy;
            }
            foreach (Transform child in s.children)
            {
                Build(child.go, t, map);
            }
            return go;
        }

        private static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Engine-side (stand-in) state: plain values, engine objects and arrays/lists of them.
            foreach (FieldInfo f in EngineFields(from.GetType()))
            {
                object value = f.GetValue(from);
                Type element = SerializationRules.CollectionElement(f.FieldType);
                if (element != null)
                {
                    f.SetValue(to, CopyValue(value, f.FieldType, map, MaxDepth - 1));
                }
                else if (value is Object)
                {
                    f.SetValue(to, Remap((Object)value, map));
                }
                else if (f.FieldType.IsValueType || value is string)
                {
                    f.SetValue(to, value);
                }
            }
            CopySerialized(from, to, map, 0);
        }

        /// <summary>Instance fields declared by stand-in engine subclasses (UI, rendering...), not the core classes.</summary>
        private static FieldInfo[] EngineFields(Type type)
        {
            FieldInfo[] fields;
            if (engineFieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
            {
                if (t.Assembly != engineAssembly)
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly)
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            engineFieldCache[type] = fields;
            return fields;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        /// <summary>Copies the serialized fields (Unity's rules) of from into to.</summary>
        internal static void CopySerialized(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializationRules.SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth + 1));
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a serializable class type stays null in the copy. Unity's serializer
            // keeps no null for such classes in ordinary fields, so its clone gets a new instance
            // there.
            if (value == null || value is string || type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (value is Object)
            {
                return Remap((Object)value, map);
            }
            Type element = SerializationRules.CollectionElement(type);
            if (element != null)
            {
                List<object> items = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(CopyValue(item, element, map, depth + 1));
                }
                return SerializationRules.MakeCollection(type, element, items);
            }
            Type runtime = value.GetType();
            // Past MaxDepth, or for class values from the engine assembly, the copy shares the
            // original's object. Unity's clone never shares a serialized plain-class value with
            // its original.
            if (depth >= MaxDepth || runtime.Assembly == engineAssembly || !SerializationRules.IsSerializableType(runtime, false))
            {
                return value;
            }
            // The copy takes the value's runtime type, so a derived object in a base-typed field
            // stays derived. Unity serializes ordinary fields by their declared type, so the
            // derived part is lost in its clone.
            object copy = runtime.IsValueType ? value : SerializationRules.NewInstance(runtime);
            if (copy == null)
            {
                return value;
            }
            CopySerialized(value, copy, map, depth);
            return copy;
        }

        private static Object Remap(Object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            return !ReferenceEquals(value, null) && map.TryGetValue(value, out mapped) ? mapped : value;
        }
    }
}

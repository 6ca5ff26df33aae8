// Part of the stand-in engine: which fields Unity serializes (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's serialization rules, shared by JsonUtility and Instantiate: public or [SerializeField] instance
    /// fields, not static, const, readonly or [NonSerialized], of a serializable type; base class fields first.
    /// </summary>
    internal static class SerializationRules
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out fields))
                {
                    return fields;
                }
            }
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // Engine classes' own state is not serialized data (structs like Vector3 are).
                if (typeof(Object).IsAssignableFrom(t) && t.Assembly == engineAssembly)
                {
                    break;
                }
                chain.Insert(0, t);
            }
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (IsSerializableType(f.FieldType, true))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            lock (fieldCache)
            {
                fieldCache[type] = fields;
            }
            return fields;
        }

        /// <summary>Primitives, strings, enums, engine objects, [Serializable] classes/structs, and T[]/List&lt;T&gt; of those.</summary>
        internal static bool IsSerializableType(Type t, bool allowCollections)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            Type element = CollectionElement(t);
            if (element != null)
            {
                return allowCollections && IsSerializableType(element, false);
            }
            // Abstract, interface and generic field types are rejected here, even on fields marked
            // [SerializeReference], which Unity serializes polymorphically; Unity also serializes
            // concrete generic [Serializable] types, which this stub skips.
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer)
            {
                return false;
            }
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System")))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>The element type of T[] or List&lt;T&gt;, else null.</summary>
        internal static Type CollectionElement(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>A new T[] or List&lt;T&gt; holding items.</summary>
        internal static object MakeCollection(Type collectionType, Type element, List<object> items)
        {
            if (collectionType.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            IList list = (IList)Activator.CreateInstance(collectionType);
            foreach (object item in items)
            {
                list.Add(item);
            }
            return list;
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    return ScriptableObject.CreateInstance(t);
                }
                return Activator.CreateInstance(t, true);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

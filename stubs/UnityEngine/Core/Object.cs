// Stand-in for UnityEngine.Object (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object: a name, an id, and Unity's null rule (a destroyed object equals null).
    /// </summary>
    public class Object
    {
        private static int nextInstanceId;

        private int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value ?? "";
        }

        /// <summary>True when the reference is null or the object was destroyed.</summary>
        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(other, null) || !ReferenceEquals(o, null))
            {
                return this == o;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Copy of this object with a fresh id (assets and ScriptableObjects).</summary>
        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextInstanceId;
            copy.destroyed = false;
            copy.destroyPending = false;
            return copy;
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.destroyPending)
            {
                return;
            }
            obj.destroyPending = true;
            Engine.QueueDestroy(obj, Time.time + Math.Max(0f, t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Destroys the object now (GameObject and Component override this).</summary>
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (ReferenceEquals(go, null) && !ReferenceEquals(c, null))
            {
                go = c.gameObject;
            }
            if (IsNull(go))
            {
                return;
            }
            GameObject root = go.transform.root.gameObject;
            SceneManagement.SceneManager.MoveToDontDestroyOnLoad(root);
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays);
        }

        // ---- search ----

        public static T FindObjectOfType<T>() where T : Object
        {
            // Every result passes through a cast to Component, so only components can be found
            // here; Unity's FindObjectOfType and FindObjectsOfType also return other loaded
            // objects, such as GameObjects and ScriptableObjects.
            foreach (Component c in GameObject.LiveComponents(typeof(T)))
            {
                return (T)(Object)c;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            // As in FindObjectOfType, only components can end up in the array.
            foreach (Component c in GameObject.LiveComponents(typeof(T)))
            {
                found.Add((T)(Object)c);
            }
            return found.ToArray();
        }
    }
}

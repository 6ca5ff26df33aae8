// Stand-in for UnityEngine.Component (the engine is not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject; the lookups and SendMessage forward to the GameObject.
    /// </summary>
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            // A component with no GameObject gives null here; in Unity every component is attached
            // to a GameObject, so that case does not arise there.
            get { return ReferenceEquals(go, null) ? null : go.transformRef; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        internal override string GetName()
        {
            return ReferenceEquals(go, null) ? base.GetName() : go.name;
        }

        internal override void SetName(string value)
        {
            if (ReferenceEquals(go, null))
            {
                base.SetName(value);
            }
            else
            {
                go.name = value;
            }
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return go.GetComponentInChildren(type, includeInactive);
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return go.GetComponentsInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            go.SendMessage(methodName);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            go.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value)
        {
            go.SendMessage(methodName, value);
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
                return;
            }
            Behaviour b = this as Behaviour;
            if (b != null && b.enableCalled)
            {
                Lifecycle.Disable(b);
            }
            Lifecycle.DestroyComponent(this);
        }
    }
}

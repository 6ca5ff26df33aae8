// Stand-in for UnityEngine.GameObject (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// An object of a scene: a Transform, a list of components, a tag, a layer and an active flag.
    /// A root object belongs to a scene record; a root with no scene is a prefab (not live: no messages).
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal SceneRecord sceneRecord;
        /// <summary>Made as a placeholder: GetComponent adds what is missing, as the real prefab held it.</summary>
        internal bool placeholder;
        private bool active = true;
        private string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null, false)
        {
            sceneRecord = SceneManager.ActiveRecord;
            sceneRecord.roots.Add(this);
        }

        /// <summary>A new object under parent, or a prefab root (no scene) when parent is null.</summary>
        internal GameObject(string name, Transform parent, bool rect)
        {
            this.name = name;
            transformRef = rect ? new RectTransform() : new Transform();
            transformRef.go = this;
            components.Add(transformRef);
            if (!ReferenceEquals(parent, null))
            {
                transformRef.parentRef = parent;
                parent.children.Add(transformRef);
            }
        }

        public Transform transform
        {
            get { return transformRef; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Scene scene
        {
            get { return new Scene(Root.sceneRecord); }
        }

        public string tag
        {
            get { return tagValue; }
            // This stub keeps any tag name and turns null or empty into Untagged; Unity rejects a
            // name that is not in the project's tag list.
            set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// This stub keeps any int; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transformRef.parentRef;
                return active && (ReferenceEquals(p, null) || p.go.activeInHierarchy);
            }
        }

        internal GameObject Root
        {
            get { return transformRef.root.go; }
        }

        /// <summary>In a loaded scene (not a prefab) and not destroyed.</summary>
        internal bool IsLive
        {
            get
            {
                SceneRecord record = Root.sceneRecord;
                return !destroyed && record != null && record.loaded;
            }
        }

        /// <summary>Live and active in the hierarchy: its behaviours get messages.</summary>
        internal bool Running
        {
            get { return activeInHierarchy && IsLive; }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            bool before = Running;
            active = value;
            bool after = Running;
            if (!before && after)
            {
                Lifecycle.Activate(this);
            }
            else if (before && !after)
            {
                Lifecycle.Deactivate(this);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponentInternal(componentType, null);
        }

        /// <summary>Adds the component; a project component's placeholders are filled unless fill is false (the caller fills them).</summary>
        internal Component AddComponentInternal(Type type, HashSet<Type> chain, bool fill = true)
        {
            if (destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent failed: " + (type == null ? "null" : type.Name) + " is not a component type that can be added.");
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && FindComponent(needed) == null)
                    {
                        AddComponentInternal(needed, chain);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformRef is RectTransform))
                {
                    transformRef.ReplaceWith(new RectTransform());
                }
                return transformRef;
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
            c.go = this;
            components.Add(c);
            if (Placeholders.IsGameType(type))
            {
                if (fill)
                {
                    Placeholders.Fill(c, chain);
                }
            }
            else if (chain != null)
            {
                Inspector.Apply(c, chain);
            }
            if (Running)
            {
                Lifecycle.Awake(c);
                Behaviour b = c as Behaviour;
                if (b != null && b.enabled && !b.enableCalled && Running && !b.destroyed)
                {
                    Lifecycle.Enable(b);
                }
            }
            return c;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// On a placeholder, a missing addable component is added (the prefab would have held it, with the trigger
        /// collider of a trigger script), unless the object holds another kind of the same project base class: the
        /// prefab is that kind.
        /// </summary>
        private Component AddIfPlaceholder(Type type)
        {
            if (placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                for (Type b = type.BaseType; b != null && Placeholders.IsGameType(b); b = b.BaseType)
                {
                    if (FindComponent(b) != null)
                    {
                        return null;
                    }
                }
                Component added = AddComponentInternal(type, null);
                if (added != null && !Placeholders.IsGameType(type))
                {
                    Inspector.Apply(added, null);
                }
                // A script that handles trigger messages sits beside its trigger collider.
                if (Messages.Find(type, "OnTriggerEnter", typeof(Collider)) != null && FindComponent(typeof(Collider)) == null)
                {
                    AddComponentInternal(typeof(BoxCollider), null);
                }
                return added;
            }
            return null;
        }

        public Component GetComponent(Type type)
        {
            // Unity's GetComponent returns null when nothing matches and never adds a component;
            // here a placeholder may get one added.
            return FindComponent(type) ?? AddIfPlaceholder(type);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found, true);
            if (found.Count > 0 || !placeholder || !includeInactive)
            {
                return found.Count > 0 ? found[0] : AddIfPlaceholder(type);
            }
            // Looked for among inactive children too: the prefab holds it on a child of its own.
            GameObject child = new GameObject(type.Name, transformRef, true);
            child.placeholder = true;
            return child.AddIfPlaceholder(type);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found, false);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in transformRef.children.ToArray())
            {
                child.go.CollectInChildren(type, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformRef; !ReferenceEquals(t, null); t = t.parentRef)
            {
                if (t.go.activeInHierarchy)
                {
                    Component c = t.go.FindComponent(typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
            }
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// Calls the method of that name (public or private, no argument or one) on every MonoBehaviour here;
        /// an inactive object receives no messages.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in activeInHierarchy ? components.ToArray() : new Component[0])
            {
                if (c.destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo method = Messages.FindByName(c.GetType(), methodName, value);
                if (method != null)
                {
                    received = true;
                    Messages.Invoke(method, c, method.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- destruction ----

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (Running)
            {
                Lifecycle.Deactivate(this);
            }
            DestroyTree();
            Transform parent = transformRef.parentRef;
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Remove(transformRef);
                transformRef.parentRef = null;
            }
            else if (sceneRecord != null)
            {
                sceneRecord.roots.Remove(this);
            }
        }

        private void DestroyTree()
        {
            foreach (Transform child in transformRef.children.ToArray())
            {
                child.go.DestroyTree();
            }
            foreach (Component c in components.ToArray())
            {
                Lifecycle.DestroyComponent(c);
            }
            destroyed = true;
        }

        // ---- search ----

        /// <summary>Every live object of the loaded scenes (and DontDestroyOnLoad), depth first.</summary>
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (SceneRecord record in SceneManager.LiveRecords())
            {
                foreach (GameObject root in record.roots.ToArray())
                {
                    foreach (GameObject go in root.SelfAndDescendants())
                    {
                        yield return go;
                    }
                }
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transformRef.children.ToArray())
            {
                foreach (GameObject go in child.go.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (!c.destroyed && type.IsInstanceOfType(c))
                        {
                            yield return c;
                        }
                    }
                }
            }
        }

        /// <summary>The active object of that name ("a/b" names a child b of a).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in LiveObjects())
            {
                if (go.activeInHierarchy && go.MatchesPath(parts, name.StartsWith("/")))
                {
                    return go;
                }
            }
            return null;
        }

        private bool MatchesPath(string[] parts, bool fromRoot)
        {
            Transform t = transformRef;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (ReferenceEquals(t, null) || t.go.name != parts[i])
                {
                    return false;
                }
                t = t.parentRef;
            }
            return !fromRoot || ReferenceEquals(t, null);
        }

        /// <summary>
        /// In this stub a tag name that is not defined only finds no match; Unity throws a
        /// UnityException for it, as it does in FindGameObjectsWithTag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }
    }
}

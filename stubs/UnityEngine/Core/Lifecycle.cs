// Part of the stand-in engine: when components get Awake, OnEnable, OnDisable and OnDestroy (the engine is not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Awake (once, when the object is first live and active), OnEnable/OnDisable (with enabled and the active
    /// state), Start (queued, before the first Update) and OnDestroy (only after Awake), as Unity orders them.
    /// </summary>
    internal static class Lifecycle
    {
        /// <summary>Awoken behaviours, in creation order: the frame loop updates these.</summary>
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();

        internal static void Awake(Component c)
        {
            if (c.awoken || c.destroyed)
            {
                return;
            }
            c.awoken = true;
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                behaviours.Add(b);
                Inspector.WireClick(b);
                Messages.Call(b, "Awake");
            }
        }

        internal static void Enable(Behaviour b)
        {
            b.enableCalled = true;
            if (!b.started && !pendingStart.Contains(b))
            {
                pendingStart.Add(b);
            }
            Messages.Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            b.enableCalled = false;
            Messages.Call(b, "OnDisable");
        }

        /// <summary>The object became live and active: Awake and OnEnable down the tree.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.Running)
                {
                    return;
                }
                if (c.destroyed)
                {
                    continue;
                }
                Awake(c);
                Behaviour b = c as Behaviour;
                if (b != null && b.enabledValue && !b.enableCalled && !b.destroyed && go.Running)
                {
                    Enable(b);
                }
            }
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                if (child.go.activeSelf && go.Running)
                {
                    Activate(child.go);
                }
            }
        }

        /// <summary>The object stopped being active: OnDisable down the tree, and its coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.enableCalled)
                {
                    Disable(b);
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (!ReferenceEquals(mb, null))
                {
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                if (child.go.activeSelf)
                {
                    Deactivate(child.go);
                }
            }
        }

        /// <summary>OnDestroy (if it was awoken), then the component is gone.</summary>
        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.awoken && c is Behaviour)
            {
                Messages.Call(c, "OnDestroy");
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
            {
                mb.StopAllCoroutines();
            }
            c.destroyed = true;
            c.go.components.Remove(c);
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                behaviours.Remove(b);
                pendingStart.Remove(b);
            }
        }

        /// <summary>Start for every behaviour enabled since the last pass (Start may be a coroutine).</summary>
        internal static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                Behaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.started || b.destroyed || !b.enabledValue || !b.go.Running)
                    {
                        continue;
                    }
                    b.started = true;
                    IEnumerator routine = Messages.Call(b, "Start") as IEnumerator;
                    MonoBehaviour mb = b as MonoBehaviour;
                    if (routine != null && !ReferenceEquals(mb, null))
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        /// <summary>Calls a per-frame message (Update, LateUpdate) on every started, enabled, active behaviour.</summary>
        internal static void RunFrameMessage(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.started && !b.destroyed && b.enabledValue && b.go.Running && Messages.Find(b.GetType(), message) != null)
                {
                    Messages.Call(b, message);
                }
            }
        }

        /// <summary>Calls a message with one argument (OnApplicationPause) or none on every awoken behaviour.</summary>
        internal static void Broadcast(string message, object argument)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.destroyed)
                {
                    continue;
                }
                var method = Messages.Find(b.GetType(), message, argument == null ? null : argument.GetType());
                if (method != null)
                {
                    Messages.Invoke(method, b, argument == null ? null : new[] { argument });
                }
            }
        }
    }
}

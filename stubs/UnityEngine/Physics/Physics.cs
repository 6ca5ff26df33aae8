// Stand-in for UnityEngine.Physics and QueryTriggerInteraction (the engine is not available here; there is no physics engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The physics queries the code makes, against the world bounds of the enabled colliders of active objects
    /// on the layers of the mask: casts are rays (a sphere or box cast is a ray against bounds grown by the
    /// radius or half extents), nearest hit first.
    /// </summary>
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const int AllLayers = ~0;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Here a ray that starts inside a collider's bounds hits it at distance 0, and
        /// queryTriggerInteraction is ignored; Unity misses colliders the ray starts inside and
        /// honours that argument.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(ray, Vector3.zero, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        /// <summary>
        /// Hits here come sorted nearest first, while Unity's RaycastAll returns them in no set
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray, Vector3.zero, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Ray(origin, direction), Vector3.zero, maxDistance, layermask);
        }

        /// <summary>
        /// A sphere that already overlaps a collider at the origin hits here at distance 0, but
        /// Unity's SphereCast does not detect such colliders.
        /// </summary>
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray, Vector3.one * radius, maxDistance, layerMask).Length > 0;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(ray, Vector3.one * radius, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        /// <summary>
        /// Orientation is ignored, so the box stays axis-aligned here, unlike Unity.
        /// </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Ray(center, direction), halfExtents, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Colliders(layerMask))
            {
                Bounds b = collider.bounds;
                Vector3 nearest = Vector3.Max(b.min, Vector3.Min(b.max, position));
                if ((nearest - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// The physics step: a collider whose object has a script handling OnTriggerEnter is a trigger; each
        /// collider of a moving body (an object with a NavMeshAgent) whose bounds begin to meet it sends that
        /// script OnTriggerEnter(other).
        /// </summary>
        internal static void UpdateTriggers()
        {
            List<Collider> all = new List<Collider>(Colliders(AllLayers));
            List<Collider> moving = all.FindAll(c => c.gameObject.GetComponents<AI.NavMeshAgent>().Length > 0);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in all)
            {
                foreach (Behaviour b in trigger.gameObject.GetComponents<Behaviour>())
                {
                    // Unity sends OnTriggerEnter only when a collider has isTrigger set, but this
                    // stub looks only for the handler and never sends OnTriggerStay or
                    // OnTriggerExit.
                    System.Reflection.MethodInfo handler = Messages.Find(b.GetType(), "OnTriggerEnter", typeof(Collider));
                    if (handler == null || !b.isActiveAndEnabled)
                    {
                        continue;
                    }
                    foreach (Collider other in moving)
                    {
                        if (other.gameObject != trigger.gameObject && trigger.bounds.Intersects(other.bounds))
                        {
                            now.Add((trigger, other));
                            if (!touching.Contains((trigger, other)))
                            {
                                Messages.Invoke(handler, b, new object[] { other });
                            }
                        }
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Component c in GameObject.LiveComponents(typeof(Collider)))
            {
                Collider collider = (Collider)c;
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }

        /// <summary>Hits of the ray on each collider's bounds grown by grow, within maxDistance, nearest first.</summary>
        static RaycastHit[] Cast(Ray ray, Vector3 grow, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Colliders(layerMask))
            {
                Bounds b = collider.bounds;
                b.extents += grow;
                float enter;
                if (Enter(b, ray, out enter) && enter <= maxDistance)
                {
                    hits.Add(new RaycastHit(collider, ray.origin + ray.direction * enter, enter));
                }
            }
            hits.Sort((a, c) => a.distance.CompareTo(c.distance));
            return hits.ToArray();
        }

        /// <summary>The distance along the ray where it enters the box (0 when it starts inside), by slabs.</summary>
        static bool Enter(Bounds b, Ray ray, out float enter)
        {
            float near = 0f;
            float far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(ray.origin, axis);
                float d = Axis(ray.direction, axis);
                if (Math.Abs(d) < 1e-6f)
                {
                    if (o < Axis(b.min, axis) || o > Axis(b.max, axis))
                    {
                        enter = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (Axis(b.min, axis) - o) / d;
                float t2 = (Axis(b.max, axis) - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            enter = near;
            return near <= far;
        }

        static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }
}

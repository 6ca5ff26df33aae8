// Stand-in for UnityEngine.Collider (the engine is not available here; there is no physics).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A collider's shape, kept only for its world bounds; nothing collides.
    /// </summary>
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// The world-space box around the shape.
        /// </summary>
        public Bounds bounds
        {
            get { return GetWorldBounds(); }
        }

        internal virtual Bounds GetWorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>
        /// The axis-aligned box around a local box (centre, half size) after the transform.
        /// </summary>
        internal Bounds LocalBoxToWorld(Vector3 center, Vector3 halfSize)
        {
            Vector3 ax = transform.TransformVector(halfSize.x, 0f, 0f);
            Vector3 ay = transform.TransformVector(0f, halfSize.y, 0f);
            Vector3 az = transform.TransformVector(0f, 0f, halfSize.z);
            Vector3 extents = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(transform.TransformPoint(center), extents * 2f);
        }
    }
}

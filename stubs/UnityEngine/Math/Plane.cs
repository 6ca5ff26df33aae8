// Stand-in for UnityEngine.Plane (the engine is not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A plane from a unit normal and its distance from the origin (dot(normal, p) + distance = 0).
    /// </summary>
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }

        /// <summary>
        /// True when the ray meets the plane in front of its origin. enter is the distance along
        /// the ray; 0 when parallel, and negative when the plane is behind.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}

// Stand-in for UnityEngine.RaycastHit (the engine is not available here; there is no physics engine).
using System;

namespace UnityEngine
{
    /// <summary>
    /// What a cast hit: the collider, the point and the distance along the cast.
    /// </summary>
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public float distance { get { return m_Distance; } }
    }
}

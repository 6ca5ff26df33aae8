// Stand-in for UnityEngine.RaycastHit (the engine is not available here; there is no physics).
using System;

namespace UnityEngine
{
    /// <summary>
    /// What a cast hit; casts hit nothing here, so this is only ever empty.
    /// </summary>
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public float distance { get { return m_Distance; } }
    }
}

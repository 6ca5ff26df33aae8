// Stand-in for UnityEngine.CapsuleCollider (the engine is not available here; there is no physics).
using System;

namespace UnityEngine
{
    /// <summary>
    /// An upright capsule shape in local space (Unity's default: radius 0.5, height 2).
    /// </summary>
    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        internal override Bounds GetWorldBounds()
        {
            return LocalBoxToWorld(m_Center, new Vector3(m_Radius, Math.Max(m_Radius, m_Height * 0.5f), m_Radius));
        }
    }
}

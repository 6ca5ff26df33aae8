// Stand-in for UnityEngine.BoxCollider (the engine is not available here; there is no physics).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A box shape in local space (Unity's default: a unit cube at the origin).
    /// </summary>
    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Bounds GetWorldBounds()
        {
            return LocalBoxToWorld(m_Center, m_Size * 0.5f);
        }
    }
}

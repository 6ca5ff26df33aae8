// Stand-in for UnityEngine.AI.NavMeshHit (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// The result of a navigation query.
    /// </summary>
    public struct NavMeshHit
    {
        Vector3 m_Position;

        public Vector3 position
        {
            get { return m_Position; }
            internal set { m_Position = value; }
        }
    }
}

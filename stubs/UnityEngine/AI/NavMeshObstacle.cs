// Stand-in for UnityEngine.AI.NavMeshObstacle (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Holds its radius; carves nothing.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
        float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }
    }
}

// Stand-in for UnityEngine.AI.NavMeshObstacle (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// While enabled on an active object, carves the circle of its radius around it out of the mesh.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
        float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        /// <summary>
        /// A point of the mesh inside a carved circle moves out to its rim, the nearest point left on the mesh.
        /// </summary>
        internal static Vector3 Carve(Vector3 point)
        {
            foreach (Component c in GameObject.LiveComponents(typeof(NavMeshObstacle)))
            {
                NavMeshObstacle obstacle = (NavMeshObstacle)c;
                Vector3 away = point - obstacle.transform.position;
                away.y = 0f;
                if (obstacle.enabled && away.magnitude < obstacle.m_Radius)
                {
                    point += (away == Vector3.zero ? Vector3.forward : away.normalized) * obstacle.m_Radius - away;
                }
            }
            return point;
        }
    }
}

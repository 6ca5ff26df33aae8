// Stand-in for UnityEngine.AI.NavMesh (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Navigation queries over a mesh that is the top of the ground (the colliders on the Ground layer), less the
    /// circles that enabled obstacles carve out of it.
    /// </summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Finds the point of the mesh nearest the source, within maxDistance of it.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            bool found = false;
            foreach (Collider ground in Physics.OverlapSphere(sourcePosition, maxDistance, LayerMask.GetMask("Ground")))
            {
                Bounds b = ground.bounds;
                Vector3 top = NavMeshObstacle.Carve(new Vector3(Mathf.Clamp(sourcePosition.x, b.min.x, b.max.x), b.max.y, Mathf.Clamp(sourcePosition.z, b.min.z, b.max.z)));
                float distance = Vector3.Distance(top, sourcePosition);
                if (distance <= maxDistance && (!found || distance < Vector3.Distance(hit.position, sourcePosition)))
                {
                    hit.position = top;
                    found = true;
                }
            }
            return found;
        }
    }
}

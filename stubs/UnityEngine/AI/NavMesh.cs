// Stand-in for UnityEngine.AI.NavMesh (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Navigation queries over an unbounded flat mesh: every point is on it.
    /// </summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Always finds the point itself.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.position = sourcePosition;
            return true;
        }
    }
}

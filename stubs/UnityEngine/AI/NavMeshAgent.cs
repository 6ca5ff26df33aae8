// Stand-in for UnityEngine.AI.NavMeshAgent (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// An agent on an unbounded flat mesh. A path is the straight line between two points. There
    /// is no steering: an agent given a path while it updates its position arrives at the end at
    /// once, so remainingDistance (the straight distance left to the path's end) is then 0.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        float m_Speed = 3.5f;
        float m_Radius = 0.5f;
        float m_StoppingDistance;
        bool m_IsStopped;
        bool m_UpdatePosition = true;
        bool m_UpdateRotation = true;
        NavMeshPath m_Path;

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public bool isStopped
        {
            get { return m_IsStopped; }
            set { m_IsStopped = value; }
        }

        public bool updatePosition
        {
            get { return m_UpdatePosition; }
            set { m_UpdatePosition = value; }
        }

        public bool updateRotation
        {
            get { return m_UpdateRotation; }
            set { m_UpdateRotation = value; }
        }

        /// <summary>
        /// An enabled agent is always on the mesh.
        /// </summary>
        public bool isOnNavMesh
        {
            get { return enabled; }
        }

        /// <summary>
        /// There are no off-mesh links on the mesh.
        /// </summary>
        public bool isOnOffMeshLink
        {
            get { return false; }
        }

        public OffMeshLinkData currentOffMeshLinkData
        {
            get { return new OffMeshLinkData(); }
        }

        public OffMeshLinkData nextOffMeshLinkData
        {
            get { return new OffMeshLinkData(); }
        }

        /// <summary>
        /// The agent never moves by itself.
        /// </summary>
        public Vector3 velocity
        {
            get { return Vector3.zero; }
        }

        public float remainingDistance
        {
            get
            {
                if (m_Path == null || m_Path.m_Corners.Length == 0)
                {
                    return 0f;
                }
                return Vector3.Distance(transform.position, m_Path.m_Corners[m_Path.m_Corners.Length - 1]);
            }
        }

        /// <summary>
        /// The straight line from the agent to the target: corners [start, end], complete.
        /// </summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (path == null)
            {
                return false;
            }
            path.m_Corners = new Vector3[] { transform.position, targetPosition };
            path.m_Status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>
        /// Takes the path; while the agent updates its position it arrives at the end at once.
        /// </summary>
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0 || path.m_Status == NavMeshPathStatus.PathInvalid)
            {
                m_Path = null;
                return false;
            }
            m_Path = new NavMeshPath();
            m_Path.m_Corners = (Vector3[])path.m_Corners.Clone();
            m_Path.m_Status = path.m_Status;
            if (m_UpdatePosition && enabled)
            {
                transform.position = m_Path.m_Corners[m_Path.m_Corners.Length - 1];
            }
            return true;
        }

        /// <summary>
        /// Moves the transform there and drops the path.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_Path = null;
            return true;
        }

        public void CompleteOffMeshLink()
        {
        }
    }
}

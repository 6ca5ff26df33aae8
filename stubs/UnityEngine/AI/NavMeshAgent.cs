// Stand-in for UnityEngine.AI.NavMeshAgent (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// An agent on an unbounded flat mesh. A path is the straight line between two points. There
    /// is no steering or avoidance: each frame an enabled, unstopped agent that updates its position
    /// moves along its path's corners at its speed, and remainingDistance is the length left.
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
        int m_Corner;
        Vector3 m_Velocity;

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
        /// Its movement in the last frame, per second.
        /// </summary>
        public Vector3 velocity
        {
            get { return m_Velocity; }
        }

        public float remainingDistance
        {
            get
            {
                if (m_Path == null)
                {
                    return 0f;
                }
                float length = 0f;
                Vector3 from = transform.position;
                for (int i = m_Corner; i < m_Path.m_Corners.Length; i++)
                {
                    length += Vector3.Distance(from, m_Path.m_Corners[i]);
                    from = m_Path.m_Corners[i];
                }
                return length;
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
        /// Takes the path to follow from its first corner.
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
            m_Corner = 0;
            return true;
        }

        /// <summary>
        /// Moves speed * deltaTime along the path's corners.
        /// </summary>
        void Update()
        {
            m_Velocity = Vector3.zero;
            if (m_Path == null || m_IsStopped || !m_UpdatePosition || Time.deltaTime <= 0f)
            {
                return;
            }
            Vector3 start = transform.position;
            float step = m_Speed * Time.deltaTime;
            Vector3 position = start;
            while (m_Corner < m_Path.m_Corners.Length && step > 0f)
            {
                Vector3 corner = m_Path.m_Corners[m_Corner];
                float distance = Vector3.Distance(position, corner);
                if (distance > step)
                {
                    position += (corner - position) * (step / distance);
                    break;
                }
                position = corner;
                step -= distance;
                m_Corner++;
            }
            transform.position = position;
            m_Velocity = (position - start) / Time.deltaTime;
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

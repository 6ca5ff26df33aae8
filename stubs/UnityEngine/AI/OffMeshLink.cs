// Stand-in for UnityEngine.AI.OffMeshLink and OffMeshLinkData (the engine is not available here; there is no baked navigation mesh).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// A link between two transforms; agents never take it here.
    /// </summary>
    public class OffMeshLink : Behaviour
    {
        Transform m_EndTransform;

        public Transform endTransform
        {
            get { return m_EndTransform; }
            set { m_EndTransform = value; }
        }
    }

    /// <summary>
    /// The link an agent is on or about to take; never valid here.
    /// </summary>
    public struct OffMeshLinkData
    {
        bool m_Valid;
        Vector3 m_EndPos;
        OffMeshLink m_Link;

        public bool valid { get { return m_Valid; } }
        public Vector3 endPos { get { return m_EndPos; } }
        public OffMeshLink offMeshLink { get { return m_Link; } }
    }
}

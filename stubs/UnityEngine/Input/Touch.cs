// Stand-in for UnityEngine.Touch (the engine is not available here; there is no input device).
using System;

namespace UnityEngine
{
    /// <summary>
    /// One finger on the screen; never reported here.
    /// </summary>
    public struct Touch
    {
        Vector2 m_Position;
        Vector2 m_PositionDelta;

        public Vector2 position { get { return m_Position; } }
        public Vector2 deltaPosition { get { return m_PositionDelta; } }
    }
}

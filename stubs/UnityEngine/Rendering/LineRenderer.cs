// Stand-in for UnityEngine.LineRenderer (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds its points and colours.
    /// </summary>
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        Color m_StartColor = Color.white;
        Color m_EndColor = Color.white;

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public Color endColor
        {
            get { return m_EndColor; }
            set { m_EndColor = value; }
        }

        /// <summary>
        /// Resizing keeps the points that fit.
        /// </summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length)
            {
                m_Positions[index] = position;
            }
        }

        /// <summary>
        /// Sets up to positionCount points.
        /// </summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                return;
            }
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }
}

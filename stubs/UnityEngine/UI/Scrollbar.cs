// Stand-in for UnityEngine.UI.Scrollbar (the engine is not available here; there is no pointer input).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds its position in 0..1.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}

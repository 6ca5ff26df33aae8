// Stand-in for UnityEngine.UI.Image (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds its sprite and fill amount.
    /// </summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}

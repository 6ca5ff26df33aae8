// Stand-in for UnityEngine.UI.Text (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the string it shows; null is kept as empty.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}

// Stand-in for UnityEngine.UI.Graphic (the engine is not available here; nothing is drawn).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element that would draw: holds its colour and material.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        /// <summary>
        /// The transform when it is a RectTransform, else null.
        /// </summary>
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }
}

// Stand-in for UnityEngine.UI.LayoutElement (the engine is not available here; there is no layout pass).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds its preferred height (-1, "not set", as in Unity).
    /// </summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }
}

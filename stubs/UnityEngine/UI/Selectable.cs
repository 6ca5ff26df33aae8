// Stand-in for UnityEngine.UI.Selectable (the engine is not available here; there is no pointer input).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A control that can be made non-interactable. Its target graphic, wired in the scene in
    /// Unity, is the Image on the same GameObject.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Image image
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Image>();
                }
                return m_TargetGraphic as Image;
            }
            set { m_TargetGraphic = value; }
        }
    }
}

// Stand-in for UnityEngine.UI.Button (the engine is not available here; there is no pointer input).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A button; a click is onClick.Invoke() (nothing clicks it here but the code and tests).
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }
}

// Stand-in for UnityEngine.UI.Toggle (the engine is not available here; there is no pointer input).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off switch; setting isOn to a new value raises onValueChanged.
    /// </summary>
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}

// Stand-in for UnityEngine.UI.InputField (the engine is not available here; there is no keyboard).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds its text; setting a new text raises onValueChanged. onEndEdit is raised by whoever
    /// stands in for the user finishing an edit (there is no keyboard here).
    /// </summary>
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = string.Empty;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? string.Empty;
                if (m_Text == next)
                {
                    return;
                }
                m_Text = next;
                m_OnValueChanged.Invoke(next);
            }
        }
    }
}

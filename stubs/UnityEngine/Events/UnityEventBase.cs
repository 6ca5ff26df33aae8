// Stand-in for UnityEngine.Events.UnityEventBase (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// A list of listeners added from code (there are no listeners wired in a scene here).
    /// Invoking calls a snapshot of the list, so a listener may add or remove listeners.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                m_Listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes every entry equal to the listener (same method and target).
        /// </summary>
        internal void RemoveDelegate(Delegate listener)
        {
            m_Listeners.RemoveAll(l => l.Equals(listener));
        }

        internal Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }
    }
}

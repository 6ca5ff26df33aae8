// Stand-in for UnityEngine.AudioClip (the engine is not available here; nothing is heard).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A sound asset; only its length is kept (0 for a placeholder).
    /// </summary>
    public class AudioClip : Object
    {
        float m_Length;

        internal AudioClip()
        {
        }

        public float length
        {
            get { return m_Length; }
        }
    }
}

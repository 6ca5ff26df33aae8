// Stand-in for UnityEngine.AudioSource (the engine is not available here; nothing is heard).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds its settings. Play marks it playing and Stop clears that; a clip never ends by itself.
    /// </summary>
    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_IsPlaying;
        bool m_Loop;
        float m_Pitch = 1f;
        float m_Volume = 1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public void Play()
        {
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }
    }
}

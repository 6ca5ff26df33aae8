// Stand-in for UnityEngine.Audio.AudioMixer (the engine is not available here; nothing is heard).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Holds the exposed parameters set on it and one snapshot per name asked for.
    /// </summary>
    public class AudioMixer : Object
    {
        Dictionary<string, float> m_Floats;
        Dictionary<string, AudioMixerSnapshot> m_Snapshots;

        internal AudioMixer()
        {
        }

        /// <summary>
        /// Stores the value; always succeeds.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (m_Floats == null)
            {
                m_Floats = new Dictionary<string, float>();
            }
            m_Floats[name] = value;
            return true;
        }

        /// <summary>
        /// Every name is found; the same name gives the same snapshot.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (m_Snapshots == null)
            {
                m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();
            }
            AudioMixerSnapshot snapshot;
            if (!m_Snapshots.TryGetValue(name, out snapshot))
            {
                snapshot = new AudioMixerSnapshot(this);
                snapshot.name = name;
                m_Snapshots.Add(name, snapshot);
            }
            return snapshot;
        }
    }
}

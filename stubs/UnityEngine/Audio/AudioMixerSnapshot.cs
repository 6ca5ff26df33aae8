// Stand-in for UnityEngine.Audio.AudioMixerSnapshot (the engine is not available here; nothing is heard).
using System;

namespace UnityEngine.Audio
{
    /// <summary>
    /// A named mixer state; transitions do nothing.
    /// </summary>
    public class AudioMixerSnapshot : Object
    {
        AudioMixer m_Mixer;

        internal AudioMixerSnapshot()
        {
        }

        internal AudioMixerSnapshot(AudioMixer mixer)
        {
            m_Mixer = mixer;
        }

        public void TransitionTo(float timeToReach)
        {
        }
    }
}

// Stand-in for UnityEngine.Animator (the engine is not available here; nothing is animated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds the parameters, layer weights and state set on it, and stands in for the end event of
    /// each clip it is asked to play; it animates nothing. Parameter names
    /// hash with FNV-1a, so StringToHash is the same in every run. Layer names get indices in
    /// order of first use (0 is "Base Layer"), as the controller asset is not here.
    /// </summary>
    public class Animator : Behaviour
    {
        const float ClipLength = 0.5f;
        /// <summary>Animators whose clip has not ended yet (the frame loop is not idle while one plays).</summary>
        internal static readonly List<Animator> playing = new List<Animator>();
        float m_Speed = 1f;
        float m_ClipEnd = -1f;
        string m_State;
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Integers = new Dictionary<int, int>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<string, int> m_Layers = new Dictionary<string, int> { { "Base Layer", 0 } };
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            uint hash = 2166136261u;
            if (name != null)
            {
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619u;
                }
            }
            return (int)hash;
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        /// <summary>
        /// No root motion here.
        /// </summary>
        public Vector3 velocity
        {
            get { return Vector3.zero; }
        }

        public int GetLayerIndex(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            int index;
            if (!m_Layers.TryGetValue(layerName, out index))
            {
                index = m_Layers.Count;
                m_Layers.Add(layerName, index);
            }
            return index;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            m_LayerWeights[layerIndex] = weight;
        }

        public void Play(string stateName)
        {
            m_State = stateName;
            StartClip();
        }

        public void SetFloat(int id, float value)
        {
            m_Floats[id] = value;
        }

        public void SetInteger(int id, int value)
        {
            m_Integers[id] = value;
        }

        public void SetTrigger(int id)
        {
            m_Triggers.Add(id);
            StartClip();
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        /// <summary>
        /// Clips are asset content: each played state or trigger stands for a clip of ClipLength
        /// seconds whose end event calls "Finished" on this object, as the clips' events do; a closing
        /// clip (inspector.json) then deactivates the object, as its last key does.
        /// </summary>
        void StartClip()
        {
            m_ClipEnd = Time.time + ClipLength;
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        void Update()
        {
            if (m_ClipEnd >= 0f && Time.time >= m_ClipEnd)
            {
                m_ClipEnd = -1f;
                playing.Remove(this);
                gameObject.SendMessage("Finished", SendMessageOptions.DontRequireReceiver);
                if (Inspector.ClosingClip(m_State))
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>Whether a clip plays that an active, living animator will end.</summary>
        internal static bool AnyPlaying()
        {
            playing.RemoveAll(a => IsNull(a) || !a.isActiveAndEnabled || a.m_ClipEnd < 0f);
            return playing.Count > 0;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
        {
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value)
        {
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
        {
        }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
        }
    }
}

// Stand-in for UnityEngine.ParticleSystem (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds the module settings the code sets; emits nothing.
    /// </summary>
    public class ParticleSystem : Component
    {
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        float m_ShapeRadius = 1f;

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        /// <summary>
        /// Writes through to its particle system, as in Unity.
        /// </summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxGradient startColor
            {
                get { return m_System.m_StartColor; }
                set { m_System.m_StartColor = value; }
            }
        }

        /// <summary>
        /// Writes through to its particle system, as in Unity.
        /// </summary>
        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float radius
            {
                get { return m_System.m_ShapeRadius; }
                set { m_System.m_ShapeRadius = value; }
            }
        }

        /// <summary>
        /// A single colour here.
        /// </summary>
        public struct MinMaxGradient
        {
            Color m_Color;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
            }

            public Color color
            {
                get { return m_Color; }
                set { m_Color = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}

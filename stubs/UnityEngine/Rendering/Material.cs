// Stand-in for UnityEngine.Material (the engine is not available here; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds its shader and the colour and float properties set on it.
    /// </summary>
    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<string, Color> m_Colors;
        Dictionary<string, float> m_Floats;

        /// <summary>
        /// A blank material (placeholder assets).
        /// </summary>
        internal Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
        }

        /// <summary>
        /// A copy of another material's shader and properties.
        /// </summary>
        public Material(Material source)
        {
            if (source != null)
            {
                m_Shader = source.m_Shader;
                name = source.name;
                if (source.m_Colors != null)
                {
                    m_Colors = new Dictionary<string, Color>(source.m_Colors);
                }
                if (source.m_Floats != null)
                {
                    m_Floats = new Dictionary<string, float>(source.m_Floats);
                }
            }
        }

        internal Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        /// <summary>
        /// The "_Color" property.
        /// </summary>
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            if (m_Colors == null)
            {
                m_Colors = new Dictionary<string, Color>();
            }
            m_Colors[name] = value;
        }

        internal Color GetColor(string name)
        {
            Color value;
            return m_Colors != null && m_Colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            if (m_Floats == null)
            {
                m_Floats = new Dictionary<string, float>();
            }
            m_Floats[name] = value;
        }

        internal float GetFloat(string name)
        {
            float value;
            return m_Floats != null && m_Floats.TryGetValue(name, out value) ? value : 0f;
        }
    }
}

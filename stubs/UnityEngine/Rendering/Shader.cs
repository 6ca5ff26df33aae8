// Stand-in for UnityEngine.Shader (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A shader is only a name here.
    /// </summary>
    public class Shader : Object
    {
        internal Shader()
        {
        }

        /// <summary>
        /// Every name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }
}

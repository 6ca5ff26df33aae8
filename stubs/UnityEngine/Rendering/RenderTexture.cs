// Stand-in for UnityEngine.RenderTexture (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A render target that is only a size; active is whatever was set last.
    /// </summary>
    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;

        internal RenderTexture()
        {
        }

        public static RenderTexture active
        {
            get { return s_Active; }
            set { s_Active = value; }
        }
    }
}

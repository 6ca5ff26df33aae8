// Stand-in for UnityEngine.Sprite (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A sprite holds the texture, rectangle and pivot it was made from.
    /// </summary>
    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;

        internal Sprite()
        {
        }

        internal Texture2D texture { get { return m_Texture; } }
        internal Rect rect { get { return m_Rect; } }
        internal Vector2 pivot { get { return m_Pivot; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = pivot;
            sprite.name = string.Empty;
            return sprite;
        }
    }
}

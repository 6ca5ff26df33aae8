// Stand-in for UnityEngine.Gizmos (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Editor drawing: keeps the colour and draws nothing.
    /// </summary>
    public static class Gizmos
    {
        static Color s_Color = Color.white;

        public static Color color
        {
            get { return s_Color; }
            set { s_Color = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

// Stand-in for UnityEngine.Input (the engine is not available here; there is no input device).
using System;

namespace UnityEngine
{
    /// <summary>
    /// No mouse, touch or axis input ever arrives.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static Touch GetTouch(int index)
        {
            return new Touch();
        }
    }
}

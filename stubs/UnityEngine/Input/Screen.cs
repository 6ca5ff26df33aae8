// Stand-in for UnityEngine.Screen (the engine is not available here; there is no display).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A fixed 1280x720 screen.
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }
    }
}

// Stand-in for UnityEngine.Time (the engine is not available here).

namespace UnityEngine
{
    /// <summary>
    /// Simulated time: each frame lasts 1/Application.targetFrameRate seconds (1/30 when unset).
    /// </summary>
    public static class Time
    {
        private static float scale = 1f;

        public static float unscaledDeltaTime
        {
            get
            {
                int rate = Application.targetFrameRate;
                return rate > 0 ? 1f / rate : 1f / 30f;
            }
        }

        public static float deltaTime
        {
            get { return unscaledDeltaTime * scale; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        /// <summary>
        /// Unity measures this from the wall clock; this stub returns the simulated unscaledTime,
        /// so it moves only when Advance runs.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }
    }
}

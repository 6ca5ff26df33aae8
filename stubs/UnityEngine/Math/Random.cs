// Stand-in for UnityEngine.Random (the engine is not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// The engine's random numbers, drawn from a System.Random (seeded from the clock until
    /// InitState).
    /// </summary>
    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>
        /// A float in 0..1, both ends included.
        /// </summary>
        public static float value
        {
            get { return (float)(generator.Next(0, 0x1000001) / (double)0x1000000); }
        }

        /// <summary>
        /// min inclusive, max exclusive; min when max is not greater.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }

        /// <summary>
        /// min and max both inclusive.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }
}

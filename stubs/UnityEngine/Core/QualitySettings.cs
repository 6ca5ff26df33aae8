// Stand-in for UnityEngine.QualitySettings (the engine is not available here).

namespace UnityEngine
{
    /// <summary>One quality level, "Default".</summary>
    public static class QualitySettings
    {
        public static string[] names
        {
            get { return new[] { "Default" }; }
        }

        public static int GetQualityLevel()
        {
            return 0;
        }
    }
}

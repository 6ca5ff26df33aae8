// Stand-in for UnityEngine.SocialPlatforms.IAchievement (the engine is not available here).
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// An achievement's progress in percent.
    /// </summary>
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}

// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform (the engine is not available here).
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// A social service: sign-in, achievements and leaderboards.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void Authenticate(ILocalUser user, Action<bool> callback);

        void Authenticate(ILocalUser user, Action<bool, string> callback);

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ReportScore(long score, string board, Action<bool> callback);

        void LoadAchievements(Action<IAchievement[]> callback);

        void ShowAchievementsUI();
    }
}

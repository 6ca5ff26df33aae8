// Stand-in for UnityEngine.SocialPlatforms.Local (the engine is not available here).
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// The default platform: nobody signs in, nothing is stored.
    /// </summary>
    public class Local : ISocialPlatform
    {
        readonly OfflineUser m_LocalUser = new OfflineUser();

        public ILocalUser localUser
        {
            get { return m_LocalUser; }
        }

        /// <summary>
        /// Sign-in always fails here, while Unity's Local platform signs the local user in and
        /// reports success.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            if (callback != null)
            {
                callback(false, "No social platform is available");
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null)
            {
                callback(new IAchievement[0]);
            }
        }

        public void ShowAchievementsUI()
        {
        }
    }
}

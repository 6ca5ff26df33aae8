// Stand-in for UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform (the engine is not available here; there is no Game Center).
namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// The Game Center service is not reachable here: sign-in and every report answer false.
    /// </summary>
    public class GameCenterPlatform : Local
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }

        public static void ResetAllAchievements(System.Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

// Stand-in for GameCircleSocial (Amazon GameCircle plugin; the real plugin is not available here). Nobody signs in.
using UnityEngine.SocialPlatforms;

/// <summary>
/// The GameCircle social platform: there is no GameCircle service here, so sign-in and reports
/// answer false and there are no achievements.
/// </summary>
public class GameCircleSocial : Local
{
    private static GameCircleSocial instance;

    public static GameCircleSocial Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameCircleSocial();
            }
            return instance;
        }
    }
}

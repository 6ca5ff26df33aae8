// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin; the real plugin is not available here).
namespace GooglePlayGames
{
    /// <summary>
    /// Play Games sign-in: only remembers whether it was activated.
    /// </summary>
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public bool Activated { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            Instance.Activated = true;
            return Instance;
        }

        public void SignOut()
        {
        }
    }
}

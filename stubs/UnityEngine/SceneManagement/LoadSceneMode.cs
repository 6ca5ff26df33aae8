// Stand-in for UnityEngine.SceneManagement.LoadSceneMode (the engine is not available here).

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}

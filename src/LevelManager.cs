/*
 * Loads scenes through a throwaway GameObject. Each static entry point creates a LevelManager,
 * starts one loading coroutine on it, and the coroutine destroys that object when it finishes.
 * Full loads switch to the "loading" scene first, keep the host alive with DontDestroyOnLoad, and
 * write 0–1 into the static progress that LoadIndicator reads every frame. LoadMenu unloads open
 * menu scenes and adds a menu scene additively. LoadMap takes a level from the "maps" asset bundle
 * and keeps the load-screen canvases alive across the scene change.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Shared by all loaders, so two loads running together would both write to it.
    /// </summary>
    public static float progress = 0;

    private const bool loadMapFromBundle = true;

    public static void LoadMenu(string name, string addition=null)
    {
        GameObject obj = new GameObject("LevelManager");
        LevelManager manager = obj.AddComponent<LevelManager>();
        manager.StartCoroutine(manager.InnerLoadMenu(name, addition));
    }

    public static void RemoveLoadScreen()
    {
        GameObject splash = GameObject.FindGameObjectWithTag("SplashCanvas");
        if (splash)
        {
            GameObject.Destroy(splash);
        }

        GameObject loadCanvas = GameObject.FindGameObjectWithTag("LoadCanvas");
        if (loadCanvas)
        {
            GameObject.Destroy(loadCanvas);
        }
    }

    private IEnumerator InnerLoadMenu(string name, string addition)
    {
        // Walks the scene list from the end, so indices still to be visited stay valid if earlier
        // unloads shrink the count.
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            string current = SceneManager.GetSceneAt(i).name;
            if (MenuSystem.IsMenuScreen(current))
            {
                var async = SceneManager.UnloadSceneAsync(current);
                yield return null;

                while (!async.isDone)
                {
                    yield return null;
                }
            }
        }

        Scene active = SceneManager.GetActiveScene();
        // When the base scene addition is already active, or none is given, the menu is added on
        // top without going through the loading scene.
        if (addition == null || active.name == addition)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            yield return null;

            while (!async.isDone)
            {
                yield return null;
            }
        }
        else
        {
            // Only this branch replaces the active scene, so only here must the host object
            // survive the scene change.
            DontDestroyOnLoad(gameObject);

            // A non-additive LoadScene takes effect on the next frame, hence the yield before the
            // async load starts.
            SceneManager.LoadScene("loading");
            yield return null;

            // Reset so the bar does not briefly show the value left by an earlier load.
            progress = 0;

            AsyncOperation request = SceneManager.LoadSceneAsync(addition);
            progress = request.progress;

            while (!request.isDone)
            {
                progress = request.progress;
                yield return null;
            }

            // The menu is added over the freshly loaded base scene. Progress restarts from this
            // operation's value, so the bar can jump back before it reaches 1.
            AsyncOperation async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            progress = async.progress;            

            while (!async.isDone)
            {
                progress = async.progress;
                yield return null;
            }

            progress = 1;
        }

        // Both branches end here, removing the temporary host object.
        Destroy(gameObject);
    }

    public static void Load(string name)
    {
        GameObject obj = new GameObject("LevelManager");
        LevelManager manager = obj.AddComponent<LevelManager>();
        manager.StartCoroutine(manager.InnerLoad(name));
    }

    private IEnumerator InnerLoad(string name)
    {
        // Kept alive because the "loading" scene replaces the current one on the next frame.
        DontDestroyOnLoad(gameObject);

        SceneManager.LoadScene("loading");
        yield return null;

        AsyncOperation request = SceneManager.LoadSceneAsync(name);

        // A null request stops the coroutine, so progress is never set to 1.
        if (request == null)
        {
            Debug.LogError("failed to load : " + name);
            yield break;
        }

        progress = request.progress;

        while (!request.isDone)
        {
            progress = request.progress;
            yield return null;
        }

        // Forced to 1 so the bar shows full once loading is done.
        progress = 1;

        Destroy(gameObject);
    }

    public static void LoadMap(string name)
    {
        GameObject obj = new GameObject("LevelManager");
        LevelManager manager = obj.AddComponent<LevelManager>();
        manager.StartCoroutine(manager.InnerLoadFromBundle(name));
    }

    /// <summary>
    /// Marks the splash and load canvases to survive the next scene change, so the load screen
    /// stays up while the map loads. RemoveLoadScreen destroys them later.
    /// </summary>
    private void RetainLoadScreen()
    {
        GameObject splash = GameObject.FindGameObjectWithTag("SplashCanvas");
        if (splash)
        {
            DontDestroyOnLoad(splash);
        }

        GameObject loadCanvas = GameObject.FindGameObjectWithTag("LoadCanvas");
        if (loadCanvas)
        {
            DontDestroyOnLoad(loadCanvas);
        }
    }

    private IEnumerator InnerLoadFromBundle(string name)
    {
        DontDestroyOnLoad(gameObject);

        SceneManager.LoadScene("loading");
        yield return null;

        // Called after the "loading" scene is active, so the canvases it finds are the ones from
        // that scene.
        RetainLoadScreen();
        
        // The request is polled through Progress() and IsDone(). A null request is reported as a
        // failed map load.
        var request = AssetBundles.AssetBundleManager.LoadLevelAsync("maps", name, false);
        if (request == null)
        {
            Debug.LogError("failed to load map: " + name);
            yield break;
        }

        progress = request.Progress();

        while (!request.IsDone())
        {
            progress = request.Progress();
            yield return null;
        }

        progress = 1;

        Destroy(gameObject);
    }
}

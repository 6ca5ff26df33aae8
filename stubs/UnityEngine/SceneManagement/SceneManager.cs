// Stand-in for UnityEngine.SceneManagement.SceneManager (the engine is not available here).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes as records. The engine starts with one empty active scene, "boot". Loads and unloads happen at
    /// the start of the next frame (LoadScene too, as in Unity); a single load destroys every root object
    /// not kept by DontDestroyOnLoad and unloads the other scenes; an additive load adds a scene. A loaded scene holds
    /// the objects that inspector.json lists for it.
    /// </summary>
    public static class SceneManager
    {
        private sealed class Request
        {
            public string name;
            public LoadSceneMode mode;
            public bool unload;
            public AsyncOperation operation;
        }

        private static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        private static readonly List<Request> requests = new List<Request>();
        private static SceneRecord active;
        private static SceneRecord dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager()
        {
            Reset();
        }

        /// <summary>Loaded scenes, not counting the DontDestroyOnLoad scene.</summary>
        public static int sceneCount
        {
            get { return loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active);
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(loaded.Find(s => s.name == name));
        }

        /// <summary>Moves a root object into that loaded scene, which it then goes with.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Unity requires go to be a root object and scene to be loaded, but this stub checks
            // neither.
            go.sceneRecord.roots.Remove(go);
            go.sceneRecord = scene.record;
            scene.record.roots.Add(go);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            requests.Add(new Request { name = sceneName, mode = mode, operation = new AsyncOperation() });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Request request = new Request { name = sceneName, mode = mode, operation = new AsyncOperation() };
            requests.Add(request);
            return request.operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Request request = new Request { name = sceneName, unload = true, operation = new AsyncOperation() };
            requests.Add(request);
            return request.operation;
        }

        // ---- engine side ----

        internal static SceneRecord ActiveRecord
        {
            get { return active; }
        }

        internal static bool HasPending
        {
            get { return requests.Count > 0; }
        }

        /// <summary>The loaded scenes, then the DontDestroyOnLoad scene.</summary>
        internal static IEnumerable<SceneRecord> LiveRecords()
        {
            foreach (SceneRecord record in loaded.ToArray())
            {
                yield return record;
            }
            yield return dontDestroy;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.sceneRecord == null || root.sceneRecord == dontDestroy)
            {
                return;
            }
            root.sceneRecord.roots.Remove(root);
            root.sceneRecord = dontDestroy;
            dontDestroy.roots.Add(root);
        }

        /// <summary>Runs the loads and unloads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            Request[] batch = requests.ToArray();
            requests.Clear();
            foreach (Request request in batch)
            {
                if (request.unload)
                {
                    SceneRecord record = loaded.Find(s => s.name == request.name);
                    if (record == null)
                    {
                        Debug.LogError("Scene to unload is invalid: " + request.name);
                    }
                    else if (loaded.Count == 1)
                    {
                        Debug.LogError("Unloading the last loaded scene " + request.name + " is not supported.");
                    }
                    else
                    {
                        Unload(record);
                    }
                }
                else
                {
                    Load(request.name, request.mode);
                }
                request.operation.done = true;
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            SceneRecord[] previous = loaded.ToArray();
            SceneRecord scene = new SceneRecord(name);
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                foreach (SceneRecord record in previous)
                {
                    Unload(record);
                }
            }
            SceneRecord current = active;
            active = scene;
            Inspector.FillScene(name);
            active = current;
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(new Scene(scene), mode);
            }
        }

        private static void Unload(SceneRecord record)
        {
            foreach (GameObject root in record.roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
            record.loaded = false;
            loaded.Remove(record);
            if (active == record)
            {
                active = loaded.Count > 0 ? loaded[0] : null;
            }
            UnityAction<Scene> handler = sceneUnloaded;
            if (handler != null)
            {
                handler(new Scene(record));
            }
        }

        /// <summary>Every object destroyed; one empty active scene "boot" again.</summary>
        internal static void Reset()
        {
            foreach (SceneRecord record in LiveRecordsOrEmpty())
            {
                foreach (GameObject root in record.roots.ToArray())
                {
                    Object.DestroyImmediate(root);
                }
                record.loaded = false;
            }
            loaded.Clear();
            requests.Clear();
            dontDestroy = new SceneRecord("DontDestroyOnLoad");
            active = new SceneRecord("boot");
            loaded.Add(active);
        }

        private static IEnumerable<SceneRecord> LiveRecordsOrEmpty()
        {
            return dontDestroy == null ? (IEnumerable<SceneRecord>)loaded.ToArray() : LiveRecords();
        }
    }
}

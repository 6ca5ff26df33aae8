// Part of the stand-in engine: the frame loop that the host and the tests drive (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames of simulated time: scene loads, Start, the physics step (trigger messages), Update, coroutines, Invoke, LateUpdate, end-of-frame
    /// coroutines, then the frame's Destroy calls. The host and the tests call Step or RunUntilIdle.
    /// </summary>
    public static class Engine
    {
        private struct PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        private struct PendingDestroy
        {
            public Object target;
            public float time;
        }

        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();

        /// <summary>Frames run so far.</summary>
        public static int Frame
        {
            get { return Time.frameCount; }
        }

        /// <summary>No coroutine running or waiting, no pending Invoke, Start, Destroy, scene load, web request or animation clip.</summary>
        public static bool IsIdle
        {
            get
            {
                Coroutine.running.RemoveAll(c => c.finished);
                return Coroutine.running.Count == 0 && invokes.Count == 0 && destroys.Count == 0
                    && Lifecycle.pendingStart.Count == 0 && !SceneManager.HasPending && Networking.WebExchange.PendingCount == 0 && !Animator.AnyPlaying();
            }
        }

        /// <summary>One frame.</summary>
        public static void Step()
        {
            Time.Advance();
            SceneManager.ProcessPending();
            Lifecycle.RunStarts();
            Physics.UpdateTriggers();
            Lifecycle.RunFrameMessage("Update");
            Coroutine.PollAll(false);
            RunInvokes();
            Lifecycle.RunFrameMessage("LateUpdate");
            Coroutine.PollAll(true);
            RunDestroys();
        }

        /// <summary>
        /// Steps until the game is idle before and after a frame (so what an Update starts once the rest is
        /// done also runs) or maxSeconds of simulated time have passed (at least one frame);
        /// returns IsIdle. While a coroutine waits on a web request, frames also give real time to it.
        /// </summary>
        public static bool RunUntilIdle(float maxSeconds = 60f)
        {
            float start = Time.unscaledTime;
            bool wasIdle = false;
            do
            {
                wasIdle = IsIdle;
                Step();
                if (Networking.WebExchange.PendingCount > 0 || Coroutine.running.Exists(c => !c.finished && c.WaitsOnOperation))
                {
                    Thread.Sleep(2);
                }
            }
            while (!(IsIdle && wasIdle) && Time.unscaledTime - start < maxSeconds);
            return IsIdle;
        }

        /// <summary>Quitting: OnApplicationQuit on every behaviour, then PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            Lifecycle.Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>The application is paused or resumed: OnApplicationPause(paused) on every behaviour.</summary>
        public static void Pause(bool paused)
        {
            Lifecycle.Broadcast("OnApplicationPause", paused);
        }

        /// <summary>A placeholder prefab (one per name) carrying the project component named like its last segment.</summary>
        public static GameObject CreatePlaceholder(string name)
        {
            return Placeholders.Prefab(name);
        }

        internal static void QueueInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new PendingInvoke { target = target, method = method, time = Time.time + delay });
        }

        internal static void QueueDestroy(Object target, float time)
        {
            destroys.Add(new PendingDestroy { target = target, time = time });
        }

        private static void RunInvokes()
        {
            PendingInvoke[] batch = invokes.ToArray();
            invokes.Clear();
            foreach (PendingInvoke invoke in batch)
            {
                if (Object.IsNull(invoke.target))
                {
                    continue;
                }
                if (Time.time < invoke.time)
                {
                    invokes.Add(invoke);
                    continue;
                }
                MethodInfo method = Messages.Find(invoke.target.GetType(), invoke.method);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invoke.target.GetType().Name + "." + invoke.method + " couldn't be called.");
                }
                else
                {
                    Messages.Invoke(method, invoke.target, null);
                }
            }
        }

        private static void RunDestroys()
        {
            PendingDestroy[] batch = destroys.ToArray();
            destroys.Clear();
            foreach (PendingDestroy pending in batch)
            {
                if (Time.time < pending.time)
                {
                    destroys.Add(pending);
                }
                else if (!Object.IsNull(pending.target))
                {
                    pending.target.DestroyNow();
                }
            }
        }
    }
}

// Stand-in for UnityEngine's yield instructions (the engine is not available here).
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the values a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits that many seconds of (simulated, scaled) game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Resumes after LateUpdate of the same frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Resumes on the next frame (there is no physics step here).</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A wait written in code: the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits that many seconds of unscaled time (simulated too).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            waitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < waitUntil; }
        }
    }

    /// <summary>An operation that finishes on a later frame (scene loads, web requests).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public virtual bool isDone
        {
            get { return done; }
        }

        public virtual float progress
        {
            get { return done ? 1f : 0f; }
        }
    }
}

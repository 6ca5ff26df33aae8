// Stand-in for UnityEngine.Coroutine (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A running coroutine: a stack of enumerators (a yielded IEnumerator runs inline as a sub-coroutine)
    /// and what the top one waits for. The Engine resumes it each frame when its wait is over.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Operation
        }

        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal MonoBehaviour owner;
        internal bool finished;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Wait wait;
        private int waitFrame;
        private float waitUntil;
        private object waitTarget;

        internal IEnumerator Root { get; private set; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.Root = routine;
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            running.Add(c);
            c.Advance();
            return c;
        }

        internal void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        /// <summary>True while it waits on something outside the frame loop (a web request).</summary>
        internal bool WaitsOnOperation
        {
            get
            {
                if (wait == Wait.Operation)
                {
                    return true;
                }
                return stack.Count > 0 && stack.Peek() is CustomYieldInstruction;
            }
        }

        /// <summary>Resumes the coroutine if what it waits for is over (endOfFrame: the end-of-frame pass).</summary>
        internal void Poll(bool endOfFrame)
        {
            if (finished)
            {
                return;
            }
            bool ready;
            if (endOfFrame)
            {
                ready = wait == Wait.EndOfFrame;
            }
            else if (Time.frameCount <= waitFrame)
            {
                ready = false;
            }
            else
            {
                switch (wait)
                {
                    case Wait.Seconds:
                        ready = Time.time >= waitUntil;
                        break;
                    case Wait.Routine:
                        ready = ((Coroutine)waitTarget).finished;
                        break;
                    case Wait.Operation:
                        ready = ((AsyncOperation)waitTarget).isDone;
                        break;
                    case Wait.EndOfFrame:
                        ready = false;
                        break;
                    default:
                        ready = true;
                        break;
                }
            }
            if (ready)
            {
                Advance();
            }
        }

        private void Advance()
        {
            wait = Wait.None;
            waitTarget = null;
            while (!finished)
            {
                if (Object.IsNull(owner) || !owner.go.Running)
                {
                    Finish();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                    }
                    continue;
                }
                if (SetWait(top.Current))
                {
                    return;
                }
            }
        }

        /// <summary>Records what a yielded value waits for; false when it is an enumerator pushed to run now.</summary>
        private bool SetWait(object value)
        {
            waitFrame = Time.frameCount;
            if (value is IEnumerator && !ReferenceEquals(value, stack.Peek()))
            {
                stack.Push((IEnumerator)value);
                return false;
            }
            if (value is WaitForSeconds)
            {
                wait = Wait.Seconds;
                waitUntil = Time.time + ((WaitForSeconds)value).m_Seconds;
            }
            else if (value is WaitForEndOfFrame)
            {
                wait = Wait.EndOfFrame;
            }
            else if (value is Coroutine)
            {
                wait = Wait.Routine;
                waitTarget = value;
            }
            else if (value is AsyncOperation)
            {
                wait = Wait.Operation;
                waitTarget = value;
            }
            else
            {
                // Any other yielded value, null included, resumes on the next frame in this stub;
                // Unity holds a WaitForFixedUpdate until the next physics step instead.
                wait = Wait.NextFrame;
            }
            return true;
        }

        /// <summary>Polls every running coroutine once (the frame's coroutine pass).</summary>
        internal static void PollAll(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                c.Poll(endOfFrame);
            }
            running.RemoveAll(c => c.finished);
        }
    }
}

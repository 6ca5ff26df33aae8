// Stand-in for UnityEngine.MonoBehaviour (the engine is not available here).
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script component: messages by name (see Lifecycle), coroutines and Invoke.
    /// Coroutines stop when the object is destroyed or deactivated, not when the script is disabled.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine only logs an error and returns null in this stub, unlike Unity, which
            // throws a NullReferenceException.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null.");
                return null;
            }
            if (destroyed || ReferenceEquals(go, null) || !go.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Messages.FindByName(GetType(), methodName, value);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = Messages.Invoke(method, this, method.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return routine == null ? null : StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Finish();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Root == routine)
                {
                    c.Finish();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Finish();
            }
        }

        /// <summary>Calls the method of that name after time seconds (simulated time).</summary>
        public void Invoke(string methodName, float time)
        {
            Engine.QueueInvoke(this, methodName, time);
        }

    }
}

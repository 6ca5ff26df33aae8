// Part of the stand-in engine: finds and calls MonoBehaviour messages by name (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds message methods by name (public or private, most derived first) with a cache per type,
    /// and calls them logging any exception as Unity does.
    /// </summary>
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, Type), MethodInfo> cache = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The method name(parameterTypes...) declared on type or a base type below the engine's own classes.</summary>
        internal static MethodInfo Find(Type type, string name, Type parameter = null)
        {
            var key = (type, name, parameter);
            MethodInfo method;
            if (!cache.TryGetValue(key, out method))
            {
                Type[] parameters = parameter == null ? Type.EmptyTypes : new[] { parameter };
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    method = t.GetMethod(name, Flags, null, parameters, null);
                    if (method != null)
                    {
                        break;
                    }
                }
                cache[key] = method;
            }
            return method;
        }

        /// <summary>
        /// For SendMessage and StartCoroutine(string): a method of that name taking no argument or one that fits
        /// value (the one-argument form first when a value is given).
        /// </summary>
        internal static MethodInfo FindByName(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo none = null;
                MethodInfo one = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 0)
                    {
                        none = none ?? m;
                    }
                    else if (p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value)))
                    {
                        one = one ?? m;
                    }
                }
                MethodInfo pick = value == null ? none ?? one : one ?? none;
                if (pick != null)
                {
                    return pick;
                }
            }
            return null;
        }

        /// <summary>Calls the message if the target declares it; returns what it returned.</summary>
        internal static object Call(Component target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            return method == null ? null : Invoke(method, target, null);
        }

        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}

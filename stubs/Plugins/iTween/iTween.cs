// Stand-in for iTween (tweening plugin; the real plugin is not available here). Tweens finish at once.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every tween jumps to its end value when it is started: ScaleTo sets the scale, ScaleFrom
/// leaves the object at its current scale (where the tween would end), and ValueTo sends the
/// "to" value once to the "onupdate" method.
/// </summary>
public class iTween
{
    public enum EaseType
    {
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        linear,
        spring,
        easeInBounce,
        easeOutBounce,
        punch
    }

    /// <summary>
    /// Key, value, key, value...
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }

        for (int i = 0; i < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }

        return table;
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        target.transform.localScale = scale;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        if (args != null && args["scale"] is Vector3)
        {
            target.transform.localScale = (Vector3)args["scale"];
        }
    }

    /// <summary>
    /// A tween from "scale" back to the current scale: over at once, so nothing changes.
    /// </summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
    }

    /// <summary>
    /// Calls the "onupdate" method (a name, sent to "onupdatetarget" or else target) with the
    /// "to" value.
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        if (args == null || !args.ContainsKey("to"))
        {
            return;
        }

        string method = args["onupdate"] as string;
        GameObject receiver = args["onupdatetarget"] as GameObject;
        if (receiver == null)
        {
            receiver = target;
        }

        if (string.IsNullOrEmpty(method) || receiver == null)
        {
            return;
        }

        object value = args["to"];
        foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>())
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { value.GetType() }, null);
            if (info != null)
            {
                info.Invoke(behaviour, new object[] { value });
            }
        }
    }

    /// <summary>
    /// Tweens are over when started, so there is nothing left to stop.
    /// </summary>
    public static void StopByName(GameObject target, string name)
    {
    }
}

// Stand-in for UnityEngine.ScriptableObject (the engine is not available here).
using System;

namespace UnityEngine
{
    /// <summary>A data asset: made with CreateInstance, filled by JsonUtility from Resources or bundle files.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + (type == null ? "null" : type.Name) + " couldn't be created: not a ScriptableObject type that can be made.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}

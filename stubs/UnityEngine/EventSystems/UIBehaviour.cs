// Stand-in for UnityEngine.EventSystems.UIBehaviour (the engine is not available here).
using System;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The base of the UI components.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

// Stand-in for UnityEngine.Canvas (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// The root of a UI tree; it holds nothing.
    /// </summary>
    public class Canvas : Behaviour
    {
    }
}

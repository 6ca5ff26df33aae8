// Stand-in for UnityEngine.AnimatorStateInfo (the engine is not available here; nothing is animated).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Information about an animator state; empty here.
    /// </summary>
    public struct AnimatorStateInfo
    {
    }
}

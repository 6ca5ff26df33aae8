// Stand-in for UnityEngine.UI.MaskableGraphic (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// A graphic that a mask could clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}

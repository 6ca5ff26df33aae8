// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (the engine is not available here; no pointer events are sent).
using System;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The data of an event sent to a UI handler.
    /// </summary>
    public class BaseEventData
    {
    }

    /// <summary>
    /// A pointer event. There is no event system here, so it takes no arguments to make (a test
    /// may make one and call a handler).
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
    }
}

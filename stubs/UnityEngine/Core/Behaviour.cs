// Stand-in for UnityEngine.Behaviour (the engine is not available here).

namespace UnityEngine
{
    /// <summary>
    /// A component that can be enabled: OnEnable/OnDisable follow enabled and the object's active state.
    /// Any Behaviour (not only MonoBehaviour) gets the messages it declares.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (destroyed || ReferenceEquals(go, null) || !go.Running || !awoken)
                {
                    return;
                }
                if (value && !enableCalled)
                {
                    Lifecycle.Enable(this);
                }
                else if (!value && enableCalled)
                {
                    Lifecycle.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && !ReferenceEquals(go, null) && go.activeInHierarchy; }
        }
    }
}

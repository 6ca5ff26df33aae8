// Stand-in for UnityEngine.StateMachineBehaviour (the engine is not available here).

namespace UnityEngine
{
    /// <summary>A script on an Animator state; the Animator stand-in decides when OnStateEnter is called.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}

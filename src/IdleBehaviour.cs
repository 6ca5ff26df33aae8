/// <summary>
/// Animator state hook that, on entering its state, caches the character's AnimatedCharacter once,
/// then hides effects and resets item visibility.
/// </summary>
public class IdleBehaviour:UnityEngine.StateMachineBehaviour
{
    AnimatedCharacter anim;

    public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (anim == null)
        {
            anim = animator.gameObject.GetComponent<AnimatedCharacter>();
        }

        anim.HideEffect();
        anim.ResetItemVisibility();
    }
}

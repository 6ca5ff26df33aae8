using UnityEngine;

/// <summary>
/// Set on a weapon model: where the left hand grips it, how it shows beside the other hand's item,
/// its hand pose, fire sound, animator layer and attack trigger.
/// </summary>
public class WeaponVisual : MonoBehaviour
{
    public Transform grip;
    public bool priority;
    public bool priorityDuringAttack;
    public HandType handType;
    public AudioClip fireSound;
    public string layer;
    public float layerWeight = 1f;
    // Animator trigger of this weapon's attack; unarmed attacks use "attack unarmed".
    public string attackAnimation = "attack";

    public string GetAttackAnimation()
    {
        return attackAnimation;
    }
}

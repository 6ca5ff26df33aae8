/*
 * Swaps an idle model for an attack model: Show turns attack on and idle off, and Hide reverses
 * this. Awake hides the attack model so only idle shows at first.
 */
using UnityEngine;

public class FlailEffect : WeaponEffect
{
    public GameObject idle;
    public GameObject attack;

    private void Awake()
    {
        attack.SetActive(false);
    }

    public override void Show()
    {
        idle.SetActive(false);
        attack.SetActive(true);
    }

    public override void Hide()
    {
        idle.SetActive(true);
        attack.SetActive(false);
    }
}

/*
 * Drives an XWeaponTrail. Awake hides its object and initialises it, Show activates the trail, and
 * Hide stops it smoothly with 0.25 passed.
 */
using UnityEngine;
using Xft;

public class TrailEffect : WeaponEffect
{
    public XWeaponTrail trail;

    private void Awake()
    {
        trail.gameObject.SetActive(false);
        trail.Init();
    }

    public override void Show()
    {
        trail.Activate();
    }

    public override void Hide()
    {
        trail.StopSmoothly(0.25f);
    }
}

/*
 * Hides a model while the effect is shown: Show deactivates it, and Hide and Reset reactivate it.
 * Each step is skipped when no model is assigned.
 */
using UnityEngine;

public class HideEffect : WeaponEffect
{
    public GameObject model;

    public override void Show()
    {
        if (model != null)
            model.SetActive(false);
    }

    public override void Hide()
    {
        if (model != null)
            model.SetActive(true);
    }

    public override void Reset()
    {
        if (model != null)
            model.SetActive(true);
    }
}

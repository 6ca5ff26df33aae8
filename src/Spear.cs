/*
 * Combat item subclass that adds no behaviour to CombatItem.
 */
using UnityEngine;

public class Spear : CombatItem
{
    public Spear(ItemData data)
        : base(data)
    {

    }
}

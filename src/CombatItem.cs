/*
 * Combat item that reads two-handedness and reach from combat item data, and keeps reach at 1.0
 * when data is null.
 */
using UnityEngine;

public class CombatItem : Item
{
    public bool TwoHanded { get; protected set; }
    public float Reach { get; protected set; }

    public CombatItem(ItemData data) : base(data)
    {
        Reach = 1.0f;
        if (data != null)
        {
            var combatData = (CombatItemData)data;
            TwoHanded = combatData.twoHanded;
            Reach = combatData.reach;
        }
    }
}

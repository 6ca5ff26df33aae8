/*
 * Combat item whose strength bonus applies only while its owner is charging; other stats use the
 * normal lookup.
 */
using UnityEngine;

public class Flail : CombatItem {
    public Flail(ItemData data)
        : base(data) {

    }

    public override int GetStatBonus(Characteristic stat) {
        if (stat == Characteristic.Strength) {
            return owner && owner.charging? GetStat(stat) : 0;
        }
        return base.GetStatBonus(stat);
    }
}

/*
 * Combat item whose defence stat caps the target's defence. A stat of 3 against a target defence
 * of 5 gives -2; any other case gives 0. Needs a target.
 */
using UnityEngine;

public class Hammer : CombatItem {
    public Hammer(ItemData data)
        : base(data) {

    }

    public override int GetStatBonus(Characteristic stat) {
        if (stat == Characteristic.Defence) {
            int targetDefence = target.GetDefence();
            int stat_value = GetStat(stat);
            if (stat_value > 0 && targetDefence > stat_value) {
                return stat_value - targetDefence;
            }
            return 0;
        }
        return base.GetStatBonus(stat);
    }
}

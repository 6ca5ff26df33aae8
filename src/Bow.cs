/*
 * Ranged item that halves its cover modifier at Master level, so 5 becomes 2.
 */
using UnityEngine;

public class Bow : RangedItem {
    public Bow(ItemData data)
        : base(data) {

    }

    public override int GetCoverMod(int value)
    {
        return Level == ItemLevel.Master ? (value / 2) : value;
    }
}

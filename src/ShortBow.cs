/*
 * Ranged item that halves its move modifier at Master level, so 3 becomes 1.
 */
using UnityEngine;

public class ShortBow : RangedItem {
    public ShortBow(ItemData data)
        : base(data) {

    }

    public override int GetMoveMod(int value)
    {
        return Level == ItemLevel.Master? (value / 2) : value;
    }
}

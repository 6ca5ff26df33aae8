/*
 * Ranged item that drops its cover modifier to 0 at Master level.
 */
using UnityEngine;

public class LongRifle : RangedItem
{
    public LongRifle(ItemData data) : base(data)
    {

    }

    public override int GetCoverMod(int value)
    {
        return Level == ItemLevel.Master ? 0 : value;
    }
}

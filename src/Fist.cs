/*
 * Unarmed combat item that works with null data. It reports itself as the right-hand fist and
 * replaces four stat bonuses with fixed values that depend on level.
 */
using UnityEngine;

public class Fist : CombatItem
{
    public Fist( ItemData data ) : base(data)
    {

    }

    public override string GetItemType()
    {
        return "fist";
    }

    public override string GetAssetName()
    {
        return "Fist";
    }

    public override ItemSlot GetSlot()
    {
        return ItemSlot.RightHand;
    }

    public override int GetStatBonus( Characteristic stat )
    {
        switch( stat )
        {
            case Characteristic.Strength:
                // Master raises strength from -10 to -5 and cuts defence from 15 to 5. Other stats
                // fall through to the data lookup, which gives 0 when data is null.
                return Level == ItemLevel.Master ? -5 : -10;
            case Characteristic.Defence:
                return Level == ItemLevel.Master ? 5 : 15;
            case Characteristic.Initiative:
                return Level == ItemLevel.Master ? 10 : 5;
            case Characteristic.CriticalHit:
                return Level == ItemLevel.Master ? 15 : 0;
        }
        return base.GetStatBonus(stat);
    }
}

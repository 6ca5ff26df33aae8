/*
 * Combat abilities that each add 10 to one stat in ApplyToStat and record a use every time the
 * bonus applies, passing other stats through. Strike to injure and web of steel are persistent and
 * apply whenever their stat is read. Step aside adds its bonus only while its owner is in combat.
 * Example: a Parry of 30 read with web of steel becomes 40.
 */
using UnityEngine;

public class CombatCriticalAbility : Ability
{
    public CombatCriticalAbility()
    {
        id = "combat1";
        name = "strike to injure";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        switch(stat)
        {
            case Characteristic.CriticalHit:
                AbilityManager.RecordAbility(this, "stat");
                return val + 10;
        }

        return val;
    }
}

public class CombatParryAbility : Ability
{
    public CombatParryAbility()
    {
        id = "combat2";
        name = "web of steel";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        switch(stat)
        {
            case Characteristic.Parry:
                AbilityManager.RecordAbility(this, "stat");
                return val + 10;
        }

        return val;
    }
}

public class CombatDefenceAbility : Ability
{
    public CombatDefenceAbility()
    {
        id = "combat3";
        name = "step aside";
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        switch(stat)
        {
            case Characteristic.Defence:
                // The Unity bool check on owner also covers a destroyed owner. Out of combat the
                // switch breaks and the value is returned unchanged, with no use recorded.
                if(owner && owner.inCombat)
                {
                    AbilityManager.RecordAbility(this, "stat");
                    return val + 10;
                }
                
                break;
        }
        
        return val;
    }
}

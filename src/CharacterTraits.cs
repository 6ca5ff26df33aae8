/*
 * Ability subclasses that change a character's numbers and flags. Each overrides one or more
 * hooks: ApplyToStat for a Characteristic, an Apply overload keyed by a string type for int, bool
 * or float values, or Activate for one-off effects. An override checks its key and any condition
 * on the owner or the owner's items, and returns the changed value; otherwise it hands the call to
 * the base class. Most overrides also log their use through AbilityManager.RecordAbility. Several
 * read shared state from AbilityManager.ruleset and the owner's slots, and CrimsonAbility needs
 * Activate to run before its Initiative bonus is anything but zero.
 */
using UnityEngine;

/// <summary>
/// Adds one attack while the owner is in combat with at least two opponents, so Attacks 2 against
/// three opponents becomes 3, and against one opponent stays 2.
/// </summary>
public class CombatAttacksAbility : Ability
{ 
    public CombatAttacksAbility(): base()
    {
        id = "combat4";
        name = "combat master";
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        Ruleset r = AbilityManager.ruleset;
        // The bare owner test uses Unity's object-to-bool conversion, so a missing or destroyed
        // owner gets no bonus.
        if (stat == Characteristic.Attacks  && owner && owner.inCombat &&
            r.GetOpponentInCombatCount(owner) >= 2)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 1;
        }
        // A stat that does not match is returned as is, without going through base.ApplyToStat.
        return val;
    }

    public override bool Apply(string type, bool val)
    {
        // An "alonetest" query gets false whatever val came in, and the use is recorded.
        if (type == "alonetest")
        {
            AbilityManager.RecordAbility(this, "alonetest", true);
            return false;
        }
        return base.Apply(type, val);
    }
}

public class CombatRerollAbility : Ability
{
    public CombatRerollAbility(): base()
    {
        id = "combat5";
        name = "expert swordsman";
    }

    /// <summary>
    /// On a "hits" query, rolls rng.Chance against the owner's weapon skill and adds one hit on
    /// success, so 2 hits become 3 on a pass and stay 2 on a fail.
    /// </summary>
    public override int Apply(string type, int val)
    {
        if (type == "hits")
        {
            GameRandom rng = AbilityManager.ruleset.GetRNG();
            bool test = rng.Chance(owner.GetWeaponSkill());
            val += test ? 1 : 0;
            // The roll result is recorded rather than true, so failed rolls are logged as false.
            AbilityManager.RecordAbility(this, "hits", test);
        }
        // The possibly raised val goes on to base.Apply instead of being returned directly.
        return base.Apply(type, val);
    }
}

public class IgnoreCoverAbility : Ability
{
    public IgnoreCoverAbility()
    { 
        id = "shoot1";
        name = "trick shooter";
    }

    public override int Apply(string type, int val)
    {
        // The "cover" value is replaced with 0 whatever was passed in.
        if (type == "cover")
        {
            AbilityManager.RecordAbility(this, "cover", true);
            return 0;
        }
        return base.Apply(type, val);
    }
}

public class ReduceRangeAbility : Ability
{
    /// <summary>
    /// Amount added to both awareness and visual values.
    /// </summary>
    int mod = 6;
    
    public ReduceRangeAbility(): base()
    {         
        id = "shoot2";
        name = "eagle eyes";
    }

    public override int Apply(string type, int val)
    {
        // Both keys share one branch, and the key that matched is what gets recorded; a visual
        // value of 12 becomes 18.
        if (type == "awareness" || type == "visual")
        {
            AbilityManager.RecordAbility(this, type, true);
            return val + mod;
        }
        return base.Apply(type, val);
    }
}

public class MoveRateAbility : Ability
{
    public MoveRateAbility(): base()
    {
        id = "shoot3";
        name = "nimble";
    }

    public override int Apply(string type, int val)
    {
        // The "moveandfire" value is replaced with 1 whatever was passed in.
        if (type == "moveandfire")
        {
            AbilityManager.RecordAbility(this, "moveandfire", true);
            return 1;
        }
        return base.Apply(type, val);
    }
}

public class AutoReloadAbility : Ability
{
    public AutoReloadAbility(): base()
    {
        id = "shoot4";
        name = "hunter";
    }

    public override int Apply(string type, int val)
    {
        if (type == "reload")
        {
            // Only the left-hand ranged item is checked, and the reload happens as a side effect
            // of this query.
            RangedItem item = owner.GetSlotRangeItem(ItemSlot.LeftHand);
            if (item != null && item.CanReload())
            {
                AbilityManager.RecordAbility(this, "reload", true);
                item.Reload();
                // Returns the item's Ammo after reloading, not a value derived from val; with no
                // item or no reload possible, the original val goes to base.
                return item.Ammo;
            }
        }
        return base.Apply(type, val);
    }
}

public class ShotIncreaseAbility : Ability
{
    public ShotIncreaseAbility(): base()
    {
        id = "shoot5";
        name = "quick shot";
    }

    public override int Apply(string type, int val)
    {
        // The extra shot applies only when the last move rate is None, meaning the warrior did not
        // move.
        if (type == "shots" && owner.lastMoveRate == MoveRate.None)
        {
            // Two shots from a warrior who did not move become three.
            AbilityManager.RecordAbility(this, "shots", true);
            return val + 1;
        }
        return base.Apply(type, val);
    }
}

public class ChargeAbility : Ability
{
    public ChargeAbility(): base()
    {
        id = "strength1";
        name = "unstoppable charge";
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        // While charging, Weapon Skill 40 becomes 55.
        if (stat == Characteristic.WeaponSkill && owner && owner.charging)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 15;
        }
        return base.ApplyToStat(stat, val);
    }
}

/// <summary>
/// Cancels the Initiative bonus of a two-handed right-hand item; with no owner it reads the saved
/// rightItem instead.
/// </summary>
public class IgnoreTwoHandedPenaltyAbility : Ability
{
    //saved item not null if this ability is installed on an item
    public CombatItem rightItem;

    public IgnoreTwoHandedPenaltyAbility(): base() 
    {
        id = "strength2";
        name = "strongman";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        if (stat == Characteristic.Initiative)
        {
            // The owner's right-hand slot takes priority, and rightItem is used only when owner is
            // null.
            CombatItem item = owner != null ? (CombatItem)owner.GetSlotItem(
                ItemSlot.RightHand) : rightItem;
            if (item != null && item.TwoHanded)
            {
                AbilityManager.RecordAbility(this, "stat", true);
                // Adds the negated bonus, so an item with an Initiative bonus of -10 adds 10 here.
                return val + item.GetStatBonus(Characteristic.Initiative) * -1;   
            }
        }
        return base.ApplyToStat(stat, val);
    }
}


public class PitFighterAbility : Ability
{
    public PitFighterAbility(): base()
    {
        id = "strength3";
        name = "pit fighter";
    }
    public override int ApplyToStat(Characteristic stat, int val)
    {
        // Being in cover raises Weapon Skill by 10, so 35 becomes 45.
        if (stat == Characteristic.WeaponSkill && owner && owner.InCover)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 10;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class ResilientAbility : Ability
{
    public ResilientAbility() : base()
    {
        id = "strength4";
        name = "resilient";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        // No owner or situation check: Defence is raised by 10 on every query.
        if (stat == Characteristic.Defence)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 10;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class MightyBlowAbility : Ability
{
    public MightyBlowAbility(): base()
    {
        id = "strength6";
        name = "mighty blow";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        // Like the Defence bonus above, Strength gains 10 on every query with no owner check.
        if (stat == Characteristic.Strength)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 10;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class LeaderRangeAbility : Ability
{
    public LeaderRangeAbility() : base()
    {
        id = "academic1";
        name = "battle tongue";
    }

    public override int Apply(string type, int val)
    {
        // Leader range grows by 6, so 6 becomes 12.
        if (type == "leaderrange")
        {
            AbilityManager.RecordAbility(this, "leaderrange", true);
            return val + 6;
        }
        return base.Apply(type, val);
    }
}

public class ShardHunterAbility : Ability
{
    public ShardHunterAbility(): base()
    {
        id = "academic4";
        name = "shard hunter";
    }
    public override int Apply(string type, int val)
    {
        // Adds 3 to the shard score only while the owner is not out of action.
        if (type == "shardscore" && !owner.isOutOfAction())
        {
            AbilityManager.RecordAbility(this, "shardscore", true);
            return val + 3;
        }
        return base.Apply(type, val);
    }
}

public class StreetwiseAbility : Ability
{
    public StreetwiseAbility() : base() 
    { 
        id = "academic2";
        name = "streetwise";
    }
    public override int Apply(string type, int val)
    {
        // Adds 20 to the item rarity value.
        if (type == "itemrarity")
        {
            AbilityManager.RecordAbility(this, "itemrarity", true);
            return val + 20;
        }
        return base.Apply(type, val);
    }
}

public class HaggleAbility : Ability
{
    public HaggleAbility(): base()
    {
        id = "academic3";
        name = "haggle";
    }

    public override int Apply(string type, int val)
    {
        if (type == "itemcost")
        {
            AbilityManager.RecordAbility(this, "itemcost", true);
            // The discount is drawn from GameController's RNG between 0.01 and 0.2 of the cost, so
            // 100 at 0.15 becomes 85, and 7 at 0.1 rounds 6.3 down to 6.
            float percent = GameController.GetRNG().Range(0.01f, 0.2f);
            return Mathf.RoundToInt(val - (val * percent));
        }
        return base.Apply(type, val);
    }
}

public class FearsomeAbility : Ability
{
    public FearsomeAbility() : base()
    {
        id = "strength5";
        name = "fearsome";
    }

    public override int Apply(string type, int val)
    {
        if (type == "mental")
        {
            AbilityManager.RecordAbility(this, "mental", true);
            // val is treated as MentalState bit flags; the Fear and Cowardice bits are set and any
            // bits already set stay set.
            val = val | (int)MentalState.Fear;
            val = val | (int)MentalState.Cowardice;
            return val;
        }
        return base.Apply(type, val);
    }
}

public class KnifeAbility : Ability
{
    public KnifeAbility() : base() 
    {
        id = "shoot6";
        name = "knife fighter";
    }
    public override int Apply(string type, int val)
    {
        if (type == "shots")
        {
            RangedItem item = owner.GetSlotRangeItem(ItemSlot.LeftHand);
            // A thrown weapon in the left hand adds two shots, so 1 becomes 3.
            if (item != null && item.GetItemType() == "thrown")
            {
                AbilityManager.RecordAbility(this, "shots", true);
                return val + 2;
            }
        }
        return base.Apply(type, val);
    }
}

public class PistolAbility : Ability
{
    public PistolAbility()
    {
        id = "shoot7";
        name = "pistolier";
    }

    public override int Apply(string type, int val)
    {
        if (type == "shots")
        {
            // Shots rise by one only for the exact pair of a "pistol" type in the left hand and a
            // "pistolb" type in the right.
            if (owner != null)
            {
                Item left = owner.GetSlotItem(ItemSlot.LeftHand);
                Item right = owner.GetSlotItem(ItemSlot.RightHand);
                if (left.GetItemType() == "pistol" && right.GetItemType() == "pistolb")
                {
                    AbilityManager.RecordAbility(this, "shots", true);
                    return val + 1;
                }
            }
        }
        else if (type == "ammo" && owner != null)
        {
            Item left = owner.GetSlotItem(ItemSlot.LeftHand);
            Item right = owner.GetSlotItem(ItemSlot.RightHand);
            if (left.GetItemType() == "pistol" && right.GetItemType() == "pistolb")
            {
                AbilityManager.RecordAbility(this, "ammo", true);
                // The same pistol pair sets the "ammo" value to 2 whatever val was.
                return 2;
            }
        }
        return base.Apply(type, val);
    }
}

public class QuickReactionAbility : Ability
{
    public QuickReactionAbility(): base()
    {
        id = "speed2";
        name = "quick reactions";
    }

    public override bool Apply(string type, bool val)
    {
        // A "combatbreak" query gets true whatever val came in.
        if (type == "combatbreak")
        {
            AbilityManager.RecordAbility(this, "combatbreak", true);
            return true;
        }
        return base.Apply(type, val);
    }
}

public class ReflexAbility : Ability
{
    public ReflexAbility(): base()
    {
        id = "speed3";
        name = "lightning reflexes";
    }
    public override bool Apply(string type, bool val)
    {
        // A "reaction" query gets true whatever val came in.
        if (type == "reaction")
        {
            AbilityManager.RecordAbility(this, "reaction", true);
            return true;
        }
        return base.Apply(type, val);
    }
}

public class IgnoreStunAbility : Ability
{
    public IgnoreStunAbility(): base()
    {
        id = "speed4";
        name = "quick recovery";
    }
    public override bool Apply(string type, bool val)
    {
        // A "stun" query gets false, whatever val came in.
        if (type == "stun")
        {
            AbilityManager.RecordAbility(this, "stun", true);
            return false;
        }
        return base.Apply(type, val);
    }
}

public class DodgeAbility : Ability
{
    public DodgeAbility(): base()
    {
        id = "speed5";
        name = "dodge";
    }
    public override int Apply(string type, int val)
    {
        if (type == "dodge")
        {
            AbilityManager.RecordAbility(this, "dodge", true);
            // Subtracts 15 from the dodge value, so 50 becomes 35.
            return val - 15;
        }
        return base.Apply(type, val);
    }
}

public class DoubleRangeAbility : Ability
{
    public DoubleRangeAbility(): base()
    {
        id = "speed6";
        name = "hidden";
    }

    public override float Apply(string type, float val)
    {
        // This is the float overload; in cover the distance modifier doubles, so 1.5 becomes 3.
        if (type == "distancemod" && owner.InCover)
        {
            AbilityManager.RecordAbility(this, "distancemod", true);
            return val * 2;
        }
        return base.Apply(type, val);
    }
}

public class SprintAbility : Ability
{
    public SprintAbility() : base()
    {
        id = "speed7";
        name = "sprint";
        persistent = true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        // Move gains one on every query, so 4 becomes 5.
        if (stat == Characteristic.Move)
        {
            AbilityManager.RecordAbility(this, "stat", true);
            return val + 1;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class PerceptionAbility : Ability
{
    public PerceptionAbility() : base() 
    {
        id = "speed1";
        name = "perception";
    }
    
    public override int Apply(string type, int val)
    {
        if (type == "awareness")
        {
            AbilityManager.RecordAbility(this, "awareness", true);
            // Integer division drops the remainder, so Initiative 47 adds 4 to awareness.
            return val + (owner.GetInitiative() / 10);     
        }
        return base.Apply(type, val);
    }
}

public class AmbushAbility : Ability
{
    public AmbushAbility() : base()
    {
        id = "speed8";
        name = "ambush";
    }

    public override bool Apply(string type, bool val) 
    {
        // An "ambush" query gets true whatever val came in.
        if (type == "ambush")
        {
            AbilityManager.RecordAbility(this, "ambush", true);
            return true;
        }
        return base.Apply(type, val);
    }
}

public class HealAbility : Ability
{
    public HealAbility(): base() { }

    public override bool Activate()
    {
        if (owner != null)
        {
            // The message is built before hit points are reset, so it reports the amount restored:
            // Wounds 3 with 1 hit point left reads "Healed 2 Wounds" and leaves 3 hit points.
            string text = "Healed " + (owner.GetStatLine().Wounds 
                - owner.HitPoints) + " Wounds";
            MessageDisplay.QueueMessage(text);
            owner.HitPoints = owner.GetStatLine().Wounds;
        }
        // Returns true even when there is no owner and nothing was healed.
        return true;
    }
}

public class MadCapAbility : Ability
{
    public MadCapAbility() : base() { }

    public override bool Activate()
    {
        MentalState state = owner.GetMentalState();
        // OR-ing keeps any mental states already set and adds Frenzy.
        owner.UpdateMentalState(state | MentalState.Frenzy);
        MessageDisplay.QueueMessage(owner.name + " is frenzied!");
        return true;
    }
}

public class AleAbility : Ability
{
    public AleAbility() : base() { }

    public override bool Activate()
    {
        MentalState state = owner.GetMentalState();
        // OR-ing keeps existing states and adds FearImmune.
        owner.UpdateMentalState(state | MentalState.FearImmune);
        MessageDisplay.QueueMessage(owner.name + " is immune to Fear");
        return true;
    }
}

public class MandrakeAbility : Ability
{
    public MandrakeAbility() : base() { }

    public override bool Activate()
    {
        // Activate only queues a message; the Defence bonus below is not tied to activation and is
        // not recorded.
        MessageDisplay.QueueMessage(owner.name + " has increased Defence");
        return true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        if (stat == Characteristic.Defence)
        {
            // Defence 30 becomes 45.
            return val + 15;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class CrimsonAbility : Ability
{
    private int initiativeBonus;

    public CrimsonAbility(): base() { }

    public override bool Activate()
    {
        GameRandom rng = AbilityManager.ruleset.GetRNG();
        // The roll is stored and reused by every Initiative query until Activate runs again.
        initiativeBonus = rng.Range(10, 31);
        return true;
    }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        // Move and Strength bonuses do not depend on Activate, so they apply from the start.
        if (stat == Characteristic.Move)
        {
            return val + 1;
        }
        if (stat == Characteristic.Strength)
        {
            return val + 10;
        }
        if (stat == Characteristic.Initiative)
        {
            // Until Activate runs, initiativeBonus is 0 and Initiative is unchanged.
            return val + initiativeBonus;
        }
        return base.ApplyToStat(stat, val);
    }
}

public class ArrowsAbility : Ability
{
    public ArrowsAbility() : base() { }

    public override int ApplyToStat(Characteristic stat, int val)
    {
        if (stat == Characteristic.CriticalHit && owner)
        {
            // Only shortbow, bow and longbow types of the active item double Critical Hit, so 5
            // becomes 10.
            string type = owner.ActiveItem.GetItemType();
            if (type == "shortbow" || type == "bow" || type == "longbow")
            {
                return val * 2;
            }
        }
        return base.ApplyToStat(stat, val);
    }
}

public class PowderAbility : Ability
{
    public PowderAbility() : base() { }

    public override int Apply(string type, int val)
    {
        if (type == "ranged_strength" && owner)
        {
            RangedItem item = owner.GetSlotRangeItem(ItemSlot.LeftHand);
            // Equipment.IsBlackpowder decides from the left-hand ranged item's type whether ranged
            // strength rises by 10.
            if (item != null && Equipment.IsBlackpowder(item.GetItemType()))
            {
                return val + 10;
            }
        }
        return base.Apply(type, val);
    }
}

public class WeightReductionAbility : Ability
{
    public WeightReductionAbility() : base() 
    {
        id = "strength7";
        name = "weight reduction";
        persistent = true;
    }

    public override int Apply(string type, int val)
    {
        if (type == "weight")
        {
            // Mathf.Max keeps weight from going below zero: 5 becomes 2, and 2 becomes 0.
            return Mathf.Max(0, val - 3);
        }
        return base.Apply(type, val);
    }
} 

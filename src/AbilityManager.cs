/*
 * Maps ability ids to Ability subclasses and creates instances of them by reflection. An unknown
 * id gives a plain Ability whose hooks change nothing. Abilities call RecordAbility when their
 * effect applies.
 */
using System.Collections.Generic;

public class AbilityManager
{
    /// <summary>
    /// Keys match the ids the subclass constructors set, for example "combat1" for
    /// CombatCriticalAbility. A new ability needs an entry here and a public parameterless
    /// constructor so Get can create it.
    /// </summary>
    private static Dictionary<string, System.Type> abilities = new Dictionary<string, System.Type> ()
    {
        // combat
        { "combat1", typeof(CombatCriticalAbility) },
        { "combat2", typeof(CombatParryAbility) },
        { "combat3", typeof(CombatDefenceAbility) },
        { "combat4", typeof(CombatAttacksAbility) },
        { "combat5", typeof(CombatRerollAbility) },
        
        // shoot
        { "shoot1", typeof(IgnoreCoverAbility) },
        { "shoot2", typeof(ReduceRangeAbility) },
        { "shoot3", typeof(MoveRateAbility) },
        { "shoot4", typeof(AutoReloadAbility) },
        { "shoot5", typeof(ShotIncreaseAbility) },
        { "shoot6", typeof(KnifeAbility) },
        { "shoot7", typeof(PistolAbility) },

        // strength
        { "strength1", typeof(ChargeAbility) },
        { "strength2", typeof(IgnoreTwoHandedPenaltyAbility) },
        { "strength3", typeof(PitFighterAbility) },
        { "strength4", typeof(ResilientAbility) },
        { "strength5", typeof(FearsomeAbility) },
        { "strength6", typeof(MightyBlowAbility) },
        { "strength7", typeof(WeightReductionAbility) },

        // academic
        { "academic1", typeof(LeaderRangeAbility) },
        { "academic2", typeof(StreetwiseAbility) },
        { "academic3", typeof(HaggleAbility) },
        { "academic4", typeof(ShardHunterAbility) },

        // speed
        { "speed1", typeof(PerceptionAbility) },
        { "speed2", typeof(QuickReactionAbility) },
        { "speed3", typeof(ReflexAbility) },
        { "speed4", typeof(IgnoreStunAbility) },
        { "speed5", typeof(DodgeAbility) },
        { "speed6", typeof(DoubleRangeAbility) },
        { "speed7", typeof(SprintAbility) },
        { "speed8", typeof(AmbushAbility) },
        { "heal", typeof(HealAbility) },

        // items
        { "madcap", typeof(MadCapAbility) },
        { "ale", typeof(AleAbility) },
        { "mandrake", typeof(MandrakeAbility) },
        { "crimson", typeof(CrimsonAbility) },
        { "arrows", typeof(ArrowsAbility) },
        { "powder", typeof(PowderAbility) },
    };

    public static Ruleset ruleset;

    public static Ability Get(string type)
    {
        if (abilities.ContainsKey(type))
        {
            System.Type t = abilities[type];
            // GetConstructor with an empty type array finds the public parameterless constructor;
            // if there is none it returns null and the Invoke call throws.
            return (Ability)t.GetConstructor(new System.Type[0]).Invoke(new object[0]);
        }

        // no Ability class found - return empty one with the specified type name
        return new Ability();
    }

    /// <summary>
    /// Makes one new instance per entry, in list order, so a repeated id gives separate instances
    /// and the result always has as many items as types.
    /// </summary>
    public static List<Ability> InstantiateAbilities(List<string> types)
    {
        var ret = new List<Ability>();

        for (int i = 0; i < types.Count; i++)
        {
            var ability = AbilityManager.Get(types[i]);
            ret.Add(ability);
        }

        return ret;
    }

    /// <summary>
    /// success defaults to true, so callers pass false only to record a failed use.
    /// </summary>
    public static void RecordAbility(Ability ability, string type, bool success = true)
    {
        bool doMetrics = false;
        if (doMetrics)
        {
            var name = "skillUsed";
            
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("skillID", ability.id);
            dict.Add("skillName", ability.name);
            dict.Add("skillType", type);
            dict.Add("success", success);
            
            Metrics.CustomEvent(name, dict);
        }
    }
}

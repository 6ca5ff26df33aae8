/*
 * Resolves what happens after a battle to characters taken out of action. ResolveOutOfAction rolls
 * a base outcome (recovered, injured or dead) during the battle and stores it on the character;
 * Apply later turns each stored outcome into a recovery or injury roll, a death flag, and lines on
 * that character's BattleResult. Init must run first, since it creates the shared GameRandom and
 * both weighted tables. Static helpers also choose and promote a new leader.
 */
using UnityEngine;
using System.Collections.Generic;

public class InjuryResolver : MonoBehaviour 
{
    /// <summary>
    /// Fourteen injury outcomes, each with weight 5, so every entry has the same odds.
    /// </summary>
    private ChanceEntry[] injuryTable;
    /// <summary>
    /// Recovery weights 75/15/10 for Full, Robbed and Survives.
    /// </summary>
    private ChanceEntry[] recoverTable;
    private GameRandom rand;

    public static string InjuryResultToString(InjuryResult result)
    {
        switch (result)
        {
            case InjuryResult.SevereHeadWound:
                return "Severe Head Wound";
            case InjuryResult.SevereLegWound:
                return "Severe Leg Wound";
            case InjuryResult.SevereArmWound:
                return "Severe Arm Wound";
            case InjuryResult.Blinded:
                return "Blinded";
            case InjuryResult.HandWound:
                return "Hand Wound";
            case InjuryResult.ChestWound:
                return "Chest Wound";
            case InjuryResult.Nervous:
                return "Nervous";
            case InjuryResult.OldWound:
                return "Old Wound";
            case InjuryResult.DeepWound:
                return "Deep Wound";
            case InjuryResult.LightArmWound:
                return "Light Arm Wound";
            case InjuryResult.LightLegWound:
                return "Light Leg Wound";
            case InjuryResult.LightChestWound:
                return "Light Chest Wound";
            case InjuryResult.LightHeadWound:
                return "Light Head Wound";
            case InjuryResult.Madness:
                return "Madness";
            case InjuryResult.Hardened:
                return "Hardened";
            case InjuryResult.Scars:
                return "Scars";
            default:
			    // Any value without its own case gets this generic label.
			    return "Injury";
        }
    }

	public GameRandom GetRNG()
	{
		// Exposes the same generator so other code draws from one shared sequence.
		return rand;
	}

    public void Init()
    {
        rand = new GameRandom();

        injuryTable = new ChanceEntry[]{
            new ChanceEntry(5, InjuryResult.SevereHeadWound),
            new ChanceEntry(5, InjuryResult.SevereLegWound),
            new ChanceEntry(5, InjuryResult.Blinded),
            new ChanceEntry(5, InjuryResult.HandWound),
            new ChanceEntry(5, InjuryResult.ChestWound),
            new ChanceEntry(5, InjuryResult.Nervous),
            new ChanceEntry(5, InjuryResult.DeepWound),
            new ChanceEntry(5, InjuryResult.LightArmWound),
            new ChanceEntry(5, InjuryResult.LightLegWound),
            new ChanceEntry(5, InjuryResult.LightChestWound),
            new ChanceEntry(5, InjuryResult.LightHeadWound),
            new ChanceEntry(5, InjuryResult.Madness),
            new ChanceEntry(5, InjuryResult.Hardened),
            new ChanceEntry(5, InjuryResult.Scars)
        };

        recoverTable = new ChanceEntry[]{
            new ChanceEntry(75, RecoveryResult.Full),
            new ChanceEntry(15, RecoveryResult.Robbed),
            new ChanceEntry(10, RecoveryResult.Survives)
        };
    }

    public BaseResult ResolveOutOfAction(Character character)
    {
        Ruleset ruleset = GetComponent<Ruleset> ();
        BattleController battleController = GetComponent<BattleController> ();
        RulesetData rulesetData = ruleset.GetData ();

        // Underdog odds apply only to a local player that BattleController reports as underdog;
        // every other character uses the base chances.
        bool underdog = character.player.IsLocal && battleController.IsUnderdog (character.player);

        ChanceEntry[] table = new ChanceEntry[] {
            new ChanceEntry (underdog ? rulesetData.UnderdogRecoverChance : rulesetData.BaseRecoverChance, BaseResult.Recovered),
            new ChanceEntry (underdog ? rulesetData.UnderdogInjuryChance : rulesetData.BaseInjuryChance, BaseResult.Injured),
            new ChanceEntry (underdog ? rulesetData.UnderdogDeadChance : rulesetData.BaseDeadChance, BaseResult.Dead)
        };

        var result = (BaseResult)rand.ChanceFromTable(table);
        // Stored so Apply can act on it after the battle.
        character.injuryResult = result;
        return result;
    }

	public void Apply(Player player)
	{
		// A null player is ignored.
		if (player == null)
		{
			return;
		}

		List<Character> characters = player.characters;
		for (int i = 0; i < characters.Count; i++)
		{
			Character character = characters [i];

			// The character's position in the warband's saved list selects its row in the results
			// panel.
			int resultIndex = player.warbandData.characters.IndexOf(player.characters[i].data);

		    // This can be null, so every write to it below is guarded.
		    BattleResult battleResult = ResultsPanel.GetBattleResult(resultIndex);

            switch (character.injuryResult)
            {
                case BaseResult.Recovered:
                    ResolveRecoveryResult(battleResult, character);
                    break;
                case BaseResult.Injured:
                    ResolveInjuryResult(battleResult, character);
                    break;
                case BaseResult.Dead:
                    character.data.dead = true;
                    if (battleResult != null)
                    {
                        battleResult.dead = true;
                    }
                    break;
            }
        }
	}

	/// <summary>
	/// Picks the living Leader-type character with the highest Leadership; a strict comparison
	/// keeps the earliest on ties, so stats 7, 8, 8 pick the first 8. Returns null when no living
	/// leader exists.
	/// </summary>
	public static CharacterData GetNextLeader(WarbandData warband)
	{
		var characterIndex = -1;
		var leadership = int.MinValue + 1;
		for   (int i = 0; i < warband.characters.Count; i++)
		{
			if (!warband.characters[i].dead && warband.characters[i].type == WarriorType.Leader)
			{
				var stat = warband.characters[i].stats.Get(Characteristic.Leadership);
				if (stat > leadership)
				{
					leadership = stat;
					characterIndex = i;
				}
			}
		}
		if (characterIndex < 0)
		{
			return null;
		}
		return warband.characters[characterIndex];
	}

	public static void PromoteCharacter(CharacterData character)
	{
		if (character != null)
		{
			character.leader = true;
			character.template = "captain";
			
			WarbandTemplateData warbandTemplateData = WarbandTemplate.Instance.GetWarbandTemplate(character.warband);
			// Rebuilds the character from its warband template after the template change.
			SaveData.RefreshCharacterData(warbandTemplateData, character);

			Metrics.CustomEvent("warbandUpdated", new Dictionary<string, object>{ {"changeType", "Leader" } });
		}
	}

    void ResolveInjuryResult(BattleResult battleResult, Character character)
    {
        var result = (InjuryResult)rand.ChanceFromTable(injuryTable);
        var lightChance = 75;

	    if (battleResult != null)
	    {
	        // The description key uses the outcome's numeric enum value, and the character's name
	        // is passed to the localised text.
	        battleResult.injuries.Add(Localisation.GetString("t.injury.desc." + (int) result,
	            new Dictionary<string, object> {{"name", character.data.GetName()}}));
	    }

        switch (result)
        {
            case InjuryResult.SevereHeadWound:
                // Half the time a severe head wound also adds the Stupid mental state.
                if (rand.Chance(50))
                {
                    if (battleResult != null) battleResult.injuries.Add(Localisation.GetString("t.injury.stupid"));
                    character.data.AddToMentalHistory(MentalState.Stupid);
                }
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.SevereLegWound:
                AddInjuryHistory(character, Characteristic.Move, result, -1);
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.SevereArmWound:
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.Blinded:
                // Stat losses are stored as negative history entries drawn from a random range.
                AddInjuryHistory(character, Characteristic.BallisticSkill, result, -rand.Range(5, 16));
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.HandWound:
                AddInjuryHistory(character, Characteristic.WeaponSkill, result, -rand.Range(3, 8));
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.ChestWound:
                AddInjuryHistory(character, Characteristic.Wounds, result, -1);
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.Nervous:
                AddInjuryHistory(character, Characteristic.Initiative, result, -rand.Range(5, 16));
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.OldWound:
                AddToInjuryCount(battleResult, character.data, 1);
                break;
            case InjuryResult.DeepWound:
                // A deep wound adds a random amount from rand.Range(1, 4) instead of 1.
                AddToInjuryCount(battleResult, character.data, rand.Range(1, 4));
                break;
            case InjuryResult.LightArmWound:
                // Light wounds add an injury only when a Chance(75) roll succeeds.
                if (rand.Chance(lightChance))
                {
                    AddToInjuryCount(battleResult, character.data, 1);
                }
                break;
            case InjuryResult.LightLegWound:
			    if (rand.Chance(lightChance))
			    {
                    AddToInjuryCount(battleResult, character.data, 1);
			    }
                break;
            case InjuryResult.LightChestWound:
                if (rand.Chance(lightChance))
                {
                    AddToInjuryCount(battleResult, character.data, 1);
                }
                break;
            case InjuryResult.LightHeadWound:
                if (rand.Chance(lightChance))
                {
                    AddToInjuryCount(battleResult, character.data, 1);
                }
                break;
            case InjuryResult.Madness:
                // These three outcomes change mental state only and add no injury count.
                character.data.AddToMentalHistory(MentalState.Frenzy);
			    break;
            case InjuryResult.Hardened:
                character.data.AddToMentalHistory(MentalState.FearImmune);
			    break;
            case InjuryResult.Scars:
                character.data.AddToMentalHistory(MentalState.Fear);
			    break;
        }
    }

    private void ResolveRecoveryResult(BattleResult battleResult, Character character)
    {
        var result = (RecoveryResult)rand.ChanceFromTable(recoverTable);

		// Only a Leader can be robbed; anyone else is treated as making a full recovery, and the
		// description below reflects the changed result.
		if (character.data.type != WarriorType.Leader && result == RecoveryResult.Robbed)
		{
			result = RecoveryResult.Full;
		}

        if (battleResult != null)
        {
	        battleResult.recovery.Add(Localisation.GetString("t.recover.desc." + (int) result,
                new Dictionary<string, object> { { "name", character.data.GetName() } }));
        }

        switch(result)
		{
			case RecoveryResult.Full:
				break;
			case RecoveryResult.Bitter:
				break;
			case RecoveryResult.Robbed:
				// Robbery replaces all equipment with an empty set.
				character.data.items = new EquipmentData();
				break;
			case RecoveryResult.Sold:
				break;
			case RecoveryResult.Survives:
				// Saved xp always rises; the battle result also records it when present.
				character.data.xp++;
				if (battleResult != null)
				{
					battleResult.xpAwards.Add("+1 xp (Recovery Bonus)");
					battleResult.xp++;
				}
				break;
			case RecoveryResult.Captured:
				break;

		}
    }

    private void AddToInjuryCount(BattleResult result, CharacterData data, int amount)
    {
        // The character's injury count grows by amount, and the same amount is added to the missed
        // battles shown in the result.
        data.injury += amount;
        if (result != null)
        {
            result.missBattles += amount;
        }
    }

    private void AddInjuryHistory(Character character, Characteristic characteristic, InjuryResult result, int amount)
    {
        var index = (int)result;
        // The history tag is the injury's numeric enum value followed by "i"; a value of 2 would
        // give "2i".
        character.data.stats.AddHistory(characteristic, StatHistoryType.Injury, amount, index+"i");
    }
}

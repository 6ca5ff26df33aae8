/*
 * Template that generates a randomised CharacterData: name, head and hair, stats through
 * WarbandTemplate.GenerateStat, one of several starting equipment sets, skills found in the
 * template's trees, level from xp and two palette colours. Every random draw goes through
 * GameController.GetRNG(). Head and hair values of -1 ask for a random pick from the headSettings
 * chance lists, and an equipment slot holding comma-separated items picks one of them.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatTemplateData {
	public Characteristic stat;
	public int min;
	public int max;
}

[CreateAssetMenu(fileName = "template_warrior", menuName = "Core/Warrior Template", order = 5)]
public class WarriorTemplateData : ScriptableObject {
	public string id;
	public WarriorType type;
	public string race;
	public string label;
	public string nick;
	public int cost;
	public int fateCost;
	public bool canHire = true;
	public bool leader;
	public int xp;
	public int xpAdjust;  // sets the min rand for xp gained
	/// <summary>
	/// -1 here and in hair makes Generate draw a random model index.
	/// </summary>
	public int head = -1;
	public int hair = -1;
	public string body;
	public List<StatTemplateData> stats;
	public string behaviour = "merc";
	public List<Characteristic> keyStats;
	public List<string> trees;
	public List<string> skills;
	public List<string> unlocks;
	/// <summary>
	/// Starts with one empty equipment set.
	/// </summary>
	public List<EquipmentData> equipment = new List<EquipmentData>(){new EquipmentData()};
	[EnumFlags]
    public MentalState mentalState;
	public HeadSettings headSettings;
	public WarriorColours colours;

	/// <summary>
	/// First matching stat entry, or null.
	/// </summary>
	public StatTemplateData GetStatData(Characteristic stat) {
		return stats.Find(x => x.stat == stat);
	}

	/// <summary>
	/// Missing settings or an index past the end give a new HeadData rather than null.
	/// </summary>
	public HeadData GetHeadAsset(int index) {
		if (headSettings != null && index < headSettings.heads.Count) {
			return headSettings.heads[index];
		}

		return new HeadData();
	}

	/// <summary>
	/// Expects headSettings to be assigned; each head's chance is paired with its index, and the
	/// result of ChanceFromTable is cast to int as the head index.
	/// </summary>
	public int RandomHeadModel() {
		List<HeadData> source = headSettings.heads;
		ChanceEntry[] table = new ChanceEntry[source.Count];

		for (int i = 0; i < source.Count; i++) {
			table[i] = new ChanceEntry(source[i].chance, i);
		}

		return (int)GameController.GetRNG().ChanceFromTable(table);
	}

	/// <summary>
	/// Same table build as RandomHeadModel, but over the hair chance list.
	/// </summary>
	public int RandomHairModel() {
		List<int> source = headSettings.hairChances;
		ChanceEntry[] table = new ChanceEntry[source.Count];

		for (int i = 0; i < source.Count; i++) {
			table[i] = new ChanceEntry(source[i], i);
		}

		return (int)GameController.GetRNG().ChanceFromTable(table);
	}

	/// <summary>
	/// Copies the template's slot items, source, into the character's items, target. A
	/// slot item "a,b" picks one at random.
	/// </summary>
	private void AssignEquipment(EquipmentData target, EquipmentData source) {
		// A null source, which Generate passes when the template has no equipment sets, leaves the
		// target items unchanged.
		if (target != null && source != null) {
			// Source slots that are null or empty leave the matching target slot as it was.
			for (int i = 0; i < target.slots.Count; i++) {
				// Indexes source by target's slot count, so the template needs at least as many slots.
				if (!string.IsNullOrEmpty(source.slots[i].item)) {
					string[] items = source.slots[i].item.Split(new char[]{','});
					int index = GameController.GetRNG().Range(0, items.Length);

					target.slots[i].item = items[index];
				}
			}
		}
	}

	public CharacterData Generate() {
		CharacterData data = new CharacterData();

		data.type = this.type;
		data.name = WarbandTemplate.RandomName(this.race);
        data.nick = this.nick;
		data.template = this.id;
		data.race = this.race;
		data.head = this.head == -1 ? RandomHeadModel() : this.head;
		data.hair = this.hair == -1 ? RandomHairModel() : this.hair;
        data.mentalState = this.mentalState;

		// stats
		StatLineData stats = new StatLineData();

		// Characteristics are generated in this order; CriticalHit is then set from a Ruleset
		// constant instead of the template.
		WarbandTemplate.GenerateStat(Characteristic.Move, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.Attacks, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.WeaponSkill, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.BallisticSkill, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.Strength, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.Wounds, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.Initiative, this, stats);
		WarbandTemplate.GenerateStat(Characteristic.Leadership, this, stats);

        stats.Set(Characteristic.CriticalHit, Ruleset.CRITICAL_CHANCE);
		data.stats = stats;

        // equipment
        EquipmentData startingItems = null;

        // One equipment set is chosen at random; with an empty list, startingItems stays null.
        if (this.equipment.Count > 0) {
            startingItems = this.equipment[GameController.GetRNG().Range(0, this.equipment.Count)];
        }

        AssignEquipment(data.items, startingItems);

		// skills
		data.trees.AddRange(this.trees);

		for (int i = 0; i < this.skills.Count; i++) {
			// Skills are looked up in the trees just added, so the trees must be copied first; ids
			// that are not found are skipped.
			SkillData skillData = Skills.FindSkill(this.skills[i], data.trees);

			if (skillData != null) {
				Skills.UnlockSkill(data, skillData);
			}
		}

		// experience
		data.xp = this.xp;
		data.level = Skills.CalculateLevel(data.xp);

		// unlocks
        data.unlocks.AddRange(this.unlocks);

		// colours
        data.customColors.Clear();
		int count = colours.Count();
		int index1 = GameController.GetRNG().Range(0, count);
		int index2 = GameController.GetRNG().Range(0, count);

		data.customColors.Add(ColorData.FromColor(colours.Get(index1)));
		data.customColors.Add(ColorData.FromColor(colours.Get(index2)));

		return data;
	}
}

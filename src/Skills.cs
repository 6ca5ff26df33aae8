/*
 * Loads race-specific skill trees from Resources, caching the ones it finds, and uses them to look
 * up skills by id across a character's five trees. ValidateSkills, RefreshItemUnlocks and
 * UnlockSkill apply those skills to CharacterData, while CalculateLevel and GetXpForLevel convert
 * between xp and level on a triangular scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skills {
	/// <summary>
	/// The order must match SkillTreeType, since tree types and names are converted by index.
	/// </summary>
	static List<string> treeTypes = new List<string>(new string[] { "combat","shooting","academic","strength","speed" });
	static Dictionary<string, SkillTreeData> treeCache = new Dictionary<string, SkillTreeData>();

	/// <summary>
	/// An unknown id gives -1 cast to the enum.
	/// </summary>
	public static SkillTreeType GetTreeType(string id) {
		return (SkillTreeType)treeTypes.IndexOf(id);
	}

	/// <summary>
	/// The key joins the race with the tree's name and is loaded from the Skills folder. Only trees
	/// that are found get cached, so a missing one is requested again on every call; an empty race
	/// gives null.
	/// </summary>
	static SkillTreeData LoadSkillTree(SkillTreeType type, string race) {
		SkillTreeData tree = null;
		if (!string.IsNullOrEmpty(race)) {
			string key = race + "_" + treeTypes[(int)type];
			if (!treeCache.TryGetValue (key, out tree)) {
				tree = Resources.Load ("Skills/" + key) as SkillTreeData;
				if (tree != null) {
					treeCache.Add (key, tree);
				}
			}
		}

		return tree;
	}

	/// <summary>
	/// The list holds one race per tree type and is indexed by that type.
	/// </summary>
	public static SkillTreeData GetSkillTree(SkillTreeType type, List<string> trees) {
		return LoadSkillTree (type, trees [(int)type]);
	}

	/// <summary>
	/// Searches the five trees in enum order and returns the first match.
	/// </summary>
	public static SkillData FindSkill(string id, List<string> trees) {
		for (int i = 0; i < 5; ++i) {
			SkillTreeData tree = GetSkillTree((SkillTreeType)i, trees);
			if (tree != null) {
				SkillData skill = tree.FindSkill (id);
				if (skill != null) {
					return skill;
				}
			} 
		}
		return null;
	}

	/// <summary>
	/// Each skill not found in the character's trees is removed, and one point is refunded for it.
	/// </summary>
	public static void ValidateSkills(CharacterData data) {
		List<string> invalidSkills = new List<string>();
		for (int j = 0; j < data.skills.Count; ++j) {
			SkillData sd = Skills.FindSkill(data.skills[j], data.trees);
			if (sd == null) {
				invalidSkills.Add(data.skills[j]);
			}
		}
		for (int j = 0; j < invalidSkills.Count; ++j) {
			data.skills.Remove(invalidSkills[j]);
		}
		data.points += invalidSkills.Count;
	}

	/// <summary>
	/// Item levels rise on every call, so callers must clear itemLevels first, as
	/// RefreshCharacterData does.
	/// </summary>
	public static void RefreshItemUnlocks(CharacterData data) {
		for (int j = 0; j < data.skills.Count; ++j) {
			SkillData skill = Skills.FindSkill(data.skills[j], data.trees);
			for (int k = 0; k < skill.unlocks.Count; ++k) {
				UnlockData unlock = skill.unlocks[k];
				switch(unlock.type) {
				case SkillType.ItemUnlock:
					if (!data.unlocks.Contains(unlock.data)) {
						data.unlocks.Add(unlock.data);
					}
					break;
				case SkillType.ItemLevelUnlock:
					data.IncreaseItemLevel(unlock.data);
					break;
				}
			}
		}
	}

	public static void UnlockSkill(CharacterData data, SkillData skill) {
		if (!data.skills.Contains(skill.id)) {
			data.skills.Add(skill.id);
		}

		// Entries pair a chance with the increase rolled for most stats; Wounds uses woundProbs
		// instead, and Attacks always rises by 1.
		ChanceEntry[] statProbs = new ChanceEntry[] {
			new ChanceEntry(15, 3),
			new ChanceEntry(35, 4),
			new ChanceEntry(35, 5),
			new ChanceEntry(10, 6),
			new ChanceEntry(5, 7)
		};
		ChanceEntry[] woundProbs = new ChanceEntry[] {
			new ChanceEntry(20, 2),
			new ChanceEntry(40, 3),
			new ChanceEntry(20, 4)
		};

		for (int k = 0; k < skill.unlocks.Count; ++k) {
			UnlockData unlock = skill.unlocks[k];
			switch(unlock.type) {
			case SkillType.ItemUnlock:
				if (!data.unlocks.Contains(unlock.data)) {
					data.unlocks.Add(unlock.data);
				}
				break;
			case SkillType.ItemLevelUnlock:
				data.IncreaseItemLevel(unlock.data);
				break;
			case SkillType.SkillUnlock:
				break;
			case SkillType.Stat:
				Characteristic c = StatLine.GetStatFromString(unlock.data);
				if (c == Characteristic.Attacks) {
					data.stats.AddHistory(c, StatHistoryType.SkillIncrease, 1, skill.id);
				}else {
					int result = c == Characteristic.Wounds ? (int)GameController.GetRNG().ChanceFromTable(woundProbs) : 
						(int)GameController.GetRNG().ChanceFromTable(statProbs);
					data.stats.AddHistory(c, StatHistoryType.SkillIncrease, result, skill.id);
				}
				break;
			case SkillType.Ability:
				if (!data.abilities.Contains (unlock.data)) {
					data.abilities.Add(unlock.data);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Level L needs L(L+1)/2 xp. Example: 5 xp passes the thresholds 1 and 3 but not 6, so it
	/// gives level 2.
	/// </summary>
	public static int CalculateLevel(int xp) {
		int x = 0;
		int lvl = 0;

		while (x <= xp) {
			x += lvl + 1;
			if (x <= xp)
				lvl++;
		}
		return lvl;
	}

	public static int GetXpForLevel(int level) {
		int totalxp = 0;
		// level 1 = 1xp
		// level 2 = 3xp
		// level 3 = 6 xp
		for (int x = 0; x < level + 1; ++x) {
			totalxp += x;
		}
		return totalxp;
	}
}

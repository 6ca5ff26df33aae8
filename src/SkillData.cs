/*
 * Skill tree data in which each skill lists dependencies and unlocks, and GetState derives a
 * character's state for that skill; SkillTreeData holds one tree's skills with a lookup by id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UnlockData {
	public SkillType type;
	public string data;
}

[System.Serializable]
public class SkillDependency {
	public SkillDependencyType dependencyType;
	public List<string> items = new List<string>();
	public int threshold;
}

[System.Serializable]
public class SkillData {
	public string id = string.Empty;
	public string group = string.Empty;
	public int groupIndex = 0;
	public bool active = true;
	public string label = string.Empty;
	public List<SkillDependency> dependencies = new List<SkillDependency>();
	public Sprite icon;
	public int cost;
	public int order;
	public int row;
	public int col;
	public List<UnlockData> unlocks;
	public SkillType type;

	/// <summary>
	/// Unlocked if the character already has the skill; otherwise Available when every dependency
	/// is met or there are none, and Locked in all other cases.
	/// </summary>
	public SkillState GetState(CharacterData data) {
		if (data.skills.Contains(id)) {
			return SkillState.Unlocked;
		}

		List<bool> results = new List<bool>();

		for (var i = 0; i < dependencies.Count; i++) {
			SkillDependency dep = dependencies[i];
			bool met = false;

			// A slot is added as false first and overwritten once the dependency has been
			// evaluated.
			results.Add(false);

			switch (dep.dependencyType) {
				// A List dependency is met when the character has any one of the listed skills.
				case SkillDependencyType.List: {
					for (int j = 0; j < dep.items.Count; j++) {
						if (data.skills.Contains(dep.items[j])) {
							met = true;
							break;
						}
					}
				}
				break;

				// Count and Item dependencies are never met here, so a skill with either stays
				// Locked unless it is already unlocked.
				case SkillDependencyType.Count: {
					met = false;
				}
				break;

				case SkillDependencyType.Stat: {
					// Reads only the first item as the stat name and needs the value to reach the
					// threshold; e.g. a threshold of 4 is met by 4 or more.
					Characteristic stat = StatLine.GetStatFromString(dep.items[0]);

					if (data.stats.Get(stat) >= dep.threshold) {
						met = true;
					}
				}
				break;

				case SkillDependencyType.Item: {
					met = false;
				}
				break;
			}

			results[i] = met;
		}

		if (dependencies.Count == 0 || results.TrueForAll(x => x == true)) {
			return SkillState.Available;
		}

		return SkillState.Locked;
	}
}

[CreateAssetMenu(fileName="skill_tree", menuName="Core/Skill Tree", order=5)]
public class SkillTreeData : ScriptableObject {
	public SkillTreeType type;
	public List<SkillData> skills = new List<SkillData>();

	/// <summary>
	/// Linear search by id; returns null when the id is absent.
	/// </summary>
	public SkillData FindSkill(string id) {
		for (int i = 0; i < skills.Count; i++) {
			if (skills[i].id == id) {
				return skills[i];
			}
		}

		return null;
	}
}

/*
 * Warband template asset that builds characters from its warrior templates, looking them up by id
 * and stamping each result with this warband's type.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "template_warband", menuName = "Core/Warband Template", order = 4)]
public class WarbandTemplateData : ScriptableObject {
	public WarbandType type;
	[Tooltip("friendly name")]
	public string name;
	public string race;
	[Tooltip("starting gold")]
	public int gold;
	[Tooltip("maximum warriors/hired swords")]
	public int warriorLimit = 8;
	[Tooltip("leader influence range")]
	public int leaderRange = 6;
	[Tooltip("item rarity modification")]
	public int rarity;
	public Sprite icon;
	public string description;
	public string[] info;
	public List<WarriorTemplateData> templates;
	public List<WarriorTemplateData> hiredTemplates;
	public string campName = string.Empty;
	/// <summary>
	/// Five empty tree names by default.
	/// </summary>
	public List<string> trees = new List<string>(){
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty
	};

	/// <summary>
	/// Hired templates are searched first, so a hired template wins when its id matches a regular
	/// one; the result is null if neither list has the id.
	/// </summary>
	public WarriorTemplateData GetWarriorTemplate(string name) {
		WarriorTemplateData value = hiredTemplates.Find(x => x.id == name);

		if (value == null) {
			value = templates.Find(x => x.id == name);
		}

		return value;
	}

	public CharacterData GenerateCharacter(string template) {
		return GenerateCharacter(GetWarriorTemplate(template));
	}

	/// <summary>
	/// With a null template the result is a blank CharacterData whose warband is not set from this
	/// asset.
	/// </summary>
	public CharacterData GenerateCharacter(WarriorTemplateData templateData) {
		CharacterData data = new CharacterData();

		if (templateData != null) {
			data = templateData.Generate();
			data.warband = type;
		}

		return data;
	}
}

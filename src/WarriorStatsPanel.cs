/*
 * Fills a warrior's stat panel: Init clears earlier state and starts Load, which loads the four
 * equipment slots in turn, instantiates abilities, then sets the rank and each of the 11
 * characteristics on its StatItem. Each shown value is the base stat plus a bonus built from item
 * bonuses, when applyItemBonus is set, and persistent abilities, with Move also shifted by a
 * weight-based table. Pressing a stat or the rank opens the matching info panel for the current
 * character.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Inspector pairing of one characteristic with the StatItem that displays it.
/// </summary>
[System.Serializable]
public class StatItemData
{
	public Characteristic stat;
	public StatItem item;
}

public class WarriorStatsPanel : MonoBehaviour
{
	public StatItem rank;

	public List<StatItemData> statItems;
	public StatInfoPanel statInfoPanel;
	public RankInfoPanel rankInfoPanel;

	/// <summary>
	/// Gives an empty right hand a Fist so unarmed values include it.
	/// </summary>
	public bool loadFist = true;
	public bool applyItemBonus = true;
	public bool showKeyCharacteristics = true;

	/// <summary>
	/// Total weight of the loaded items, then passed through every ability's "weight" rule; it
	/// selects the move reduction.
	/// </summary>
	private int itemWeight;
	private CharacterData character;
	/// <summary>
	/// The four slot keys are added at the start of LoadItems and hold null while empty or loading,
	/// so the stat getters index them directly.
	/// </summary>
	private Dictionary<ItemSlot, Item> slots = new Dictionary<ItemSlot, Item>();
	private List<Ability> abilities = new List<Ability>();

	void Awake()
	{
		// Info panels start hidden and are hidden again on disable and on each Init.
		if(statInfoPanel != null)
			statInfoPanel.gameObject.SetActive(false);
		if(rankInfoPanel != null)
			rankInfoPanel.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		if(statInfoPanel != null)
			statInfoPanel.gameObject.SetActive(false);
		if(rankInfoPanel != null)
			rankInfoPanel.gameObject.SetActive(false);
	}

	public void Init(CharacterData data, EquipmentData items)
	{
		character = data;
		if(statInfoPanel != null)
			statInfoPanel.gameObject.SetActive(false);
		if(rankInfoPanel != null)
			rankInfoPanel.gameObject.SetActive(false);

		// A load still waiting on items is stopped, so it cannot write into the new warrior's slots.
		StopAllCoroutines();
		// Required because LoadItems uses Add, which throws on keys left from the previous
		// warrior.
		slots.Clear();
		abilities.Clear();
		StartCoroutine(Load(data, items));
	}

	IEnumerator Load(CharacterData data, EquipmentData items)
	{
		WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(data.warband);
		WarriorTemplateData template = warbandTemplate.GetWarriorTemplate(data.template);

		// Items must finish first: LoadAbilities reads the right-hand slot and the weight rules
		// need the item total.
		yield return LoadItems(items);
		LoadAbilities(data);

		// Each ability receives the previous ability's result.
		for(int i = 0; i < abilities.Count; ++i)
			itemWeight = abilities[i].Apply("weight", itemWeight);
		
		rank.Apply(data.level, 0);
		rank.ShowHighlight(false);

		// Walks characteristic values 0 through 10; key stats from the warrior template are
		// highlighted when showKeyCharacteristics is on.
		for(int i = 0; i < 11; ++i)
		{
			Characteristic characteristic = (Characteristic)i;
			StatItem item = GetStatItem(characteristic);
			Apply(characteristic, data);

			if(showKeyCharacteristics && item)
				item.ShowHighlight(template.keyStats.Contains(characteristic));
		}
	}

	StatItem GetStatItem(Characteristic stat)
	{
		// First matching entry; null when the characteristic has no entry.
		StatItemData data = statItems.Find(x => x.stat == stat);
		if(data != null)
			return data.item;
		
		return null;
	}

	void Apply(Characteristic stat, CharacterData data)
	{
		StatLineData stats = data.stats;
		StatItem item = GetStatItem(stat);
		SetupButton(item.gameObject, stat);

		int val = stats.Get(stat);
		// The Move item is cast to MoveStatItem, which shows walk and run separately, each with
		// its own weight adjustment.
		if(stat == Characteristic.Move)
		{
			MoveStatItem moveItem = (MoveStatItem)item;
			moveItem.Apply(MoveStatType.Move, val, GetMove(MoveStatType.Move));
			moveItem.Apply(MoveStatType.Run, val, GetMove(MoveStatType.Run));
		}
		else
			item.Apply(val, GetBonus(stat));
	}

	int GetBonus(Characteristic stat)
	{
		// Move, Wounds and Attacks get no bonus here; Move's adjustments come through GetMove
		// instead.
		switch(stat)
		{
			case Characteristic.Move:
				return 0;
			
			case Characteristic.WeaponSkill:
				return GetWeaponSkill();
			
			case Characteristic.BallisticSkill:
				return GetBallisticSkill();
			
			case Characteristic.Strength:
				return GetStrength();
			
			case Characteristic.Wounds:
				return 0;
			
			case Characteristic.Initiative:
				return GetInitiative();
			
			case Characteristic.Attacks:
				return 0;
			
			case Characteristic.Leadership:
				return GetLeadership();
			
			case Characteristic.Defence:
				return GetDefence();
			
			case Characteristic.CriticalHit:
				return GetCriticalHitChance();
			
			case Characteristic.Parry:
				return GetParryChance();
			
		}
		return 0;
	}

	void LoadAbilities(CharacterData data)
	{
		abilities = AbilityManager.InstantiateAbilities(data.abilities);
		for(int i = 0; i < abilities.Count; ++i)
		{
			// Exact type match only; the ability receives the right-hand item, which may be a Fist
			// or null.
			if(abilities[i].GetType() == typeof(IgnoreTwoHandedPenaltyAbility))
			{
				IgnoreTwoHandedPenaltyAbility ability = (IgnoreTwoHandedPenaltyAbility)abilities[i];
				ability.rightItem = (CombatItem)slots[ItemSlot.RightHand];
			}
		}
	}

	IEnumerator LoadItems(EquipmentData data)
	{
		// Keys are added before any waiting so later code can index every slot even if it stays
		// empty.
		slots.Add(ItemSlot.Head, null);
		slots.Add(ItemSlot.Armour, null);
		slots.Add(ItemSlot.RightHand, null);
		slots.Add(ItemSlot.LeftHand, null);

		// Slots load in sequence, each waiting for its own asset request.
		yield return LoadSlot(data, ItemSlot.Head);
		yield return LoadSlot(data, ItemSlot.Armour);
		yield return LoadSlot(data, ItemSlot.RightHand);
		yield return LoadSlot(data, ItemSlot.LeftHand);

		// The fist is added only after loading, so an equipped right-hand item takes precedence.
		if(slots[ItemSlot.RightHand] == null && loadFist)
			slots[ItemSlot.RightHand] = new Fist(null);

		itemWeight = 0;
		foreach(Item item in slots.Values)
		{
			if(item != null)
			{
				// Each item's level is set from the character's level for that item type before
				// its weight is summed.
				item.Level = character.GetItemLevel(item.GetItemType());
				itemWeight += item.GetWeight();
			}
		}
	}

	IEnumerator LoadSlot(EquipmentData data, ItemSlot slot)
	{
		string name = data.GetSlotItem(slot);
		// An empty slot name or a null request leaves the slot null.
		if(string.IsNullOrEmpty(name))
			yield break;

		ItemRequest request = Equipment.GetItemDataAsync(name);
		if(request == null)
			yield break;
		
		// Polled once per frame until the item data arrives.
		while(!request.isDone)
			yield return null;

		Item item = Equipment.GetItem(request.asset);
		slots[slot] = item;
	}

	void SetupButton(GameObject statItem, Characteristic characteristic)
	{
		Button button = statItem.GetComponent<Button>();

		if(button != null)
		{
			// Listeners are replaced so repeated Init calls don't stack handlers on the same
			// button.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(delegate { StatItemPressed(characteristic); });
		}
	}

	void StatItemPressed(Characteristic characteristic)
	{
		if(statInfoPanel != null)
		{
			statInfoPanel.gameObject.SetActive(true);
			statInfoPanel.Init(character, characteristic);
			// Show is sent by message to the panel's object after Init has given it the character
			// and stat.
			statInfoPanel.gameObject.SendMessage("Show");
		}
	}

	public void RankItemPressed()
	{
		if(rankInfoPanel != null)
		{
			rankInfoPanel.gameObject.SetActive(true);
			rankInfoPanel.Init(character);
			rankInfoPanel.gameObject.SendMessage("Show");
		}
	}

	/// <summary>
	/// Runs a value through the persistent abilities only, in list order, each taking the previous
	/// result.
	/// </summary>
	public int ApplyAbilitiesToStat(Characteristic stat, int val)
	{
		int result = val;
		for(int i = 0; i < abilities.Count; ++i)
		{
			if(abilities[i].persistent)
				result = abilities[i].ApplyToStat(stat, result);
		}
		return result;
	}

	int GetMove(MoveStatType type)
	{
		int val = 0;
		// Unlike the other getters, abilities see 0 here; item bonuses and the weight adjustment
		// are added afterwards.
		val = ApplyAbilitiesToStat(Characteristic.Move, val);
		
		if(applyItemBonus)
			foreach(Item item in slots.Values)
				if(item != null)
					val += item.GetStatBonus(Characteristic.Move);

		// Row chosen by total item weight, indexed by move type, and added to the move value.
		int[] reduction = Equipment.GetMoveReduction(itemWeight);
		val += reduction[(int)type];

		return val;
	}

	int GetStrength()
	{
		int val = 0;
		// Only the right-hand item contributes Strength.
		if(applyItemBonus && slots[ItemSlot.RightHand] != null)
			val += slots[ItemSlot.RightHand].GetStatBonus(Characteristic.Strength);
		val = ApplyAbilitiesToStat(Characteristic.Strength, val);
		return val;
	}

	int GetWeaponSkill()
	{
		int val = 0;
		val = ApplyAbilitiesToStat(Characteristic.WeaponSkill, val);
		return val;
	}

	int GetBallisticSkill()
	{
		int val = 0;
		val = ApplyAbilitiesToStat(Characteristic.BallisticSkill, val);
		return val;
	}

	int GetDefence()
	{
		int val = 0;
		// Head and armour count whenever present; a left-hand item counts only if its base type is
		// ArmourItem.
		if(applyItemBonus && slots[ItemSlot.Head] != null)
			val += slots[ItemSlot.Head].GetStatBonus(Characteristic.Defence);

		if(applyItemBonus && slots[ItemSlot.Armour] != null)
			val += slots[ItemSlot.Armour].GetStatBonus(Characteristic.Defence);

		if(applyItemBonus && slots[ItemSlot.LeftHand] != null)
		{
			if(Equipment.CompareBaseItemType(slots[ItemSlot.LeftHand], typeof(ArmourItem)))
				val += slots[ItemSlot.LeftHand].GetStatBonus(Characteristic.Defence);
		}
		val = ApplyAbilitiesToStat(Characteristic.Defence, val);
		return val;
	}

	/// <summary>
	/// Initiative and Leadership sum bonuses from every slot, unlike the hand-only stats.
	/// </summary>
	public int GetInitiative()
	{
		int val = 0;
		if(applyItemBonus)
			foreach(Item item in slots.Values)
				if(item != null)
					val += item.GetStatBonus(Characteristic.Initiative);

		val = ApplyAbilitiesToStat(Characteristic.Initiative, val);
		return val;
	}

	public int GetLeadership()
	{
		int val = 0;
		if(applyItemBonus)
			foreach(Item item in slots.Values)
				if(item != null)
					val += item.GetStatBonus(Characteristic.Leadership);
		val = ApplyAbilitiesToStat(Characteristic.Leadership, val);
		return val;
	}

	public int GetParryChance()
	{
		int val = 0;
		// Parry and critical chance use both hands; item bonuses are summed first, abilities
		// applied after.
		if(applyItemBonus && slots[ItemSlot.RightHand] != null)
			val += slots[ItemSlot.RightHand].GetStatBonus(Characteristic.Parry);

		if(applyItemBonus && slots[ItemSlot.LeftHand] != null)
			val += slots[ItemSlot.LeftHand].GetStatBonus(Characteristic.Parry);
		
		val = ApplyAbilitiesToStat(Characteristic.Parry, val);
		return val;
	}

	public int GetCriticalHitChance()
	{
		int val = 0;
		if(applyItemBonus && slots[ItemSlot.RightHand] != null)
			val += slots[ItemSlot.RightHand].GetStatBonus(Characteristic.CriticalHit);

		if(applyItemBonus && slots[ItemSlot.LeftHand] != null)
			val += slots[ItemSlot.LeftHand].GetStatBonus(Characteristic.CriticalHit);
		
		val = ApplyAbilitiesToStat(Characteristic.CriticalHit, val);
		return val;
	}
}

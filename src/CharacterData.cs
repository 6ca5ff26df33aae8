/*
 * Serializable record of one warrior's identity, appearance indices, progress, equipment, stats
 * and learned lists. Mental state is a flags enum, and GetMentalState ORs the current value with
 * every entry kept in mentalHistory. Item levels are stored per item-type string and fall back to
 * Basic, and injury checks count Injury entries in the stat history.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class CharacterData
{
	public WarriorType type;
	public WarbandType warband;
	public string name;
    public string nick = string.Empty;
	public string race;
	public string template;
    public int hair = -1;
    public int head = -1;
	public bool dead = false;
	public bool leader = false;
	[EnumFlags]
	public MentalState mentalState;
	public List<MentalState> mentalHistory = new List<MentalState>();
	public int level;
	public int points;
	public int xp;
	public int slot = -1;
	public StatLineData stats = new StatLineData();
	public EquipmentData items = new EquipmentData();
	public List<string> trees = new List<string>();
	public List<string> unlocks = new List<string>();
	public List<ItemLevelData> itemLevels = new List<ItemLevelData>();
	public List<string> skills = new List<string>();
	public List<string> abilities = new List<string>();
	public List<ColorData> customColors = new List<ColorData>();
	public int injury;

    public CharacterData()
	{
	}

    public string GetName() 
    {
        // A non-empty nick takes priority over name; nick starts empty, so the real name is used
        // until one is set.
        if (!string.IsNullOrEmpty(nick))
            return nick; // nickname

        return name; // real name
    }

	public void ClearMentalHistory()
	{
		mentalHistory.Clear();
	}

	public void AddToMentalHistory(MentalState state)
	{
		// Repeats are skipped; since states are ORed later, a duplicate would add nothing.
		if (!mentalHistory.Contains(state))
		{
			mentalHistory.Add(state);
		}
	}

	public MentalState GetMentalState()
	{
		MentalState ret = mentalState;
		// E.g. a current state A with history [B, C] returns A|B|C; an empty history returns
		// mentalState alone.
		for(int i = 0; i < mentalHistory.Count; ++i)
		{
			ret |= mentalHistory[i];
		}
		return ret;
	}

	public ItemLevel GetItemLevel(string type)
	{
		for(int i = 0; i < itemLevels.Count; ++i)
        {
            if(itemLevels[i].itemType == type)
            {
                return (ItemLevel)itemLevels[i].itemLevel;
            }
        }
		// Types with no stored entry count as Basic.
		return ItemLevel.Basic;
	}

    public void IncreaseItemLevel(string type)
    {
        ItemLevelData data = null;
		// If a type appears twice, the last matching entry is the one increased.
		for(int i = 0; i < itemLevels.Count; ++i)
        {
            if(itemLevels[i].itemType == type)
            {
                data = itemLevels[i];
            }
        }

        // The first increase for a type creates its entry, then raises it from the new object's
        // starting level.
        if(data == null)
        {
            data = new ItemLevelData();
            data.itemType = type;
            itemLevels.Add(data);
        }

		data.itemLevel++;
	}

	public bool HasPermanentInjury()
	{
		// Any Injury record in the stat history counts as a permanent injury.
		if (null == stats.history.Find(x => x.type == StatHistoryType.Injury))
			return false;

		return true;
	}
	
	public int PermanentInjuryCount()
	{ 
		List<StatHistoryData> injuries = stats.history.FindAll(x => x.type == StatHistoryType.Injury);
		return injuries.Count;
	}
}

/*
 * Stores one warband's save state: money and shards, the roster, the stash, the shop, hires,
 * missions and pool. The template is not serialized and must be set again with SetTemplate after
 * loading, or ratings leave out each warrior template's xpAdjust. Every rating counts only living
 * members, each worth 5 plus its xp plus that adjustment. The stash keeps one entry per item name
 * with a count, and AddCharacter gives each new living member the lowest free slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class WarbandData
{
	public int version = 17;
	public string uri;
	public string name;
	public string type;
	public string race;
	/// <summary>
	/// Starts at -1 and is raised by AddCharacter to the full list size, dead members included.
	/// </summary>
	public int highestCharacterCount = -1;
	public int gold;
	public int shards;
	public int totalShards = -1;
	public int rating;
	public bool canSellShards;
	public List<CharacterData> characters = new List<CharacterData>();
	public List<StashItemData> stash = new List<StashItemData>();
	public List<ShopItemData> shopContents = new List<ShopItemData>();
	public List<CharacterData> hires = new List<CharacterData>();
	public List<MissionData> missions = new List<MissionData>();
	public List<WarbandApiData> pool = new List<WarbandApiData>();
	public string crc;

	/// <summary>
	/// NonSerialized keeps this out of saves, so it is null after loading until SetTemplate is
	/// called.
	/// </summary>
	[NonSerialized] private WarbandTemplateData template;

	public WarbandData()
	{
	}

	/// <summary>
	/// This depends only on type being set, unlike IsValid(), which checks the roster.
	/// </summary>
	public bool Valid {
		get { return !string.IsNullOrEmpty(type); }
	}

	public void SetTemplate(WarbandTemplateData template)
	{
		this.template = template;
	}

	public WarbandTemplateData GetTemplate() { return template; }

	/// <summary>
	/// Takes the last '/' segment of uri as the id. For example, "warbands/42" gives 42, and a
	/// trailing '/' leaves an empty segment that int.Parse rejects with a FormatException. An empty
	/// or null uri gives 0.
	/// </summary>
	public int GetId()
	{
		if (!string.IsNullOrEmpty(uri))
		{
			string[] uriParts = uri.Split('/');
			return int.Parse(uriParts[uriParts.Length - 1]);
		}

		return 0;
	}

	/// <summary>
	/// For example, two living members with xp 10 and 20 and template adjustments of 0 and 5 rate 2
	/// times 5 plus 35, which is 45.
	/// </summary>
	public int GetRating()
	{
		int characterCount = 0;
		int characterValue = 0;
		for (int i = 0; i < characters.Count; ++i)
		{
			if (!characters[i].dead)
			{
				WarriorTemplateData warriorTemplate = template != null ? template.GetWarriorTemplate(characters[i].template) : null;
				var renowned = warriorTemplate != null ? warriorTemplate.xpAdjust : 0;
				characterCount += 1;
				characterValue += characters[i].xp + renowned;
			}
		}

		return characterCount * 5 + characterValue;
	}

	/// <summary>
	/// Same formula as the instance GetRating, but the template and roster are passed in.
	/// </summary>
	public static int GetRating(WarbandTemplateData template, List<CharacterData> characters)
	{
		int characterCount = 0;
		int characterValue = 0;
		for (int i = 0; i < characters.Count; ++i)
		{
			if (!characters[i].dead)
			{
				WarriorTemplateData warriorTemplate = template != null ? template.GetWarriorTemplate(characters[i].template) : null;
				var renowned = warriorTemplate != null ? warriorTemplate.xpAdjust : 0;
				characterCount += 1;
				characterValue += characters[i].xp + renowned;
			}
		}

		return characterCount * 5 + characterValue;
	}

	public int GetVolatileRating()
	{
		int characterCount = 0;
		int characterValue = 0;
		for (int i = 0; i < characters.Count; ++i)
		{
			// Also leaves out members with an injury above 0, so this rating changes as injuries
			// heal.
			if (!characters[i].dead && characters[i].injury <= 0)
			{
				WarriorTemplateData warriorTemplate = template != null ? template.GetWarriorTemplate(characters[i].template) : null;
				var renowned = warriorTemplate != null ? warriorTemplate.xpAdjust : 0;
				characterCount += 1;
				characterValue += characters[i].xp + renowned;
			}
		}

		return characterCount * 5 + characterValue;
	}

	public int GetCharacterCount()
	{
		int count = 0;

		for (int i = 0; i < characters.Count; ++i)
		{
			if (!characters[i].dead)
			{
				count++;
			}
		}

		return count;
	}

	public int MaxCharacterCount()
	{
		return GameController.MAX_WARBAND_SIZE;
	}

	public int GetItemCount(string item)
	{
		for (int i = 0; i < stash.Count; i++)
		{
			if (stash[i].name == item)
				return stash[i].count;
		}

		return 0;
	}

	/// <summary>
	/// A missing item also returns 0, the same as an item that costs 0.
	/// </summary>
	public int GetShopContentsCost(string item)
	{
		for (int i = 0; i < shopContents.Count; i++)
		{
			if (shopContents[i].name == item)
				return shopContents[i].cost;
		}

		return 0;
	}

	public CharacterData AddCharacter(CharacterData data)
	{
		// A slot is only assigned while the living count is below the maximum. The character is
		// appended either way, keeping whatever slot it already had.
		if (GetCharacterCount() < GameController.MAX_WARBAND_SIZE)
		{
			data.slot = FindSlot(characters.FindAll(x => !x.dead), GetCharacterCount());
		}

		characters.Add(data);

		if (characters.Count > highestCharacterCount)
		{
			highestCharacterCount = characters.Count;
		}

		return data;
	}

	public void RemoveCharacter(CharacterData data)
	{
		int index = characters.IndexOf(data);
		if (index != -1)
		{
			characters.Remove(data);
		}
	}

	/// <summary>
	/// True when at least one member is both alive and uninjured.
	/// </summary>
	public bool IsValid()
	{
		return characters.Exists(x => !x.dead && x.injury <= 0);
	}

	public void AddToWarband(CharacterData data)
	{

	}

	/// <summary>
	/// Scans from max down to 0 and keeps the last free index it finds, so it returns the lowest
	/// free slot. For example, with slots {0,2} taken and max 2, it checks 2, which is taken, then
	/// 1, which is free, then 0, which is taken, and returns 1. If none is free it returns max.
	/// </summary>
	private int FindSlot(List<CharacterData> characters, int max)
	{
		int n = max;

		for (int i = max; i >= 0; --i)
		{
			bool free = true;
			foreach (CharacterData warbandMember in characters)
			{
				if (warbandMember.slot == i)
				{
					free = false;
					break;
				}
			}

			if (free) n = i;
		}

		return n;
	}

	public StashItemData GetStashItem(string item)
	{
		for (int i = 0; i < stash.Count; i++)
		{
			if (stash[i].name == item)
			{
				return stash[i];
			}
		}

		return null;
	}
	
	public int GetStashCount(string item)
	{
		StashItemData data = GetStashItem(item);
		if (data != null)
			return data.count;
		
		return 0;
	}

	/// <summary>
	/// A missing name gets an entry with count 0 first, then one is added, so a new item ends at 1.
	/// Null or empty names are ignored.
	/// </summary>
	public void AddItem(string item)
	{
		if (!string.IsNullOrEmpty(item))
		{
			StashItemData data = GetStashItem(item);
			
			if (data == null)
			{
				data = new StashItemData(item, 0);
				stash.Add(data);
			}
			
			data.count++;
		}
	}
	
	public void RemoveItem(string item)
	{
		StashItemData data = GetStashItem(item);
		if (data != null)
		{
			data.count--;
			
			// The entry is removed only when its count lands exactly on 0.
			if (data.count == 0)
			{
				stash.Remove(data);
			}
		}
	}
	
	/// <summary>
	/// Drops the whole entry whatever its count.
	/// </summary>
	public void ClearItem(string item)
	{
		StashItemData data = GetStashItem(item);
		if (data != null)
		{
			stash.Remove(data);
		}
	}
	
	public bool ShopContentsContains(string item)
	{
		for (int i = 0; i < shopContents.Count; i++)
		{
			if (shopContents[i].name == item)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public ShopItemData GetShopItem(string item)
	{
		for (int i = 0; i < shopContents.Count; i++)
		{
			if (shopContents[i].name == item)
			{
				return shopContents[i];
			}
		}
		
		return null;
	}
	
	public void RemoveShopItem(string item)
	{
		ShopItemData data = GetShopItem(item);
		if (data != null)
		{
			shopContents.Remove(data);
		}
	}
}

[System.Serializable]
public class StashItemData {
	/// <summary>
	/// name is the key that every stash lookup in WarbandData matches on, and the first matching
	/// entry is the one used.
	/// </summary>
	public string name;
	public int count;

	public StashItemData()
	{
	}

	public StashItemData(string name, int count)
	{
		this.name = name;
		this.count = count;
	}
}

[System.Serializable]
public class ShopItemData {
	public string name;
	public int cost;

	public ShopItemData()
	{
	}
}

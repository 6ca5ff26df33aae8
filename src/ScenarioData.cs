/*
 * Scenario asset made of pickup tables that turn weighted item types into ChanceEntry arrays, map
 * locations with their pickups and chances, and per-scenario time chances, plus the serialised
 * state of a mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class ItemChance {
	public string type;
	public int chance;
}

[Serializable]
public class PickupTable {
	public string name;
	public List<ItemChance> items;
    /// <summary>
    /// Private and not serialised by Unity, so it is null after loading until BuildTable runs;
    /// GetTable returns it as it is.
    /// </summary>
    private ChanceEntry[] table;

    /// <summary>
    /// Rebuilds the table from items on each call, one entry per item in list order; e.g. items
    /// sword 10 and axe 30 give two entries with those chances.
    /// </summary>
    public void BuildTable() {
        // create a chance map
		List<ChanceEntry> list = new List<ChanceEntry>();

		for (int i = 0; i < items.Count; i++) {
			ItemChance item = items[i];
			list.Add(new ChanceEntry(item.chance, item.type));
		}

        table = list.ToArray();
    }

    public ChanceEntry[] GetTable() {
        return table;
    }
}

[Serializable]
public class LocationPickup {
	public string pickupType;
    public List<string> tables = new List<string>();
	public List<string> items = new List<string>();
	public int count;
	public int goldMin;
	public int goldMax;
}

[Serializable]
public class MapLocation {
	public int id;
	public MapAreaType type;
	public bool active = true;
	/// <summary>
	/// Ten chance slots, all 0 by default.
	/// </summary>
	public int[] chances = new int[10];
	public string name = string.Empty;
	public string map = "map6";
	public List<LocationPickup> pickups = new List<LocationPickup>();
}

[Serializable]
public class MapAreaChance {
	public List<int> chances = new List<int>();
}

[Serializable]
public class ScenarioTimeChance {
	public ScenarioType scenarioType;
	public int timeChance;
}

[Serializable]
public class ScenarioTimeChances {
	public List<ScenarioTimeChance> timeChances = new List<ScenarioTimeChance>();
}

[CreateAssetMenu(fileName="ScenarioData", menuName="Core/Scenario", order=1)]
public class ScenarioData : ScriptableObject {
	public List<PickupTable> pickupTables;
	public List<MapLocation> locations = new List<MapLocation>();
	public List<ScenarioTimeChances> scenarioTimes = new List<ScenarioTimeChances>();
}

[Serializable]
public class MissionData {
    public bool completed = false;
	public int locationId;
    public ScenarioTime time;
    public ScenarioType scenarioType;
    public int defender;
    public WarbandApiData opponent;
}

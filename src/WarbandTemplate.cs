/*
 * Persistent singleton that caches warband template data loaded from the core asset bundle and
 * builds warbands and characters from it. Init creates the object, and PreloadTemplates must
 * finish before any lookup, since GetWarbandTemplate only reads configCache, keyed by the warband
 * string plus "_warband". GenerateStartingWarband builds a player warband with a captain.
 * CreateAIWarband and CreateAICharacter build opponents by drawing equipment from weighted tables
 * through the game RNG. Static helpers convert between WarbandType and its lowercase string, roll
 * stats, and assemble random names from JSON name files.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJSON;
using AssetBundles;

public class WarbandTemplate:MonoBehaviour {

    static WarbandTemplate instance;

    /// <summary>
    /// These are the warbands that PreloadTemplates loads and GetWarbands returns.
    /// </summary>
    static WarbandType[] availableWarbands = {WarbandType.Reikland,WarbandType.Middenheim, WarbandType.Marienburg };

    /// <summary>
    /// Keys are asset names such as "reikland_warband", not the plain warband string.
    /// </summary>
    Dictionary<string, WarbandTemplateData> configCache = new Dictionary<string, WarbandTemplateData>();

    public static WarbandTemplate Instance
    {
        get
        {
            return instance;
        }
    }

	// Use this for initialization
	public static void Init()
    {
        // Creates the hosting object only once; later calls do nothing.
        if (instance == null)
        {
            GameObject go = new GameObject("WarbandTemplate");
            instance = go.AddComponent<WarbandTemplate>();
            DontDestroyOnLoad(instance.gameObject);
        }

	}

    public static WarbandType[] GetWarbands()
    {
        return availableWarbands;
    }

    /// <summary>
    /// Unknown names fall back to Reikland.
    /// </summary>
    public static WarbandType GetWarbandTypeFromString(string name)
    {
        switch (name)
        {
            case "reikland":
                return WarbandType.Reikland;
            case "middenheim":
                return WarbandType.Middenheim;
            case "marienburg":
                return WarbandType.Marienburg;
        }

        return WarbandType.Reikland;
    }

    /// <summary>
    /// Any other type gives an empty string, which then matches no cached template.
    /// </summary>
    public static string GetWarbandStringFromType(WarbandType type)
    {
        switch (type)
        {
            case WarbandType.Reikland:
                return "reikland";
            case WarbandType.Middenheim:
                return "middenheim";
            case WarbandType.Marienburg:
                return "marienburg";
        }
        return string.Empty;
    }

    public WarbandTemplateData GetWarbandTemplate(WarbandType type)
    {
        return GetWarbandTemplate(GetWarbandStringFromType(type));
    }

    /// <summary>
    /// Appends "_warband" to form the cache key; for example, "middenheim" looks up
    /// "middenheim_warband". It logs an error and returns null when that template has not been
    /// preloaded.
    /// </summary>
    public WarbandTemplateData GetWarbandTemplate(string warband)
    {
        WarbandTemplateData template = null;
        string asset = warband + "_warband";

        if(configCache.TryGetValue(asset, out template) == false)
        {
            Debug.LogError("warband template "+warband+" not loaded!");
        }

        return template;
    }

    /// <summary>
    /// Loads each available warband in order, waiting for one to finish before starting the next.
    /// </summary>
    public IEnumerator PreloadTemplates()
    {
        for (int i = 0; i < availableWarbands.Length; ++i)
        {
            yield return LoadWarbandTemplate(GetWarbandStringFromType(availableWarbands[i]));
        }
    }

    IEnumerator LoadWarbandTemplate(string warband)
    {
        string warbandSource = warband + "_warband";
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("core", warbandSource, typeof(WarbandTemplateData));

        if (operation == null)
        {
            Debug.LogError("failed to load "+warbandSource+" from core bundle");
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        WarbandTemplateData data = operation.GetAsset<WarbandTemplateData>();
        
        // Repeated loads keep the first cached asset.
        if (!configCache.ContainsKey(warbandSource))
        {
            configCache.Add(warbandSource, data);
        }
    }

    /// <summary>
    /// type is the warband string, used both to look up the template and to tag the data. The
    /// starting warband takes the template's race, localized name and gold, starts with no shards,
    /// and has one captain marked as leader, added through both AddCharacter and AddToWarband.
    /// </summary>
    public WarbandData GenerateStartingWarband(string type)
    {
        WarbandTemplateData template = GetWarbandTemplate(type);

        WarbandData data = new WarbandData();
        data.SetTemplate(template);
        data.type = type;
        data.race = template.race;
        data.name = Localisation.GetString(template.name);
        data.gold = template.gold;
        data.totalShards = 0;

        CharacterData leader = template.GenerateCharacter("captain");
        leader.leader = true;

        data.AddCharacter(leader);
        data.AddToWarband(leader);

        return data;
    }

    /// <summary>
    /// Rolls a stat from the template's range, passing max + 1 as the upper argument; for example,
    /// min 3 and max 5 call Range(3, 6).
    /// </summary>
    public static void GenerateStat(Characteristic stat, WarriorTemplateData template, StatLineData statline)
    {
        StatTemplateData stat_data = template.GetStatData(stat);
        statline.Set(stat, GameController.GetRNG().Range(stat_data.min, stat_data.max + 1));
    }

    /// <summary>
    /// Returns null when the warband template is not cached.
    /// </summary>
    public CharacterData GenerateCharacter(string warband, string template)
    {
        WarbandTemplateData warbandTemplate = GetWarbandTemplate(warband);
        if (warbandTemplate != null)
        {
            return warbandTemplate.GenerateCharacter(template);
        }

        return null;
    }

    /// <summary>
    /// Loads the TextAsset named race + "_names" from Resources and joins one random entry from
    /// each of its "first", "mid" and "last" arrays with no separator. It returns an empty string
    /// when the file is missing.
    /// </summary>
    public static string RandomName(string race)
    {
        string new_name = string.Empty;
        TextAsset name_file = Resources.Load(race + "_names") as TextAsset;
        if (name_file != null)
        {
            string json = name_file.text;
            JSONNode gameData = JSON.Parse(json);
            JSONArray array_first = gameData["first"].AsArray;
            JSONArray array_mid = gameData["mid"].AsArray;
            JSONArray array_last = gameData["last"].AsArray;
            int first = GameController.GetRNG().Range(0, array_first.Count);
            int second = GameController.GetRNG().Range(0, array_mid.Count);
            int third = GameController.GetRNG().Range(0, array_last.Count);
            new_name = string.Empty + array_first[first].Value + array_mid[second].Value + array_last[third].Value;
        }

        return new_name;
    }

    /// <summary>
    /// Always builds a Reikland warband: a red captain with random left hand, right hand and
    /// armour, followed by count generated warriors, so it holds count + 1 characters. The template
    /// is set only after all characters are added.
    /// </summary>
    public WarbandData CreateAIWarband(int count)
    {
        WarbandData data = new WarbandData();
        data.type = "reikland";
        ChanceEntry[] armour_chances = new ChanceEntry[]
        {
            new ChanceEntry(50, "human_light_armour_2"),
            new ChanceEntry(50, "human_medium_armour_3")
        };

        ChanceEntry[] weapon_chances = new ChanceEntry[]
        {
            new ChanceEntry(33, "human_sword_1"),
            new ChanceEntry(33, "human_axe_1"),
            new ChanceEntry(33, "human_hammer_1")
        };

        ChanceEntry[] shield_chances = new ChanceEntry[]
        {
            new ChanceEntry(25, "human_buckler_1"),
            new ChanceEntry(25, "human_shield_1"),
            new ChanceEntry(25, "human_bow"),
            new ChanceEntry(25, "human_pistol")
        };


        CharacterData leader = Instance.GenerateCharacter(data.type, "captain");
        leader.leader = true;
        leader.items.SetSlotItem(ItemSlot.LeftHand, (string)GameController.GetRNG().ChanceFromTable(shield_chances));
        leader.items.SetSlotItem(ItemSlot.RightHand, (string)GameController.GetRNG().ChanceFromTable(weapon_chances));

        leader.items.SetSlotItem(ItemSlot.Armour, (string)GameController.GetRNG().ChanceFromTable(armour_chances));
        // Colour slot 0 is set to red, as CreateAICharacter also does for each warrior.
        leader.customColors[0] = ColorData.FromColor(Color.red);

        data.characters.Add(leader);

        for (int i = 0; i < count; ++i)
        {
            //generate warriors
            CharacterData warrior = CreateAICharacter(data.type);

            data.characters.Add(warrior);
        }

        data.SetTemplate(GetWarbandTemplate(data.type));

        return data;
    }

    /// <summary>
    /// A Chance(50) roll makes the character either a marksman or a warrior, and that choice
    /// selects which right-hand and left-hand tables are used. Warriors get a melee weapon and
    /// possibly a shield; marksmen possibly get a dagger in the right hand and always get a bow in
    /// the left. Empty entries leave the slot empty.
    /// </summary>
    CharacterData CreateAICharacter(string type)
    {
        ChanceEntry[] armour_chances = new ChanceEntry[]
        {
            new ChanceEntry(50, string.Empty),
            new ChanceEntry(25, "human_light_armour_2"),
            new ChanceEntry(25, "human_medium_armour_3")
        };

        ChanceEntry[] melee_weapon_chances = new ChanceEntry[]
        {
            new ChanceEntry(14, "human_dagger_1"),
            new ChanceEntry(14, "human_axe_1"),
            new ChanceEntry(14, "human_hammer_1"),
            new ChanceEntry(14, "human_sword_1"),
            new ChanceEntry(14, "human_great_axe_1"),
            new ChanceEntry(14, "human_great_hammer_1"),
            new ChanceEntry(14, "human_long_sword_1")
        };

        ChanceEntry[] ranged_weapon_chances = new ChanceEntry[]
        {
            new ChanceEntry(50, string.Empty),
            new ChanceEntry(50, "human_dagger_1")
        };

        ChanceEntry[] melee_shield_chances = new ChanceEntry[]
        {
            new ChanceEntry(50, string.Empty),
            new ChanceEntry(25, "human_shield_1"),
            new ChanceEntry(25, "human_buckler_1")
        };

        ChanceEntry[] ranged_shield_chances = new ChanceEntry[]
        {
            new ChanceEntry(33, "human_short_bow"),
            new ChanceEntry(33, "human_bow"),
            new ChanceEntry(33, "human_long_bow")
        };

        string template = GameController.GetRNG().Chance(50) ? "marksman" : "warrior";
        ChanceEntry[] melee_chances = template == "warrior" ? melee_weapon_chances : ranged_weapon_chances;
        ChanceEntry[] shield_chances = template == "warrior" ? melee_shield_chances : ranged_shield_chances;

        CharacterData warrior = Instance.GenerateCharacter(type, template);

        warrior.items.SetSlotItem(ItemSlot.Armour, (string)GameController.GetRNG().ChanceFromTable(armour_chances));
        warrior.items.SetSlotItem(ItemSlot.RightHand, (string)GameController.GetRNG().ChanceFromTable(melee_chances));
        warrior.items.SetSlotItem(ItemSlot.LeftHand, (string)GameController.GetRNG().ChanceFromTable(shield_chances));

        //clear the shield for long/great weapons
        string mainHand = warrior.items.GetSlotItem(ItemSlot.RightHand);
        // Checks only the right-hand item: "human_long_sword_1" or "human_great_axe_1" empties the
        // left hand, while a marksman's "human_long_bow" in the left hand stays.
        if (mainHand.Contains("great") || mainHand.Contains("long"))
        {
            warrior.items.SetSlotItem(ItemSlot.LeftHand, string.Empty);
        }

        warrior.customColors[0] = ColorData.FromColor(Color.red);

        return warrior;
    }

}

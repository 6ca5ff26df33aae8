/*
 * Loads item data from asset bundles on demand, caches it by name, turns data into typed item
 * objects and builds display lines for items. LoadItemManifest must finish before
 * GetItemDataAsync, which looks up each name in the manifest to find its bundle. GetItemDataAsync
 * returns an ItemRequest whose isDone is set once a coroutine run through Scheduler has loaded and
 * cached the asset. The request's asset reads from the shared static cache. GetItem maps type
 * strings to item classes, and GetItemAttributes uses it to decide which stat lines to show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;

/// <summary>
/// Handle for a pending load. Its asset stays null until the cache holds the name, which includes
/// the case of a failed load.
/// </summary>
public class ItemRequest
{
    public string name;
    public bool isDone { get; set; }
    public ItemData asset
    {
        get
        {
            return Equipment.GetItemDataFromCache(name);
        }
    }
}

public class Equipment
{
    /// <summary>
    /// Static and shared by every caller. Entries are only added, and the first asset stored for a
    /// name is kept.
    /// </summary>
    private static Dictionary<string, ItemData> itemCache = new Dictionary<string, ItemData>();
    private static ItemManifest manifest;

	/// <summary>
	/// Coroutine. It returns at once if the manifest is already loaded, and leaves the manifest
	/// null if the core bundle operation cannot be created.
	/// </summary>
	public static IEnumerator LoadItemManifest()
	{
        // already loaded
        if (manifest != null)
            yield break;

        AssetBundleLoadAssetOperation operation;

        operation = AssetBundleManager.LoadAssetAsync("core", "itemmanifest", typeof(ItemManifest));

        if (operation == null)
        {
            Debug.LogError("failed to load itemmanifest from core bundle");
            yield break;
        }
        
        while (!operation.IsDone())
        {
            yield return null;
        }
		
		manifest = operation.GetAsset<ItemManifest>();
    }

    public static ItemManifest GetItemManifest()
    {
        return manifest;
    }

    /// <summary>
    /// Ignores null assets and skips names already present, so a second load of the same name does
    /// not throw from Dictionary.Add.
    /// </summary>
    private static void AddToCache( string name, ItemData asset )
    {
        if (asset != null && !itemCache.ContainsKey(name) )
        {
            itemCache.Add(name, asset);
        }
    }

    /// <summary>
    /// Returns null for null or empty names and for names not cached yet.
    /// </summary>
    public static ItemData GetItemDataFromCache( string name )
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        ItemData data = null;
        itemCache.TryGetValue(name, out data);
        return data;
    }

    /// <summary>
    /// Returns null for null or empty names and for names missing from the manifest. A cached name
    /// gives a request that is already done; otherwise a load coroutine starts. The manifest must
    /// already be loaded, since GetEntry is called on it directly.
    /// </summary>
    public static ItemRequest GetItemDataAsync( string name )
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        ItemRequest request = new ItemRequest();
        request.name = name;
        if (itemCache.ContainsKey(name))
        {
            request.isDone = true;
        }
        else
        {
            ItemManifestEntry entry = manifest.GetEntry(name);
            if (entry == null)
            {
                return null;
            }

            AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(entry.bundle, entry.name, typeof(ItemData));

            // Equipment is not a MonoBehaviour and cannot run coroutines itself, so Scheduler runs
            // this one.
            Scheduler.StartRoutine(LoadItemData(request, operation));
        }

        return request;
    }

    
    /// <summary>
    /// isDone is set when the operation is null too, with no asset cached, as for a failed load.
    /// </summary>
    private static IEnumerator LoadItemData(ItemRequest request, AssetBundleLoadAssetOperation operation)
    {
        if (operation == null)
        {
            Debug.LogError("failed to load " + request.name + " from bundle");
            request.isDone = true;
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        // The asset is cached before isDone is set, so a caller that sees isDone finds the asset
        // in place.
        AddToCache(request.name, operation.GetAsset<ItemData>());
        request.isDone = true;
    }
    
    /// <summary>
    /// True when the runtime type is the given type or derives from it. A null item throws, since
    /// GetType is called on it.
    /// </summary>
    public static bool CompareBaseItemType(Item item, System.Type type)
    {
        return item.GetType() == type || item.GetType().IsSubclassOf(type);
    }

    public static bool IsTwoHanded( Item item )
    {
        if (CompareBaseItemType(item, typeof(CombatItem)))
        {
            CombatItem combatItem = item as CombatItem;
            return combatItem.TwoHanded;
        }
        return false;
    }

    /// <summary>
    /// Matches exact names only; any other string, null included, gives false.
    /// </summary>
    public static bool IsBlackpowder(string item)
    {
        switch (item)
        {
            case "pistol":
            case "pistolb":
            case "handgun":
            case "handgun_repeater":
            case "longrifle":
                return true;
        }
        return false;
    }

    /// <summary>
    /// Factory from ItemData.type to an item class. Null data takes the empty type and, like any
    /// unlisted type, yields null. Most weapon types share plain CombatItem or RangedItem, while
    /// hammer, spear, flail, shortbow, bow and longrifle types get their own subclasses.
    /// </summary>
    public static Item GetItem(ItemData item)
    {
		string itemType = string.Empty;

		if (item != null)
        {
			itemType = item.type;
		}

        switch (itemType)
        {
            case "lightarmour":
            case "mediumarmour":
            case "heavyarmour":
            case "shield":
            case "buckler":
            case "helmet":
                return new ArmourItem(item);
            case "dagger":
            case "axe":
            case "twoaxe":
            case "sword":
            case "twosword":
            case "halberd":
                return new CombatItem(item);
            case "hammer":
            case "twohammer":
            case "mace":
                return new Hammer(item);
			case "spear":
				return new Spear(item);
            case "flail":
            case "morningstar":
                return new Flail(item);
            case "pistol":
            case "pistolb":
                return new RangedItem(item);
            case "shortbow":
                return new ShortBow( item );
            case "bow":
                return new Bow( item );
            case "longbow":
                return new RangedItem(item);
            case "crossbow":
            case "crossbow_repeater":
                return new RangedItem(item);
            case "thrown":
                return new RangedItem(item);
            case "longrifle":
                return new LongRifle(item);
            case "handgun":
            case "handgun_repeater":
                return new RangedItem(item);
            case "consumable":
                return new ConsumableItem(item);
            case "item":
                return new Item(item);
        }
        return null;
    }

    /// <summary>
    /// Builds localised text lines describing an item, using the character's level for its type, or
    /// Basic when character is null. At most one of the ranged, armour, melee or consumable blocks
    /// applies. Ranged is checked first because RangedItem derives from CombatItem. Combat items,
    /// ranged ones included, then list their stat lines too, and the data's info keys come last.
    /// </summary>
    public static string[] GetItemAttributes( CharacterData character, ItemData data )
    {
        System.Text.StringBuilder line = new System.Text.StringBuilder();
        List<string> lines = new List<string>();
        Item item = GetItem(data);
        // data.type is read whenever a character is given and data.info always, so data must not
        // be null.
        ItemLevel level = character != null ? character.GetItemLevel(data.type) : ItemLevel.Basic;

        if (CompareBaseItemType(item, typeof(RangedItem)))
        {
            RangedItem rangedItem = item as RangedItem;
            RangedItemData rangedData = data as RangedItemData;
            line.Remove(0, line.Length);
            // GetRange doubles the stored range, so halving it here shows the data value.
            lines.Add(Localisation.GetString("t.stat.label.range") + " : " + (rangedItem.GetRange()/2));
            lines.Add(Localisation.GetString("t.stat.label.moverate") + " : " + rangedItem.moveRate.ToString());
            // Turns accuracy into a percentage. Accuracy 4 gives (10 - 2) * 10 = 80, and 20 or
            // more gives 0 or below.
            int accValue = (int)((10 - (rangedItem.GetAccuracy() / 2f)) * 10);
            line.Append(Localisation.GetString("t.stat.label.accuracy") + " : " + accValue + "%");
            // Basic users also see the Master value in brackets when it differs.
            if (level == ItemLevel.Basic && rangedData.baseAccuracy != rangedData.masterAccuracy)
            {
                int master = (int)((10 - (rangedData.masterAccuracy / 2f)) * 10);
                line.Append("(" + master + "%)");
            }
            lines.Add(line.ToString());

            lines.Add(Localisation.GetString("t.stat.label.strength") + " : " + rangedItem.GetStrength().ToString());

            line.Remove(0, line.Length);
            line.Append(Localisation.GetString("t.stat.label.shots") + " : " + rangedItem.GetShots());
            if (level == ItemLevel.Basic && rangedData.shots != rangedData.masterShots)
            {
                line.Append("(" + rangedData.masterShots + ")");
            }
            lines.Add(line.ToString());
            // Negative ammo, including the default -1, is shown as unlimited.
            lines.Add(Localisation.GetString("t.stat.label.ammo") + " : " + (rangedItem.Ammo < 0 ? Localisation.GetString("t.stat.label.unlimited") : rangedItem.Ammo.ToString()));
            if (rangedItem.CanReload())
            {
                lines.Add(Localisation.GetString("t.stat.label.reload"));
            }
            if (rangedItem.TwoHanded)
            {
                lines.Add(Localisation.GetString("t.stat.label.twohand"));
            }
        }
        else if (CompareBaseItemType(item, typeof(ArmourItem)))
        {
            lines.Add(Localisation.GetString("t.stat.label.weight") +" : " +item.GetWeight());
            foreach (ItemStat itemStat in data.stats)
            {
                // Armour shows only the value for the user's level, with no bracketed Master
                // value.
                int value = level == ItemLevel.Master ? itemStat.masterValue : itemStat.baseValue;
                line.Remove(0, line.Length);
                line.Append(Localisation.GetString("t.stat.label." + StatLine.GetStringFromStat(itemStat.stat)) + " : ");
                if (value > 0) {
                    line.Append("+");
                }
                line.Append(value);
                if (itemStat.stat == Characteristic.CriticalHit || itemStat.stat== Characteristic.Parry)
                {
                    line.Append("%");
                }
                lines.Add(line.ToString());
            }
        }
        else if (CompareBaseItemType(item, typeof(CombatItem)))
        {
            CombatItem combatItem = item as CombatItem;
            lines.Add(Localisation.GetString("t.stat.label.strength") + " : " + (character != null ? ("" + character.stats.Get(Characteristic.Strength)) : "as user" ));
            if (combatItem.TwoHanded)
            {
                lines.Add(Localisation.GetString("t.stat.label.twohand"));
            }
        }
        else if (CompareBaseItemType(item, typeof(ConsumableItem)))
        {
            lines.Add(Localisation.GetString("t.stat.label.consumable"));
        }

        if (CompareBaseItemType(item, typeof(CombatItem)))
        {
            foreach (ItemStat itemStat in data.stats)
            {
                int value = level == ItemLevel.Master ? itemStat.masterValue : itemStat.baseValue;
                line.Remove(0, line.Length);
                // Defence stats describe the opponent. For hammers the value is the highest
                // opponent defence left after Hammer.GetStatBonus, so it gets "Max" and no plus
                // sign.
                if (itemStat.stat == Characteristic.Defence)
                {
                    line.Append(Localisation.GetString("t.stat.label.opponent") + " ");
                    if (CompareBaseItemType(item, typeof(Hammer)))
                    {
                        line.Append("Max ");
                    }
                }
                line.Append(Localisation.GetString("t.stat.label." + StatLine.GetStringFromStat(itemStat.stat))+ " : ");
                if (value > 0)
                {
                    if (!CompareBaseItemType(item, typeof(Hammer)) || itemStat.stat != Characteristic.Defence)
                    {
                        line.Append("+");
                    }
                }
                line.Append(value);
                if (itemStat.stat == Characteristic.CriticalHit || itemStat.stat == Characteristic.Parry)
                {
                    line.Append("%");
                }
                // Repeats the same formatting for the bracketed Master value shown to Basic users.
                if (level == ItemLevel.Basic && itemStat.masterValue != itemStat.baseValue)
                {
                    line.Append("(");
                    if (itemStat.masterValue > 0)
                    {
                        if (!CompareBaseItemType(item, typeof(Hammer)) || itemStat.stat != Characteristic.Defence)
                        {
                            line.Append("+");
                        }
                    }
                    line.Append(itemStat.masterValue);
                    if (itemStat.stat == Characteristic.CriticalHit || itemStat.stat == Characteristic.Parry)
                    {
                        line.Append("%");
                    }
                    line.Append(")");
                }
                lines.Add(line.ToString());
            }
        }

        // Info entries are localisation keys, appended after all stat lines.
        for (int i = 0; i < data.info.Length; i++)
        {
			lines.Add(Localisation.GetString(data.info[i]));
        }

        return lines.ToArray();
    }

    /// <summary>
    /// The index is the weight, valid from 0 to 5. Weight 0 gives {0, 0} and weight 3 gives {-1,
    /// -1}; any other weight throws ArgumentOutOfRangeException.
    /// </summary>
    public static int[] GetMoveReduction(int weight)
    {
        List<int[]> values = new List<int[]> { new int[2], new int[] { 0, -1 }, new int[] { 0, -2 }, new int[] { -1, -1 }, new int[] { -1, -2 }, new int[] { -2, -2 } };
        return values[weight];
    }
}

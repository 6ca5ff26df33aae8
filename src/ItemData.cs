/*
 * Base asset for items, the serialised stat and model-variant entries it holds, and a lighter
 * manifest entry that describes an item by name, path and bundle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemStat {
    public Characteristic stat;
    public int baseValue;
    public int masterValue;
}

[Serializable]
public class ItemVariant {
    public string key;
    public GameObject model;
}

public class ItemData : ScriptableObject {
    public string tags;
    public string type;
    public ItemSlot slot;
    public Sprite icon;
    public int cost;
    public GameObject model;
    public GameObject altModel;
    public GameObject shopModel;
    public List<ItemVariant> variants;
    public List<ItemStat> stats;
    public string[] info;
    public int weight;
    public bool valid = true;  // item can be selected
    public int rarity = 100;

    [EnumFlags]
    public WarbandType warbands = (WarbandType)0xffff;

    /// <summary>
    /// True for the exact type or any subclass; e.g. a RangedItemData checked against
    /// CombatItemData gives true.
    /// </summary>
    public static bool CompareBaseItemType(ItemData item, Type type) {
        return item.GetType() == type || item.GetType().IsSubclassOf(type);
    }

    /// <summary>
    /// Keys are tried in order and the first key with a matching variant wins; with no variants, or
    /// no match, the base model is returned.
    /// </summary>
    public GameObject GetModelVariant(params string[] keys) {
        if (variants.Count == 0) {
            return model;
        }

        for (var i = 0; i < keys.Length; i++) {
            var key = keys[i];

            ItemVariant result = variants.Find(x => x.key == key);

            if (result != null) {
                return result.model;
            }
        }

        return model;
    }
}

[Serializable]
public class ItemManifestEntry {
    public string name;
    public string tags;
    public string path;
    public string bundle;
    public string type;
    public ItemSlot slot;

    [EnumFlags]
    public WarbandType warbands;

    public int cost;
    public int rarity;
    public bool valid = true;

    /// <summary>
    /// A substring test on the whole tags string, so a tag that merely contains the argument also
    /// matches.
    /// </summary>
    public bool HasTag(string tag) {
        return tags.Contains(tag);
    }
}

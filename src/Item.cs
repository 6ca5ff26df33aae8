/*
 * Base item that wraps ItemData with an owner, a target and a level; Master level picks each
 * stat's master value over its base value. Every getter handles null data, falling back to
 * "unknown", empty text, zero or the Head slot. Subclasses override GetStatBonus to change how
 * stat values reach characters.
 */
using UnityEngine;

public class Item
{
    protected ItemData data;
    public Character owner;
    public Character target;
    public ItemLevel Level { get; set; }

    public Item(ItemData data)
    {
        this.data = data;
    }

    public ItemData GetData()
    {
        return data;
    }

    /// <summary>
    /// Uses the first stat entry matching id. Returns 0 when data is null or no entry matches.
    /// </summary>
    protected int GetStat(Characteristic id)
    {
        if (data != null)
        {
            var match = data.stats.Find(x => x.stat == id);
            if (match != null)
            {
                return Level == ItemLevel.Master ? match.masterValue : match.baseValue;
            }
        }
        return 0;
    }

    public virtual int GetStatBonus(Characteristic stat)
    {
        return GetStat(stat);
    }

    public virtual string GetName()
    {
        // Localisation keys are built from the data's name.
        return data != null ? Localisation.GetString("t.item.name." + data.name) : "unknown";
    }

    public virtual string GetItemType()
    {
        return data != null ? data.type : "unknown";
    }

    public virtual GameObject GetModel()
    {
        return (data != null)? data.model: null;
    }

    public virtual GameObject GetAltModel()
    {
        return (data != null) ? data.altModel : null;
    }

    public virtual string GetDescription()
    {
        return data != null ? Localisation.GetString("t.item.desc." + data.name) : string.Empty;
    }

    public virtual ItemSlot GetSlot()
    {
        return data != null ? data.slot : ItemSlot.Head;
    }

    public virtual int GetWeight()
    {
        return data != null ? data.weight : 0;
    }

    public virtual int GetCost()
    {
        return data != null ? data.cost : 0;
    }

    public virtual int GetRarity()
    {
        return data != null ? data.rarity : 0;
    }

    public virtual void SetOwner(Character character)
    {
        owner = character;
    }

    public virtual string GetAssetName()
    {
        if (data)
        {
            return data.name;
        }
        return string.Empty;
    }
}

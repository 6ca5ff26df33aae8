/*
 * Wraps a consumable item and the ability named in its data, and switches both on when the item is
 * used. Activate marks the item consumed in every case. Unless the item is one-use and its name is
 * already in the owner's used list, it then records the name and any ItemEffect on the model with
 * the owner, activates the ability and sets active. Until active, stat bonuses are zero and the
 * Apply and ApplyToStat overloads return their input unchanged. Once active, they defer to the
 * ability.
 */
using UnityEngine;

public class ConsumableItem : Item
{
    public bool active;
    public bool consumed;
    private ConsumableItemData consumable;
    private Ability ability;

    public ConsumableItem(ItemData data)
        : base(data)
    {
        consumable = data as ConsumableItemData;
        if (consumable != null)
        {
            ability = AbilityManager.Get(consumable.ability);
        }
    }

    public bool Activate()
    {
        // Set before the one-use check, so a refused activation still counts as consumed.
        consumed = true;

        string name = data.name;

        if (!consumable.oneUse || (consumable.oneUse && !owner.usedItems.Contains(name)))
        {
            active = true;
            owner.usedItems.Add(name);
            if (GetModel() && GetModel().GetComponent<ItemEffect>())
            {
                owner.usedItemEffects.Add(GetModel().GetComponent<ItemEffect>());
            }
            if (ability != null)
            {
                ability.Activate();
            }
            return true;
        }
        return false;
    }

    public override void SetOwner(Character character)
    {
        base.SetOwner(character);
        if (ability != null)
        {
            // The ability must follow the item's owner so its effects resolve against the
            // character holding the item.
            ability.owner = character;
        }
    }

    public override int GetStatBonus(Characteristic stat)
    {
        if (active)
        {
            return GetStat(stat);
        }
        return 0;
    }

    public int ApplyToStat(Characteristic stat, int val)
    {
        if (active && ability != null)
        {
            return ability.ApplyToStat(stat, val);
        }
        return val;
    }

    public int Apply(string type, int val)
    {
        if (active && ability != null)
        {
            return ability.Apply(type, val);
        }
        return val;
    }

    public float Apply(string type, float val)
    {
        if (active && ability != null)
        {
            return ability.Apply(type, val);
        }
        return val;
    }

    public bool Apply(string type, bool val)
    {
        if (active && ability != null)
        {
            return ability.Apply(type, val);
        }
        return val;
    }
}

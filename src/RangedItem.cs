/*
 * Ranged combat item that keeps current ammo and exposes the ranged data's stats, with accuracy
 * and shots depending on level. Cover and move modifiers return their input unchanged here so
 * subclasses can override them.
 */
using UnityEngine;

public class RangedItem : CombatItem
{
    public MoveRate moveRate { get; private set; }
    /// <summary>
    /// Stays -1 when data is missing, and GetItemAttributes shows a negative value as unlimited.
    /// </summary>
    protected int ammo = -1;
    private RangedItemData rangedData;

    public RangedItem(ItemData data): base( data )
    {
        // A direct cast: null data stays null, and any other data type throws.
        rangedData = (RangedItemData)data;
        if (rangedData != null)
        {
            ammo = rangedData.ammo;
            moveRate = rangedData.moveRate;
        }
    }

    public int Ammo
    {
        get { return ammo; }
        set { ammo = value; }
    }

    public virtual int GetStrength()
    {
        return rangedData != null ? rangedData.strength : 0;
    }

    public virtual int GetRange()
    {
        // The stored range is doubled here, and GetItemAttributes halves it back for display.
        return rangedData != null ? rangedData.range*2 : 1;
    }

    public virtual int GetAccuracy()
    {
        return rangedData != null ? Level == ItemLevel.Master? rangedData.masterAccuracy : rangedData.baseAccuracy : 0;
    }

    public virtual int GetShots()
    {
        return rangedData != null ? Level == ItemLevel.Master? rangedData.masterShots : rangedData.shots : 0;
    }

    public virtual bool CanReload()
    {
        return rangedData != null ? rangedData.reload : false;
    }

    public virtual bool IsNoisy()
    {
        return rangedData != null ? rangedData.noisy : true;
    }

    public virtual bool CloseCombat()
    {
        return rangedData != null ? rangedData.closeCombat : false;
    }

    public virtual void Reload()
    {
        // Refills to the data's ammo, then lets the owner's abilities adjust it.
        ammo = rangedData.ammo;
        if(owner)
            ammo = owner.ApplyAbilities("ammo", ammo);
    }

    public virtual int GetCoverMod( int value )
    {
        return value;
    }

    public virtual int GetMoveMod( int value )
    {
        return value;
    }
}

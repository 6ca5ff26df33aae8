/*
 * Item subclass with no behaviour of its own; Equipment.GetItem builds it for armour types.
 */
using UnityEngine;

public class ArmourItem : Item
{
    public ArmourItem(ItemData data) : base(data)
    {

    }
}

/*
 * Item asset adding an ability string and a single-use flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Consumable", menuName = "Items/Consumable", order = 5)]
public class ConsumableItemData : ItemData {
    public string ability;
    public bool oneUse;
}

/*
 * Item asset adding a two-handed flag and a reach that defaults to 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Combat Item", menuName = "Items/CombatItem", order = 3)]
public class CombatItemData : ItemData {
    public bool twoHanded;
    public float reach = 1.0f;
}

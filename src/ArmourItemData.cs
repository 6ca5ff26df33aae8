/*
 * Armour item asset type that adds nothing to the fields and lookups of ItemData.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Armour Item", menuName = "Items/ArmourItem", order = 2)]
public class ArmourItemData : ItemData {
    // nothing to implement
}

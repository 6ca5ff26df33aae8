using UnityEngine;

[CreateAssetMenu(fileName = "Ranged Item", menuName = "Items/RangedItem", order = 4)]
public class RangedItemData : CombatItemData {
    public int strength;
    public int baseAccuracy;    // base to hit roll, modified by skills for mastery
    public int masterAccuracy;  // if skill conditions are met, this value replaces the base
    public bool reload;
    /// <summary>
    /// Defaults to -1, meaning unlimited ammo.
    /// </summary>
    public int ammo = -1;       // -1 indicates unlimited ammo
    public int shots = 1;
    public int masterShots = 1;
    public int range = 1;
    public bool closeCombat;
    public MoveRate moveRate = MoveRate.Move;
    public bool noisy = true;
}

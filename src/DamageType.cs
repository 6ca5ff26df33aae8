/// <summary>
/// Damage types: None is 0, Melee is 1 and Ranged is 2.
/// </summary>
public enum DamageType
{
    None = 0,
    Melee = 1,
    Ranged = 2
}

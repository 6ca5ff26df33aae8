/// <summary>
/// Order matches StatLine.statStrings; the values index stat lists.
/// </summary>
public enum Characteristic
{
    Move = 0,
    WeaponSkill = 1,
    BallisticSkill = 2,
    Strength = 3,
    Wounds = 4,
    Initiative = 5,
    Attacks = 6,
    Leadership = 7,
    Defence = 8,
    CriticalHit = 9,
    Parry = 10
}

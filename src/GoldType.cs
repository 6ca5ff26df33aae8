/// <summary>
/// Four gold categories numbered 0 to 3: Warrior, Weapon, Armour and Item.
/// </summary>
public enum GoldType
{
    Warrior = 0,
    Weapon = 1,
    Armour = 2,
    Item = 3
}

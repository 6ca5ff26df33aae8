/// <summary>
/// Order matches the loadout panel's select buttons.
/// </summary>
public enum ItemPanels
{
    Weapons = 0,
    Items = 1
}

/// <summary>
/// Order matches LoadoutPanel.titleStrings; the values index slot lists.
/// </summary>
public enum ItemSlot
{
    Head = 0,
    Armour = 1,
    LeftHand = 2,
    RightHand = 3,
    Pouch = 4
}

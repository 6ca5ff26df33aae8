/// <summary>
/// The values index CharacterData.customColors.
/// </summary>
public enum ColorSlot
{
    Primary = 0,
    Secondary = 1
}

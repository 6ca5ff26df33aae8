/// <summary>
/// The values index AnimatedCharacter.itemVisuals; 0 is unused.
/// </summary>
public enum ItemVisual
{
    Secondary = 1,
    Primary = 2
}

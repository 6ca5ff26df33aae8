/// <summary>
/// Hand types with one value, Normal, which equals 0.
/// </summary>
public enum HandType
{
    Normal = 0
}

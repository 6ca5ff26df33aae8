/// <summary>
/// Saved as a number; an unlock raises it by one.
/// </summary>
public enum ItemLevel
{
    Basic = 0,
    Master = 1
}

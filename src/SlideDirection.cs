/// <summary>
/// Four slide directions; Right is 0 and therefore the default.
/// </summary>
public enum SlideDirection
{
    Right = 0,
    Left = 1,
    Up = 2,
    Down = 3
}

/// <summary>
/// The values index RadialMenu.mainButtons.
/// </summary>
public enum RadialButtons
{
    Skip = 0,
    Cancel = 1
}

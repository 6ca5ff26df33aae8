/// <summary>
/// Order matches RadialButton.actionName and actionIcon, and sets the menu layout.
/// </summary>
public enum RadialActions
{
    Skip = 0,
    Cancel = 1,
    Move = 2,
    Attack = 3,
    Target = 4,
    Shoot = 5,
    Reload = 6,
    Pouch = 7,
    Magic = 8,
    Retreat = 9
}

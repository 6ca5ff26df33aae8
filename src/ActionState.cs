/// <summary>
/// Four action states; None is 0, the default of any unset field.
/// </summary>
public enum ActionState
{
    None = 0,
    Base = 1,
    Shoot = 2,
    Pouch = 3
}

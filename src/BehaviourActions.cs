/// <summary>
/// Seven behaviour actions: None is 0, then Move through Reload are numbered 1 to 6.
/// </summary>
public enum BehaviourActions
{
    None = 0,
    Move = 1,
    Charge = 2,
    Attack = 3,
    Fire = 4,
    Cover = 5,
    Reload = 6
}

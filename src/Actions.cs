/// <summary>
/// Bit values: the code combines them with & and |; All holds every bit.
/// </summary>
public enum Actions
{
    None = 0,
    Move = 1,
    Attack = 2,
    RangeAttack = 4,
    Reload = 8,
    Item = 16,
    Rout = 32,
    Custom = 64,
    Recover = 128,
    Flee = 256,
    All = ~0,
    Shoot = RangeAttack
}

/// <summary>
/// Ordered: the code compares rates by size. A normal move is 1, the value the moveandfire
/// ability returns.
/// </summary>
public enum MoveRate
{
    None = 0,
    Move = 1,
    Half = 2,
    Run = 3,
    Stationary = None,
    Walk = Move
}

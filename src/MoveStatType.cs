/// <summary>
/// The values index the move reduction pair {move, run}.
/// </summary>
public enum MoveStatType
{
    Move = 0,
    Run = 1
}

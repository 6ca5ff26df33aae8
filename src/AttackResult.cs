/// <summary>
/// Five attack outcomes; Miss is 0, so an unset value reads as Miss.
/// </summary>
public enum AttackResult
{
    Miss = 0,
    Hit = 1,
    Deflected = 2,
    Stunned = 3,
    OutOfAction = 4
}

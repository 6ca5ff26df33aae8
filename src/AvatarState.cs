/// <summary>
/// Four avatar states, in order from Normal (0) to Dead (3).
/// </summary>
public enum AvatarState
{
    Normal = 0,
    Wounded = 1,
    Injured = 2,
    Dead = 3
}

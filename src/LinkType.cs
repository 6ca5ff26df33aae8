/// <summary>
/// Link kinds: Jump (0, the default) or Ladder (1).
/// </summary>
public enum LinkType
{
    Jump = 0,
    Ladder = 1
}

/// <summary>
/// Roster button types; only Warband exists, with the value 0.
/// </summary>
public enum RosterButtonType
{
    Warband = 0
}

/// <summary>
/// Five info states, from Base (0, the default) through Injury (4).
/// </summary>
public enum InfoState
{
    Base = 0,
    Loadout = 1,
    Customise = 2,
    Skills = 3,
    Injury = 4
}

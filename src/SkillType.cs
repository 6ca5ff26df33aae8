/// <summary>
/// Five skill types; ATTRIBUTE is an alias equal to Stat (3).
/// </summary>
public enum SkillType
{
    ItemUnlock = 0,
    ItemLevelUnlock = 1,
    SkillUnlock = 2,
    Stat = 3,
    Ability = 4,
    ATTRIBUTE = Stat
}

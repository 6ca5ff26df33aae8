/// <summary>
/// Four skill dependency kinds, numbered from List (0) through Item (3).
/// </summary>
public enum SkillDependencyType
{
    List = 0,
    Stat = 1,
    Count = 2,
    Item = 3
}

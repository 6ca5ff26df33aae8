/// <summary>
/// Five stat history kinds, from SkillIncrease (0) through Potion (4).
/// </summary>
public enum StatHistoryType
{
    SkillIncrease = 0,
    Weapon = 1,
    Skill = 2,
    Injury = 3,
    Potion = 4
}

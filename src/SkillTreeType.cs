/// <summary>
/// Order matches Skills.treeTypes; the values index the trees.
/// </summary>
public enum SkillTreeType
{
    Combat = 0,
    Shooting = 1,
    Academic = 2,
    Strength = 3,
    Speed = 4
}

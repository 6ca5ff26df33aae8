/// <summary>
/// Skill states in order: Locked is 0, Available is 1 and Unlocked is 2.
/// </summary>
public enum SkillState
{
    Locked = 0,
    Available = 1,
    Unlocked = 2
}

/// <summary>
/// 0 is an ordinary warrior.
/// </summary>
public enum WarriorType
{
    Leader = 1,
    HiredSword = 2
}

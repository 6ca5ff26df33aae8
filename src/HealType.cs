/// <summary>
/// The values index HealButton.costs.
/// </summary>
public enum HealType
{
    HEAL = 0,
    RESURRECT = 1,
    Heal = HEAL
}

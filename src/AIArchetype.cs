/// <summary>
/// Names two AI archetypes: Melee, stored as 0, and Ranged, stored as 1.
/// </summary>
public enum AIArchetype
{
    Melee = 0,
    Ranged = 1
}

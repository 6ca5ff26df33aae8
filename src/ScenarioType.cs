/// <summary>
/// Bit values: Spawn.availableScenarios combines them with & and |.
/// </summary>
public enum ScenarioType
{
    Skirmish = 1,
    StreetFight = 2,
    HiddenTreasure = 4,
    WyrdstoneHunt = 8,
    Occupy = 16,
    Breakthrough = 32,
    SurpriseAttack = 64,
    ChanceEncounter = 128,
    DefendTheFind = 256
}

/// <summary>
/// Bit values: the code combines them with & and |.
/// </summary>
public enum MentalState
{
    None = 0,
    Fear = 1,
    FearImmune = 2,
    Frenzy = 4,
    Hatred = 8,
    Stupid = 16,
    Cowardice = 32
}

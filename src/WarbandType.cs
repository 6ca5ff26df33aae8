/// <summary>
/// Bit values: the code combines them with & and |. DEFAULT is the mask unlocked at first.
/// </summary>
public enum WarbandType
{
    None = 0,
    Reikland = 1,
    Middenheim = 2,
    Marienburg = 4,
    DEFAULT = Reikland
}

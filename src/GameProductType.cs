/// <summary>
/// Bit values: the code combines them with & and |.
/// </summary>
public enum GameProductType
{
    Fate = 1,
    Warband = 2
}

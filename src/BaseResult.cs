/// <summary>
/// Four base results; None is 0 and is the default when unset.
/// </summary>
public enum BaseResult
{
    None = 0,
    Recovered = 1,
    Injured = 2,
    Dead = 3
}

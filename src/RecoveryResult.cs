/// <summary>
/// The values appear in localisation keys.
/// </summary>
public enum RecoveryResult
{
    Full = 0,
    Bitter = 1,
    Robbed = 2,
    Sold = 3,
    Survives = 4,
    Captured = 5
}

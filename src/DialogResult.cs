/// <summary>
/// Dialog outcomes; None (0) is the default before Ok or Cancel is set.
/// </summary>
public enum DialogResult
{
    None = 0,
    Ok = 1,
    Cancel = 2
}

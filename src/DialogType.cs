/// <summary>
/// Dialog layouts: Close is 0 and so the default, and OkCancel is 1.
/// </summary>
public enum DialogType
{
    Close = 0,
    OkCancel = 1
}

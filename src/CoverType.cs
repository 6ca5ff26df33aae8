/// <summary>
/// Cover kinds: None (0), which is the default, or FullCover (1).
/// </summary>
public enum CoverType
{
    None = 0,
    FullCover = 1
}

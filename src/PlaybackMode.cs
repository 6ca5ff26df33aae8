/// <summary>
/// Three playback modes; None and NONE are aliases of Normal and equal 0.
/// </summary>
public enum PlaybackMode
{
    Normal = 0,
    Simulation = 1,
    Historic = 2,
    None = Normal,
    NONE = Normal
}

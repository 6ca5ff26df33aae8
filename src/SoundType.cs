/// <summary>
/// Six sound types, from FootstepLeft (0) to Attack (5).
/// </summary>
public enum SoundType
{
    FootstepLeft = 0,
    FootstepRight = 1,
    Hit = 2,
    Fall = 3,
    Fire = 4,
    Attack = 5
}

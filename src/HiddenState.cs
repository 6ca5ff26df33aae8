/// <summary>
/// Ordered: up to Invisible is not drawn, above Visible shows particles.
/// </summary>
public enum HiddenState
{
    None = 0,
    Invisible = 1,
    Visible = 2,
    Hint = 3,
    Stealth = 4,
    Hidden = 5
}

/// <summary>
/// Ordered: up to Invisible is not drawn, above Visible shows particles.
/// </summary>
public enum HiddenState
{
    None = 0,
    Invisible = 1,
    Visible = 2,
    // The older name of Visible, as Player.CheckHidden and WillHide still set it for a warrior seen
    // in the open within half an opponent's visual range.
    Stealth = Visible,
    Hint = 3,
    Hidden = 5
}

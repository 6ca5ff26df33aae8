/// <summary>
/// A battle's states. None of them is 0, the value before the setup: the first SetState(Init) exits
/// no state, so only leaving Init sets up the ruleset's players, once.
/// </summary>
public enum GameState
{
    Init = 1,
    Intro = 2,
    Playing = 3,
    GameOver = 4
}

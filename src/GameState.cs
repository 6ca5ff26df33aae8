public enum GameState
{
    Init = 0,
    Intro = 1,
    Playing = 2,
    GameOver = 3
}

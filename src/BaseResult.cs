public enum BaseResult
{
    Recovered = 0,
    Injured = 1,
    Dead = 2
}

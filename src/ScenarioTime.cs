/// <summary>
/// The values index ScenarioData.scenarioTimes.
/// </summary>
public enum ScenarioTime
{
    Start = 0,
    Middle = 1,
    End = 2
}

/// <summary>
/// Order matches the campaign panel's select buttons.
/// </summary>
public enum CampaignState
{
    Missions = 0,
    News = 1,
    Leaderboards = 2
}

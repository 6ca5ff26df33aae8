/// <summary>
/// Its values live only in the scenario data.
/// </summary>
public enum MapAreaType
{
}

/// <summary>
/// Order matches the hire panel's select buttons.
/// </summary>
public enum HireType
{
    Warrior = 0
}

/// <summary>
/// Carries one queued action: its type, acting character, target and details.
/// </summary>
public class ActionData
{
    public Actions type;
    public Character character;
    public Character target;
    public ActionInfo info;
}

/// <summary>
/// Bit value of the account permissions the server sends.
/// </summary>
public enum Permission
{
    API_ACCESS = 1
}

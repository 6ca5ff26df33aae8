/// <summary>
/// Ok is Logout: an account check answered 401 (no session) leads the client into a login.
/// </summary>
public enum AuthStatus
{
    Error = 0,
    Wait = 1,
    Token = 2,
    Logout = 3,
    Ok = Logout
}

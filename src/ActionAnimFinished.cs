/// <summary>
/// A parameterless void callback type; any method taking no arguments fits it.
/// </summary>
public delegate void ActionAnimFinished();

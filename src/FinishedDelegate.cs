/// <summary>
/// Parameterless void callback; it has the same shape as ActionAnimFinished, but the two types
/// don't convert to each other.
/// </summary>
public delegate void FinishedDelegate();

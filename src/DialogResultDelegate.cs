/// <summary>
/// Callback receiving a single DialogResult: None, Ok or Cancel.
/// </summary>
public delegate void DialogResultDelegate(DialogResult result);

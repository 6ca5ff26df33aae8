/// <summary>
/// Callback taking one untyped object, which the handler must cast itself.
/// </summary>
public delegate void DataLoadedDelegate(object data);

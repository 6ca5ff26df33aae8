/// <summary>
/// Callback receiving an ApiError, a text string and zero or more extra arguments.
/// </summary>
public delegate void ApiResponse(ApiError err, string text, params object[] args);

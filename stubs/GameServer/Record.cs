// Part of the stand-in for the game's HTTP server (the real server is not available here): a stored warband, match or mission.
using System.Text.Json.Nodes;

/// <summary>
/// What an account posted, under its uri "/kind/id".
/// </summary>
public class Record
{
    public int Id;
    public string Uri;
    public int AccountId;
    /// <summary>The request body as the client sent it (its last PUT for a warband or match).</summary>
    public JsonObject Body;

    /// <summary>The body with its uri, as the server answers it.</summary>
    public JsonObject WithUri()
    {
        JsonObject answer = (JsonObject)Body.DeepClone();
        answer["uri"] = Uri;
        return answer;
    }
}

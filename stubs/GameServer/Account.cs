// Part of the stand-in for the game's HTTP server (the real server is not available here): an account.
using System.Collections.Generic;
using System.Text.Json.Nodes;

/// <summary>
/// A player's account, made at the first login of its platform user id. It starts unpaid: no fate,
/// Reikland only.
/// </summary>
public class Account
{
    public const int Reikland = 1;

    public int Id;
    public string UserID;
    public string Username;
    public string Token;
    public string Created;
    public int Permissions;
    public int Fate;
    public int Warbands = Reikland;
    /// <summary>The last PUT /accounts/devices body.</summary>
    public JsonNode Device;
    /// <summary>The news ids this account has seen.</summary>
    public HashSet<int> ClearedNews = new HashSet<int>();

    public JsonObject ToJson()
    {
        return new JsonObject
        {
            ["account"] = new JsonObject
            {
                ["account_id"] = Id,
                ["username"] = Username,
                ["created"] = Created,
                ["permissions"] = Permissions,
                ["total_fate_points"] = Fate,
                ["warbands_enabled"] = Warbands
            }
        };
    }
}

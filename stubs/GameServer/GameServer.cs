// Stand-in for the game's HTTP server (the real server is not available here): a console program on 127.0.0.1 that answers every endpoint the game calls, holding its data in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

/// <summary>
/// Answers /&lt;version&gt;/&lt;endpoint&gt; as the game's client calls it (GAME_API_URL = Url). Every endpoint but
/// login needs the token of a signed-in account (XAUTHTOKEN), else 401. Accounts start unpaid: only an
/// in-process call (GiveFate, GiveFactions, AcceptReceipts) gives fate or factions.
/// </summary>
public class GameServer
{
    const int FateProduct = 1;
    /// <summary>How many warbands a fetch of the opponent pool returns, the nearest in rating first.</summary>
    const int PoolSize = 10;

    readonly HttpListener listener = new HttpListener();
    readonly JsonArray products;
    int nextId = 1;

    public int Port { get; private set; }
    /// <summary>The base URL the game is pointed at.</summary>
    public string Url { get { return "http://127.0.0.1:" + Port; } }
    /// <summary>Every request received, as "VERB /endpoint?query" (without the version).</summary>
    public readonly List<string> Requests = new List<string>();
    /// <summary>Accounts by their platform user id.</summary>
    public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
    public readonly Dictionary<int, Record> Warbands = new Dictionary<int, Record>();
    public readonly Dictionary<int, Record> Matches = new Dictionary<int, Record>();
    public readonly Dictionary<int, Record> Missions = new Dictionary<int, Record>();
    public readonly List<JsonObject> News = new List<JsonObject>();
    /// <summary>Whether a store receipt counts as paid; false unless a test sets it.</summary>
    public bool AcceptReceipts;

    public static void Main(string[] args)
    {
        GameServer server = Start(int.Parse(args[0]));
        Console.WriteLine("Game server stand-in on " + server.Url + " (set GAME_API_URL to this); Ctrl+C stops it");
        Thread.Sleep(Timeout.Infinite);
    }

    GameServer(int port)
    {
        Port = port;
        products = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json")))["products"].AsArray();
        foreach (JsonNode item in JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "news.json"))).AsArray())
        {
            AddNews((string)item["title"], (string)item["text"]);
        }
    }

    /// <summary>Starts a server on 127.0.0.1 at that port, or at a free one for 0.</summary>
    public static GameServer Start(int port = 0)
    {
        if (port == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        GameServer server = new GameServer(port);
        server.listener.Prefixes.Add(server.Url + "/");
        server.listener.Start();
        Task.Run(server.Serve);
        return server;
    }

    public void Stop()
    {
        listener.Close();
    }

    /// <summary>The account of that platform user id, made if there is none.</summary>
    public Account GetAccount(string userID)
    {
        lock (this)
        {
            Account account;
            if (!Accounts.TryGetValue(userID, out account))
            {
                account = new Account { Id = nextId++, UserID = userID, Created = DateTime.UtcNow.ToString("o") };
                Accounts[userID] = account;
            }
            return account;
        }
    }

    public void GiveFate(string userID, int amount)
    {
        GetAccount(userID).Fate += amount;
    }

    /// <summary>Unlocks the factions of that WarbandType mask.</summary>
    public void GiveFactions(string userID, int mask)
    {
        GetAccount(userID).Warbands |= mask;
    }

    public int AddNews(string title, string text)
    {
        lock (this)
        {
            int id = nextId++;
            News.Add(new JsonObject { ["id"] = id, ["title"] = title, ["text"] = text, ["headerUrl"] = "" });
            return id;
        }
    }

    /// <summary>Stores a body under "/kind/id" for that account, as a POST of it would.</summary>
    public Record Add(Dictionary<int, Record> records, string kind, Account account, JsonObject body)
    {
        lock (this)
        {
            Record record = new Record { Id = nextId++, AccountId = account.Id, Body = body };
            record.Uri = "/" + kind + "/" + record.Id;
            records[record.Id] = record;
            return record;
        }
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Answer(context);
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        // The first segment is the API version.
        string[] path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
        int status;
        JsonNode answer;
        lock (this)
        {
            Requests.Add(request.HttpMethod + " /" + string.Join("/", path) + request.Url.Query);
            try
            {
                JsonObject body = text.Length > 0 ? JsonNode.Parse(text).AsObject() : null;
                answer = Handle(request.HttpMethod, path, HttpUtility.ParseQueryString(request.Url.Query), body, request.Headers["XAUTHTOKEN"], out status);
            }
            catch (Exception e)
            {
                answer = Error(400, e.Message, out status);
            }
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    JsonNode Handle(string method, string[] path, NameValueCollection query, JsonObject body, string token, out int status)
    {
        status = 200;
        string kind = path.Length > 0 ? path[0] : "";
        int id = 0;
        string route = method + " " + kind + (path.Length < 2 ? "" : int.TryParse(path[1], out id) ? "/id" : "/" + path[1]);
        if (route == "POST accounts/login")
        {
            Account account = GetAccount((string)body["userID"]);
            string username = (string)body["username"];
            account.Username = string.IsNullOrEmpty(username) ? (string)body["name"] : username;
            account.Token = Guid.NewGuid().ToString("N");
            return new JsonObject { ["token"] = account.Token };
        }

        Account user = string.IsNullOrEmpty(token) ? null : Accounts.Values.FirstOrDefault(a => a.Token == token);
        if (user == null)
        {
            return Error(401, "not signed in", out status);
        }
        Record record;
        switch (route)
        {
            case "GET accounts/me":
                return user.ToJson();
            case "PUT accounts/devices":
                user.Device = body;
                return new JsonObject();
            case "POST fate/spend":
                int amount = (int)body["amount"];
                if (amount <= 0 || user.Fate < amount)
                {
                    return Error(400, "not enough fate", out status);
                }
                user.Fate -= amount;
                return new JsonObject { ["total_fate_points"] = user.Fate };
            case "POST warbands":
                return Add(Warbands, kind, user, body).WithUri();
            case "PUT warbands/id":
            case "PUT matches/id":
                if (!Own(kind == "warbands" ? Warbands : Matches, id, user, out record))
                {
                    return Error(404, "no such " + kind, out status);
                }
                record.Body = body;
                return record.WithUri();
            case "DELETE warbands/id":
                if (!Own(Warbands, id, user, out record))
                {
                    return Error(404, "no such warband", out status);
                }
                Warbands.Remove(id);
                return new JsonObject();
            case "GET warbands/fetch":
                int version = int.Parse(query["version"]);
                int bundle = int.Parse(query["bundle"]);
                return new JsonObject { ["warbands"] = new JsonArray(Nearest(Warbands, user, int.Parse(query["rating"]), PoolSize,
                    w => (int)w.Body["data"]["version"] == version && (int)w.Body["data"]["bundle"] <= bundle)) };
            case "POST matches":
            case "POST missions":
                return new JsonObject { ["uri"] = Add(kind == "matches" ? Matches : Missions, kind, user, body).Uri };
            case "GET news":
                return new JsonObject { ["news"] = new JsonArray(News.Where(n => !user.ClearedNews.Contains((int)n["id"])).Select(n => n.DeepClone()).ToArray()) };
            case "PUT news":
                foreach (JsonNode seen in body["ids"].AsArray())
                {
                    user.ClearedNews.Add((int)seen);
                }
                return new JsonObject();
            case "GET leaderboards":
            case "GET leaderboards/id":
                return Leaderboard(query["type"], id, int.Parse(query["offset"]), int.Parse(query["limit"]));
            case "GET missions/fetch":
                int missionVersion = int.Parse(query["version"]);
                string[] taken = query["locations"].Split(',');
                return new JsonObject { ["missions"] = new JsonArray(Nearest(Missions, user, int.Parse(query["rating"]), int.Parse(query["limit"]),
                    m => (int)m.Body["data"]["opponent"]["version"] == missionVersion && !taken.Contains(m.Body["data"]["locationId"].ToString()))) };
            case "DELETE missions/id":
                // Taking another account's mission deletes it.
                if (!Missions.Remove(id))
                {
                    return Error(404, "no such mission", out status);
                }
                return new JsonObject();
            case "POST purchases/validate":
                return Purchase(user, body, out status);
        }
        return Error(404, "no such endpoint", out status);
    }

    bool Own(Dictionary<int, Record> records, int id, Account user, out Record record)
    {
        return records.TryGetValue(id, out record) && record.AccountId == user.Id;
    }

    /// <summary>Other accounts' records that pass the filter, the nearest in rating first.</summary>
    JsonNode[] Nearest(Dictionary<int, Record> records, Account user, int rating, int limit, Func<Record, bool> filter)
    {
        return records.Values.Where(r => r.AccountId != user.Id && filter(r))
            .OrderBy(r => Math.Abs((int)r.Body["rating"] - rating)).Take(limit).Select(r => (JsonNode)r.WithUri()).ToArray();
    }

    /// <summary>
    /// Every uploaded warband ranked by the data field the type names (most first); equal values share a
    /// rank: {"leaderboard":{"rank":[{type:value,"name":..,"highlight":is the warband id}]}}.
    /// </summary>
    JsonNode Leaderboard(string type, int id, int offset, int limit)
    {
        List<Record> ranked = Warbands.Values.OrderByDescending(w => (int)w.Body["data"][type]).ToList();
        JsonObject board = new JsonObject();
        foreach (Record warband in ranked.Skip(offset).Take(limit))
        {
            int value = (int)warband.Body["data"][type];
            string rank = (1 + ranked.Count(w => (int)w.Body["data"][type] > value)).ToString();
            if (!board.ContainsKey(rank))
            {
                board[rank] = new JsonArray();
            }
            board[rank].AsArray().Add(new JsonObject { [type] = value, ["name"] = (string)warband.Body["data"]["name"], ["highlight"] = warband.Id == id });
        }
        return new JsonObject { ["leaderboard"] = board };
    }

    /// <summary>
    /// A store purchase (it carries a transaction) is paid only when AcceptReceipts is set; a purchase
    /// that carries only the product id is paid with the product's fate cost. Either gives the product:
    /// its fate, or the faction of its value.
    /// </summary>
    JsonNode Purchase(Account user, JsonObject body, out int status)
    {
        status = 200;
        JsonNode product = products.FirstOrDefault(p => (string)p["iap"]["id"] == (string)body["id"]);
        if (product == null)
        {
            return Error(400, "no such product", out status);
        }
        int fateCost = (int)product["fateCost"];
        if (!string.IsNullOrEmpty((string)body["transactionID"]))
        {
            if (!AcceptReceipts)
            {
                return Error(402, "purchase not paid", out status);
            }
        }
        else if (fateCost <= 0 || user.Fate < fateCost)
        {
            return Error(400, "not enough fate", out status);
        }
        else
        {
            user.Fate -= fateCost;
        }
        if ((int)product["type"] == FateProduct)
        {
            user.Fate += (int)product["value"];
        }
        else
        {
            user.Warbands |= (int)product["value"];
        }
        return new JsonObject();
    }

    static JsonNode Error(int code, string message, out int status)
    {
        status = code;
        return new JsonObject { ["code"] = code, ["status"] = ((HttpStatusCode)code).ToString(), ["message"] = message };
    }
}

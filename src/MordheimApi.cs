/*
 * Client for the game's web service, built as one persistent Unity object whose base address comes
 * from the release channel or an environment override. It handles login, account info, device
 * reports, fate spending, warband upload and matchmaking fetches, match reports, news,
 * leaderboards, missions and purchase validation. Every call goes through the inherited
 * Get/Post/Put/Delete, and any extra trailing arguments come back to the named response callback
 * as args. Match reports stay in pendingRequests until the server confirms them, and that list can
 * be saved to a JSON file and reloaded from it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using DeltaDNA;
using DeltaDNA.MiniJSON;
using System.IO;

[Serializable]
public class LoginResponse {
    public string token;
}

[Serializable]
public class AccountData {
    public int account_id;
    public string username;
    public string created;
    public int permissions;
    public int total_fate_points;
    public WarbandType warbands_enabled;
}

[Serializable]
public class UserInfoResponse {
    public AccountData account;
}

[Serializable]
public class MatchRequest {
    public int id;
    public long timestamp;
    public int player_warband_id;
    public int opponent_warband_id;
    public MatchData data;
}

[Serializable]
public class MatchDataRequest {
    public MatchData data;
}

[Serializable]
public class MatchData {
    /// <summary>
    /// Defaults to -1, so a result that was never set can be told apart from 0.
    /// </summary>
    public int result = -1;
}

[Serializable]
public class MatchHistory {
    public List<MatchRequest> requests;
}

[Serializable]
public class MatchResponse {
    public string uri;
}

[Serializable]
public class WarbandApiData {
    public int id;
    public int version;
    public int bundle;
    public string name;
    public string type;
    public string race;
    public int shards;
    public List<CharacterData> characters = new List<CharacterData>();

    /// <summary>
    /// Counts the characters not flagged dead. FetchWarbandsResponseCallback drops any warband for
    /// which this is zero.
    /// </summary>
    public int GetActiveCount() {
        int count = 0;
        for (int i = 0; i < characters.Count; i++) {
            if (!characters[i].dead) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// A warband whose type is null or empty counts as invalid.
    /// </summary>
    public bool Valid {
        get {
            return !String.IsNullOrEmpty(type);
        }
    }
}

[Serializable]
public class WarbandRequest {
    public int rating;
    public WarbandApiData data;
    public string hash = String.Empty;
}

[Serializable]
public class WarbandResponse {
    public int rating;
    public WarbandApiData data;
    public string uri = String.Empty;
    public string hash = String.Empty;
}

[Serializable]
public class WarbandsResponse {
    public List<WarbandResponse> warbands = new List<WarbandResponse>();
}

[Serializable]
public class LeaderboardResponse {
    public List<LeaderboardData> leaderboard = new List<LeaderboardData>();
}

[Serializable]
public class LeaderboardData {
    public string uri;
    public int rating;
    public int shards;
    public string name;
}

[Serializable]
public class MissionRequest {
    public string uri;
    public int rating;
    public MissionData data;
}

[Serializable]
public class FetchMissionsResponse {
    public List<MissionRequest> missions = new List<MissionRequest>();
}

[Serializable]
public class SpendResponse {
    public int total_fate_points;
}

[Serializable]
public class PurchaseRequest {
    public string id;
    public decimal price;
    public string currency;
    public string receipt;
    public string transactionID;
    
    public string payload;
    public string json;
    public string signature;

    public string store = String.Empty;
}

[Serializable]
public class AnnounceList {
    public List<AnnounceData> news = new List<AnnounceData>();
}

[Serializable]
public class AnnounceData {
    public int id;
    public string title;
    public string text;
    public string headerUrl;
}

[Serializable]
public class ClearList {
    public List<int> ids = new List<int>();
}

public class MordheimApi : Api {
    /// <summary>
    /// Sent with uploads, device reports and fetch queries. Fetched warbands with any other version
    /// are discarded.
    /// </summary>
    private const int SAVE_VERSION = 17;
    /// <summary>
    /// Written as the defender of every mission posted by PostMission.
    /// </summary>
    private const int DEFENDER_OPPONENT = 1;
    /// <summary>
    /// Sent as the limit query value when fetching missions.
    /// </summary>
    private const int FETCH_MISSION_LIMIT = 2;

    private static MordheimApi instance;
    /// <summary>
    /// Match reports awaiting server confirmation. ReportOpponent hands out indices into this list,
    /// and UpdateMatch uses those indices later.
    /// </summary>
    private List<MatchRequest> pendingRequests = new List<MatchRequest>();

    /// <summary>
    /// Create looks the channel up here, so the bundle's channel must be one of these keys.
    /// </summary>
    private static Dictionary<string, string> channelURL = new Dictionary<string, string> {
        {"local",   "http://dev.game.example/api" },
        {"alpha",   "https://alpha.game.example/api" },
        {"beta",    "https://beta.game.example/api" },
        {"prod",    "https://game.example/api" }
    };

    /// <summary>
    /// Builds the single instance lazily, on a new GameObject that is kept across scene loads. In
    /// the editor the channel is forced to alpha. A non-empty GAME_API_URL environment variable
    /// then replaces whichever address was chosen. Later calls return the existing instance
    /// unchanged.
    /// </summary>
    public static MordheimApi Create() {
        if (instance == null) {
            instance = new GameObject("API").AddComponent<MordheimApi>();
            DontDestroyOnLoad(instance.gameObject);
            string channel = CurrentBundleVersion.channel;
            if (Application.isEditor) {
                channel = "alpha";
            }
            instance.baseUrl = channelURL[channel];
            // The setting GAME_API_URL points the game at another server, such as the stand-in on
            // this machine.
            string url = Environment.GetEnvironmentVariable("GAME_API_URL");
            if (!String.IsNullOrEmpty(url)) {
                instance.baseUrl = url;
            }
            instance.version = "v1.2";
        }
        return instance;
    }

    // /login
    public void Login(string id, string name, Action<bool, ApiError> callback) {
        // The token key is removed from PlayerPrefs first, so while the login is in flight no
        // earlier value is left there. The caller's callback travels on and comes back as args[0].
        PlayerPrefs.DeleteKey("token");
        PlayerData playerData = GameController.GetPlayerData();
        var postData = new Dictionary<string, object>() {
            {"username", playerData.id},
            {"userID", id },
            {"name", name },
            {"platform", Client.GetSocialPlatform() }
        };
        Post("/accounts/login", Json.Serialize(postData), LoginResponseCallback, callback);
    }

    // LOGIN RESPONSE
    public void LoginResponseCallback(ApiError err, string text, params System.Object[] args) {
        // On success the returned token is stored through SetToken before the callback hears true.
        // On failure the error is reported and the callback gets false together with the error.
        Action<bool, ApiError> callback = (Action<bool, ApiError>)args[0];
        if (err != null) {
            err.ReportError();
            if (callback != null) {
                callback(false, err);
            }
        } else {
            LoginResponse resp = JsonUtility.FromJson<LoginResponse>(text);
            SetToken(resp.token);

            if (callback != null) {
                callback(true, err);
            }
        }
    }

    public void Me(Action<AuthStatus, ApiError, UserInfoResponse> callback) {
        Get("/accounts/me", MeResponseCallback, callback);
    }

    public void MeResponseCallback(ApiError err, string text, params System.Object[] args) {
        Action<AuthStatus, ApiError, UserInfoResponse> callback = (Action<AuthStatus, ApiError, UserInfoResponse>)args[0];
        if (err != null) {
            if (callback != null) {
                // A 401 maps to Logout and any other error code maps to Wait. The callback gets no
                // response object in either case.
                callback(err.code == (long)HttpStatusCode.Unauthorized ? AuthStatus.Logout : AuthStatus.Wait, err, null);
            }
            err.ReportError();
        } else {
            PlayerData playerData = GameController.GetPlayerData();
            UserInfoResponse resp = JsonUtility.FromJson<UserInfoResponse>(text);
            // On success the permissions go onto the local player data. The fate total and the
            // enabled warband flags, stored as the int of the WarbandType value, are cached in
            // PlayerPrefs.
            playerData.Permissions = resp.account.permissions;
            PlayerPrefs.SetInt("fate", resp.account.total_fate_points);
            PlayerPrefs.SetInt("warbands", (int)resp.account.warbands_enabled);

            if (callback != null) {
                callback(AuthStatus.Token, err, resp);
            }
        }
    }

    // /devices
    public void ReportInfo() {
        var postData = new Dictionary<string, object>() {
            {"ddna", Singleton<DDNA>.Instance.UserID },
            {"device", new Dictionary<string, object>() {
                { "name", ClientInfo.DeviceName },
                { "type", ClientInfo.DeviceType },
                { "hardwareVersion", ClientInfo.DeviceModel },
                { "operatingSystem",  ClientInfo.OperatingSystem },
                { "operatingSystemVersion",  ClientInfo.OperatingSystemVersion }
            }},
            {"versions", new Dictionary<string, object>() {
                { "version", Application.version },
                { "build", CurrentBundleVersion.androidBuild },
                { "save", SAVE_VERSION.ToString() },
                { "bundle", Loader.GetBundleVersion().ToString() }
            }}
        };
        // Sends the analytics user id, device details and version numbers by PUT. The reply is
        // used only to report an error.
        Put("/accounts/devices", Json.Serialize(postData), ResponseCallback);
    }

    public void SpendFate(int amount, Action<ApiError> callback) {
        var postData = new Dictionary<string, object>() {
            {"amount", amount }
        };
        Post("/fate/spend", Json.Serialize(postData), SpendResponseCallback, callback);
    }

    private void SpendResponseCallback(ApiError err, string text, params System.Object[] args) {
        Action<ApiError> callback = (Action<ApiError>)args[0];
        if (err != null) {
            // A 400 reply is not reported, but it still reaches the callback like any other error.
            // The cached fate total changes only on success, and then to the total the server
            // returns.
            if (err.code != (long)HttpStatusCode.BadRequest) {
                err.ReportError();
            }
        } else {
            SpendResponse resp = JsonUtility.FromJson<SpendResponse>(text);
            PlayerPrefs.SetInt("fate", resp.total_fate_points);
        }

        if (callback != null) {
            callback(err);
        }
    }

    /// <summary>
    /// A warband that already has a uri is updated in place by PUT. Otherwise it is created by
    /// POST, and the hash and the warband travel to WarbandResponseCallback so the reply can be
    /// checked and its uri stored.
    /// </summary>
    public void UpdateWarband(WarbandData warband) {
        WarbandRequest request = new WarbandRequest();
        WarbandApiData data = new WarbandApiData();
        // Editor uploads are marked version 0, which never equals SAVE_VERSION, so
        // FetchWarbandsResponseCallback skips them for every player.
        data.version = Application.isEditor ? 0 : SAVE_VERSION;
        data.bundle = Loader.GetBundleVersion();
        data.name = warband.name;
        data.race = warband.race;
        data.type = warband.type;
        data.shards = warband.totalShards;
        // Assigns the same list object the warband holds, not a copy.
        data.characters = warband.characters;

        string serialized = JsonUtility.ToJson(data);
        // The hash covers the data alone, taken before the rating and hash are set on the request.
        string hash = GetHash(serialized);
        request.data = data;
        request.rating = warband.GetRating();
        request.hash = hash;

        if (!String.IsNullOrEmpty(warband.uri)) {
            Put(warband.uri, request, UpdateWarbandResponseCallback, warband);
        } else {
            Post("/warbands", request, WarbandResponseCallback, request.hash, warband);
        }
    }

    public void UpdateWarbandResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        }
    }

    public void DeleteWarband(WarbandData warband) {
        if (!String.IsNullOrEmpty(warband.uri)) {
            Delete(warband.uri, ResponseCallback);
        }
    }

    public int ReportOpponent(int id, int opponentId, ApiResponse callback) {
        // A match is posted only for a positive player id and a non-zero opponent id. The return
        // value is the request's index in pendingRequests for a later UpdateMatch, or -1 when
        // nothing was sent. With two requests already pending, a new report returns 2.
        if (id > 0 && opponentId != 0) {
            MatchRequest request = new MatchRequest();
            request.timestamp = DateTime.Now.Ticks;
            request.player_warband_id = id;
            request.opponent_warband_id = opponentId;
            pendingRequests.Add(request);
            Post("/matches", request, callback, request);
            return pendingRequests.Count - 1;
        }
        return -1;
    }

    public void UpdateMatch(int index, MatchData data) {
        MatchRequest request = null;
        // An index of -1, or one past the end of the list, leaves request null, so nothing is
        // sent.
        if (index != -1 && index < pendingRequests.Count) {
            request = pendingRequests[index];
        }
        if (request != null) {
            request.data = data;
            // The whole request, now carrying its result data, is sent. It stays pending until
            // UpdateMatchResponseCallback sees a success.
            Put("/matches/" + request.id, request, UpdateMatchResponseCallback, request);
        }
    }

    public void UpdateMatchResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        } else {
            // The request is looked up by reference, because indices shift as other requests are
            // removed. Only a successful reply removes it, so failed updates remain for
            // ProcessPendingMatchRecords.
            int index = pendingRequests.IndexOf((MatchRequest)args[0]);
            if (index != -1 && index < pendingRequests.Count) {
                pendingRequests.RemoveAt(index);
            }
        }
    }

    public void FetchWarbands(WarbandData warband) {
        // The editor filters by bundle int.MaxValue, while other builds use the loaded bundle
        // version. The rating sent is the warband's volatile rating.
        int bundle = Application.isEditor ? int.MaxValue : Loader.GetBundleVersion();
        Get("/warbands/fetch?rating="+warband.GetVolatileRating()+"&version="+SAVE_VERSION+"&bundle="+bundle, FetchWarbandsResponseCallback, warband);
    }

    public void WarbandResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        } else {
            // Report warband id
            WarbandResponse resp = JsonUtility.FromJson<WarbandResponse>(text);
            try {
                string hash = (string)args[0];
                WarbandData warband = (WarbandData)args[1];
                // The uri is stored and the game saved only when the server echoes the same hash.
                // After a mismatch the warband still has no uri, so the next UpdateWarband posts
                // it again.
                if (hash != resp.hash) {
                    Debug.LogError("hash mismatch");
                } else {
                    Debug.Log("hash OK");
                    warband.uri = resp.uri;
                    GameController.Instance.Save(true);
                }
            } catch (Exception ex) {
                // A failed cast of args or any other exception here is logged, not rethrown.
                Debug.LogError("WarbandResponseCallback ERR: " + ex.Message);
            }
        }
    }

    public void FetchWarbandsResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        } else {
            // Fill pool
            WarbandsResponse resp = JsonUtility.FromJson<WarbandsResponse>(text);
            if (resp != null) {
                WarbandData warband = (WarbandData)args[0];
                // The pool is cleared only after a successful reply that parses, so an error
                // leaves the previous pool in place.
                warband.pool.Clear();
                for (int i = 0; i < resp.warbands.Count; i++) {
                    WarbandApiData data = resp.warbands[i].data;
                    // A warband is kept only if it matches SAVE_VERSION and still has at least one
                    // living character after its injuries are reset to 0. Its id is then taken
                    // from the response uri.
                    if (data.version == SAVE_VERSION) {
                        for (int j = 0; j < data.characters.Count; j++) {
                            data.characters[j].injury = 0;
                        }
                        if (data.GetActiveCount() > 0) {
                            data.id = Api.GetIDFromURI(resp.warbands[i].uri);
                            warband.pool.Add(data);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared callback for calls whose reply needs no handling beyond reporting an error.
    /// </summary>
    public void ResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        }
    }

    public void FetchNews(UnityAction<ApiError, AnnounceList> callback) {
        Get("/news", delegate (ApiError err, string text, System.Object[] args) {
            AnnounceList list = null;
            if (err != null) {
                err.ReportError();
                // On error the callback still gets an empty list rather than null, together with
                // the error.
                list = new AnnounceList();
            } else {
                list = JsonUtility.FromJson<AnnounceList>(text);
            }
            if (callback != null) {
                callback(err, list);
            }
        });
    }

    public void ClearNews(AnnounceList list) {
        ClearList clearList = new ClearList();
        for (int i = 0; i < list.news.Count; i++) {
            clearList.ids.Add(list.news[i].id);
        }
        // Sends the id of every listed item back by PUT.
        Put("/news", clearList, ResponseCallback);
    }

    public void GetLeaderboard(string type, int id, int offset, int count, UnityAction<ApiError, string> callback) {
        // A positive id is added to the path, while zero or a negative id fetches without it. The
        // offset and count become query values.
        if (id > 0) {
            Get("/leaderboards/"+id+"?type="+type+"&offset="+offset+"&limit="+count, LeaderboardResponseCallback, callback);
        } else {
            Get("/leaderboards?type="+type+"&offset="+offset+"&limit="+count, LeaderboardResponseCallback, callback);
        }
    }

    private void LeaderboardResponseCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        }
        // The raw response text is passed on even when there is an error, so the callback has to
        // check err before it parses.
        UnityAction<ApiError, string> callback = (UnityAction<ApiError, string>)args[0];
        if (callback != null) {
            callback(err, text);
        }
    }

    // /missions
    public void PostMission(MissionData mission, WarbandData warband) {
        // Posts the mission's location, scenario and time, with this warband as the opponent and
        // the defender fixed to DEFENDER_OPPONENT. The warband's characters list is shared with
        // the request, not copied.
        MissionRequest request = new MissionRequest();
        MissionData data = new MissionData();
        data.defender = DEFENDER_OPPONENT;
        data.locationId = mission.locationId;
        data.scenarioType = mission.scenarioType;
        data.time = mission.time;
        data.opponent = new WarbandApiData();
        data.opponent.id = warband.GetId();
        data.opponent.version = Application.isEditor ? 0 : SAVE_VERSION;
        data.opponent.bundle = Loader.GetBundleVersion();
        data.opponent.name = warband.name;
        data.opponent.race = warband.race;
        data.opponent.type = warband.type;
        data.opponent.characters = warband.characters;
        request.rating = warband.GetRating();
        request.data = data;

        Post("/missions", request, ResponseCallback);
    }

    // /missions/fetch
    public void FetchMissions(int rating, List<MissionData> missions, UnityAction<FetchMissionsResponse> callback) {
        // Location ids are joined with commas and no trailing comma: ids 3, 7 and 9 give 3,7,9. An
        // empty list sends an empty locations value.
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < missions.Count; i++) {
            builder.Append(missions[i].locationId);
            if (i < missions.Count - 1) {
                builder.Append(",");
            }
        }
        Get("/missions/fetch?rating="+rating+"&limit="+FETCH_MISSION_LIMIT+"&version="+SAVE_VERSION+"&locations="+builder, FetchMissionsCallback, callback);
    }

    private void FetchMissionsCallback(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        } else {
            FetchMissionsResponse resp = JsonUtility.FromJson<FetchMissionsResponse>(text);
            UnityAction<FetchMissionsResponse> callback = (UnityAction<FetchMissionsResponse>)args[0];
            if (callback != null) {
                callback(resp);
            }
        }
    }

    public void DeleteMission(string uri) {
        if (!String.IsNullOrEmpty(uri)) {
            Delete(uri, ResponseCallback);
        }
    }

    public void Purchase(PurchaseRequest request, UnityAction<bool> callback) {
        Post("/purchases/validate", request, PurchaseResponseCallback, callback);
    }

    private void PurchaseResponseCallback(ApiError err, string text, params System.Object[] args) {
        UnityAction<bool> callback = (UnityAction<bool>)args[0];
        // Any reply without an error counts as valid. The body is not read.
        if (err != null) {
            err.ReportError();
            callback(false);
        } else {
            callback(true);
        }
    }

    public void LoadMatchRecords() {
        string filePath = Application.persistentDataPath + "/match.json";
        // Replaces pendingRequests with the list saved by SaveMatchRecords. If no file exists, the
        // current list is kept.
        if (File.Exists(filePath)) {
            using (StreamReader file = new StreamReader(filePath)) {
                string json = file.ReadToEnd();
                MatchHistory records = JsonUtility.FromJson<MatchHistory>(json);
                pendingRequests = records.requests;
            }
        }
    }

    public void SaveMatchRecords() {
        string filePath = Application.persistentDataPath + "/match.json";
        // Overwrites the file with every pending request, including those whose POST has not been
        // answered yet.
        using (StreamWriter file = new StreamWriter(filePath)) {
            MatchHistory history = new MatchHistory();
            history.requests = pendingRequests;
            string json = JsonUtility.ToJson(history);
            file.Write(json);
        }
    }

    /// <summary>
    /// Pending requests with a server id are updated, the rest are posted again. Each one carries
    /// its request, which is looked up again when it is removed.
    /// </summary>
    public void ProcessPendingMatchRecords() {
        // No request is removed inside this loop. Each one is removed only when its own success
        // callback runs.
        for (int i = 0; i < pendingRequests.Count; i++) {
            MatchRequest request = pendingRequests[i];
            if (request.id > 0) {
                Put("/matches/" + request.id, request, UpdateMatchResponseCallback, request);
            } else {
                Post("/matches", request, PostPendingMatch, request);
            }
        }
    }

    private void PostPendingMatch(ApiError err, string text, params System.Object[] args) {
        if (err != null) {
            err.ReportError();
        } else {
            // Like UpdateMatchResponseCallback, this finds the request by reference and removes it
            // only on success.
            int index = pendingRequests.IndexOf((MatchRequest)args[0]);
            if (index != -1 && index < pendingRequests.Count) {
                pendingRequests.RemoveAt(index);
            }
        }
    }
}

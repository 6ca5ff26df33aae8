using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DeltaDNA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The online jobs against the game server stand-in, started on a free port, and the offline path.
/// </summary>
public class OnlineTests
{
    /// <summary>
    /// Runs the body with a server on a free port that GAME_API_URL points the game at.
    /// </summary>
    static void WithServer(Action<GameServer> body)
    {
        GameServer server = GameServer.Start();
        Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            body(server);
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }

    /// <summary>
    /// Boots with a saved two-warrior Reikland warband and signs in from the start screen.
    /// </summary>
    static void BootAndSignIn()
    {
        Game.Boot();
        SaveData.SavePlayerData(PlayerData.Create());
        WarbandData warband = WarbandTemplate.Instance.GenerateStartingWarband("reikland");
        CharacterData warrior = warband.GetTemplate().GenerateCharacter("warrior");
        warband.AddCharacter(warrior);
        warband.AddToWarband(warrior);
        SaveData.SaveWarbandData(0, warband);
        Game.Run("StartPanel.Continue");
    }

    [Fact]
    public void SignInLogsInSendsPendingMatchesAndShowsTheNews() => Sandbox.Run(typeof(OnlineTests), nameof(SignInBody));

    public static void SignInBody() => WithServer(server =>
    {
        int news = server.AddNews("Patch notes", "A new season starts today");
        Game.Boot();
        // Reports of two matches whose results could not be sent, and one whose start was not sent.
        Account account = server.GetAccount(DDNA.Instance.UserID);
        Record match = server.Add(server.Matches, "matches", account, new JsonObject());
        Record other = server.Add(server.Matches, "matches", account, new JsonObject());
        File.WriteAllText(Application.persistentDataPath + "/match.json", "{\"requests\":[" +
            "{\"id\":" + match.Id + ",\"timestamp\":1,\"player_warband_id\":4,\"opponent_warband_id\":5,\"data\":{\"result\":1}}," +
            "{\"id\":" + other.Id + ",\"timestamp\":1,\"player_warband_id\":4,\"opponent_warband_id\":7,\"data\":{\"result\":1}}," +
            "{\"id\":0,\"timestamp\":2,\"player_warband_id\":4,\"opponent_warband_id\":6,\"data\":{\"result\":0}}]}");

        Game.Run("StartPanel.Continue");

        Assert.Equal(new[] { "GET /accounts/me", "POST /accounts/login", "GET /accounts/me", "PUT /accounts/devices" }, server.Requests.Take(4));
        Assert.Equal(account.Token, PlayerPrefs.GetString("token"));
        Assert.Equal(Application.version, (string)account.Device["versions"]["version"]);
        Assert.Equal(1, (int)match.Body["data"]["result"]);
        Assert.Contains(server.Matches.Values, m => (int)m.Body["opponent_warband_id"] == 6);
        // Each report sent is no longer pending.
        MordheimApi.Create().SaveMatchRecords();
        Assert.Equal("{\"requests\":[]}", File.ReadAllText(Application.persistentDataPath + "/match.json"));
        Assert.Contains("A new season starts today", Host.Screen());

        Game.Run("NewsDialog.Close");
        Assert.Contains(news, account.ClearedNews);
        Assert.Null(UnityEngine.Object.FindObjectOfType<NewsDialog>());

        // The username dialog sets the player's id and saves it.
        bool closed = false;
        LoginDialog dialog = LoginDialog.Show();
        dialog.OpenDialog(() => closed = true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        dialog.textInput.text = " Gunther ";
        dialog.Confirm();
        dialog.Close();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(closed);
        Assert.Equal("Gunther", SaveData.LoadPlayerData().id);
        Assert.Equal(0f, dialog.GetComponent<CanvasGroup>().alpha);

        // Signing out drops the token and the fate, and the next start plays without signing in.
        Game.Run("MenuSystem.LoadMenuScreen options");
        Game.Run("OptionsPanel.Init");
        Game.Run("OptionsPanel.SignOut");
        Assert.Equal("", PlayerPrefs.GetString("token"));
        Assert.Equal(1, PlayerPrefs.GetInt("noauth"));
        Game.AssertNoException();
    });

    [Fact]
    public void TheShippedNewsIsShownOnce() => Sandbox.Run(typeof(OnlineTests), nameof(ShippedNewsBody));

    public static void ShippedNewsBody() => WithServer(server =>
    {
        Game.Boot();
        Game.Run("StartPanel.Continue");
        string screen = Host.Screen();
        Assert.Contains("Welcome, captain", screen);
        Assert.Contains("Patch notes", screen);

        Game.Run("NewsDialog.Close");
        Game.Run("StartPanel.Continue");
        Assert.Equal(2, server.Requests.Count(r => r == "GET /news"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<NewsDialog>());
        Game.AssertNoException();
    });

    [Fact]
    public void SavedWarbandsAreUploadedFetchedAsOpponentsRankedAndDeleted() => Sandbox.Run(typeof(OnlineTests), nameof(WarbandSyncBody));

    public static void WarbandSyncBody() => WithServer(server =>
    {
        BootAndSignIn();
        GameController.Instance.Save();
        Engine.RunUntilIdle(Host.IdleSeconds);

        WarbandData warband = GameController.GetActiveWarband();
        Record own = server.Warbands.Values.Single();
        Assert.Equal(own.Uri, warband.uri);
        Assert.Equal(own.Uri, SaveData.LoadWarbandData(0).uri);
        Assert.Equal(2, own.Body["data"]["characters"].AsArray().Count);

        // Another account's warband, near in rating and with more shards.
        JsonObject body = own.Body.DeepClone().AsObject();
        body["data"]["name"] = "The Rivals";
        body["data"]["shards"] = 9;
        Record rival = server.Add(server.Warbands, "warbands", server.GetAccount("rival"), body);

        warband.name = "Renamed";
        Game.Run("GameController.Save");
        Assert.Equal("Renamed", (string)own.Body["data"]["name"]);
        Assert.Equal(2, server.Warbands.Count);

        Game.Run("WarbandInfoPanel.Init");
        Assert.Equal("The Rivals", warband.pool.Single().name);
        Assert.Equal(rival.Id, warband.pool.Single().id);

        Game.Run("LeaderboardPanel.Init");
        string screen = Host.Screen();
        Assert.Contains("#1", screen);
        Assert.Contains("The Rivals", screen);
        Assert.Contains("#2", screen);

        Game.Run("GameController.DeleteWarband 0");
        Assert.Equal(new[] { rival.Id }, server.Warbands.Keys);
        Game.AssertNoException();
    });

    /// <summary>
    /// Opens the campaign, where its missions tab fetches the shared missions, and starts the mission
    /// at that place.
    /// </summary>
    static void TakeMission(string place)
    {
        MenuSystem.LoadMenuScreen("campaign");
        Engine.RunUntilIdle(Host.IdleSeconds);
        new GameObject("DioramaCamera") { tag = "DioramaCamera" }.AddComponent<DioramaCamera>();
        Game.Run("CampaignPanel.Init");
        Button button = UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.GetComponentInChildren<Text>()?.text == place);
        button.onClick.Invoke();
        Game.Run("CampaignPanel.LoadMission");
    }

    [Fact]
    public void CampaignFetchesSharedMissionsDeletesATakenOneAndPostsItsOwn() => Sandbox.Run(typeof(OnlineTests), nameof(MissionsBody));

    public static void MissionsBody() => WithServer(server =>
    {
        BootAndSignIn();
        WarbandData warband = GameController.GetActiveWarband();
        warband.missions.Add(new MissionData { locationId = 1 });
        warband.missions.Add(new MissionData { locationId = 2 });
        GameController.Instance.Save();
        Engine.RunUntilIdle(Host.IdleSeconds);

        // Other accounts' missions: one at a place the warband has a mission at, one elsewhere.
        Account rival = server.GetAccount("rival");
        foreach (int location in new[] { 1, 3 })
        {
            JsonObject body = server.Warbands.Values.Single().Body.DeepClone().AsObject();
            body["data"] = new JsonObject { ["locationId"] = location, ["defender"] = 1, ["opponent"] = body["data"].DeepClone() };
            server.Add(server.Missions, "missions", rival, body);
        }

        // A warband with no active members takes no mission, so the shared one stays on the server.
        warband.characters.ForEach(c => c.dead = true);
        TakeMission("Temple Ruins");
        Assert.Equal(2, server.Missions.Count);
        warband.characters.ForEach(c => c.dead = false);

        // Taking the shared mission deletes it; starting one of the warband's own posts it.
        TakeMission("Temple Ruins");
        Assert.DoesNotContain(server.Requests, r => r.StartsWith("POST /missions"));
        Assert.Equal(new[] { 1 }, server.Missions.Values.Select(m => (int)m.Body["data"]["locationId"]));
        TakeMission("Old Market");
        Record posted = server.Missions.Values.Single(m => m.AccountId != rival.Id);
        Assert.Equal(1, (int)posted.Body["data"]["locationId"]);
        Assert.Equal(warband.name, (string)posted.Body["data"]["opponent"]["name"]);
        Assert.True(Game.SceneLoaded("map6"));
        Game.AssertNoException();
    });

    [Fact]
    public void HealingSpendsTheAccountsFateOrOpensTheStore() => Sandbox.Run(typeof(OnlineTests), nameof(FateBody));

    public static void FateBody() => WithServer(server =>
    {
        BootAndSignIn();
        CharacterData character = GameController.GetActiveWarband().characters[1];
        character.dead = true;
        HealButton button = new GameObject("HealButton").AddComponent<HealButton>();
        button.Init(HealType.RESURRECT, character, null);

        // A new account has no fate: the server answers 400 and the store opens.
        Game.Run("HealButton.TryHeal");
        Assert.True(character.dead);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<IAPPanel>());

        server.GiveFate(DDNA.Instance.UserID, 4);
        Game.Run("HealButton.TryHeal");
        Assert.False(character.dead);
        Assert.Equal(1, server.GetAccount(DDNA.Instance.UserID).Fate);
        Assert.Equal(1, PlayerPrefs.GetInt("fate"));
        Game.AssertNoException();
    });

    [Fact]
    public void ABattlesMatchReportIsPostedThenUpdatedWithItsResult() => Sandbox.Run(typeof(OnlineTests), nameof(MatchBody));

    public static void MatchBody() => WithServer(server =>
    {
        BootAndSignIn();
        GameController.Instance.Save();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.NotNull(GameController.GetActiveWarband().uri);

        // A battle against the AI: the opponent is reported at its start, the result at its end.
        BattleController battle = BattleTests.LoadBattle(ScenarioType.Skirmish, ScenarioTime.Middle);
        Game.Run("GameUI.ActionContinue");
        for (int turn = 0; turn < 200 && !battle.IsGameOver(); turn++)
        {
            Game.Run("LocalPlayer.EndTurn");
        }

        Record match = server.Matches.Values.Single();
        Assert.Equal(GameController.GetActiveWarband().GetId(), (int)match.Body["player_warband_id"]);
        Assert.Equal(-1, (int)match.Body["opponent_warband_id"]);
        Assert.Equal(battle.GetLocalPlayer().isWinner ? 1 : 0, (int)match.Body["data"]["result"]);
        // Sent reports are no longer pending when the game pauses.
        Engine.Pause(true);
        Assert.Equal("{\"requests\":[]}", File.ReadAllText(Application.persistentDataPath + "/match.json"));
        Game.AssertNoException();
    });

    [Fact]
    public void WithTheServerDownTheGameGoesOnOfflineAndKeepsItsMatchReports() => Sandbox.Run(typeof(OnlineTests), nameof(OfflineBody));

    public static void OfflineBody()
    {
        // A port nothing listens on.
        GameServer server = GameServer.Start();
        server.Stop();
        Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            BootAndSignIn();
            Assert.True(Game.SceneLoaded("menu"));
            Assert.Equal("", PlayerPrefs.GetString("token"));

            WarbandData warband = GameController.GetActiveWarband();
            warband.uri = "/warbands/3";
            Game.Run("GameController.Save");
            Assert.Equal("/warbands/3", SaveData.LoadWarbandData(0).uri);

            // A match report that cannot be sent stays pending and is saved when the game pauses.
            MordheimApi api = MordheimApi.Create();
            int index = api.ReportOpponent(3, 8, (err, text, args) => Assert.NotNull(err));
            api.UpdateMatch(index, new MatchData { result = 0 });
            // A warband without a server id reports no match, so it has no result to update.
            api.UpdateMatch(api.ReportOpponent(0, 8, null), new MatchData { result = 0 });
            Engine.RunUntilIdle(Host.IdleSeconds);
            Engine.Pause(true);
            MatchHistory pending = JsonUtility.FromJson<MatchHistory>(File.ReadAllText(Application.persistentDataPath + "/match.json"));
            Assert.Equal(8, pending.requests.Single().opponent_warband_id);
            Assert.Equal(0, pending.requests.Single().data.result);

            // Fate cannot be spent: an error dialog, and the warrior stays dead.
            CharacterData character = warband.characters[1];
            character.dead = true;
            HealButton button = new GameObject("HealButton").AddComponent<HealButton>();
            button.Init(HealType.RESURRECT, character, null);
            Game.Run("HealButton.TryHeal");
            Assert.True(character.dead);
            Assert.Equal(Localisation.GetString("t.fate.dialog.servererror"), UnityEngine.Object.FindObjectOfType<DialogBox>().message.text);
            Game.AssertNoException();
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }
}

/*
 * Plays the game through what follows a battle and checks the results screen, fate healing, the
 * rate request, the tutorial, match history, simulation and replay. Each [Fact] hands a static
 * body to Sandbox.Run, which invokes it by name in a fresh load context. Each body boots the game,
 * sets state through the game's static APIs and drives scenes with Game.Run and
 * Engine.RunUntilIdle. It then checks scenes, saved files and UI text. AfterBattle and OpenResults
 * build the shared results fixture and Shown reads the panel's messages; Simulate runs an AI
 * battle whose end state ReplayBody compares with the replay's through HitPoints.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// After the battle: the results screen, healing with fate, the rate request, match history and
/// replay, the tutorial battle and simulation.
/// </summary>
public class ResultsTests
{
    /// <summary>
    /// A saved warband whose last battle ended as BattleController.GameOver leaves it: the captain
    /// dead, a warrior injured, another warrior with xp, gold and an item.
    /// </summary>
    static WarbandData AfterBattle()
    {
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        WarbandData warband = GameController.GetActiveWarband();
        WarbandTemplateData template = warband.GetTemplate();
        // The indices used below (0 dead, 2 injured, 3 rewarded, and characters[1] as heir in
        // ResultsBody) rely on the new warband already holding one member at index 0 before these
        // three are appended.
        CharacterData heir = warband.AddCharacter(template.GenerateCharacter("captain"));
        CharacterData hurt = warband.AddCharacter(template.GenerateCharacter("warrior"));
        CharacterData lucky = warband.AddCharacter(template.GenerateCharacter("warrior"));
        // The save is taken before any outcome is applied, so the file holds the pre-battle
        // warband; the tests then read back what the results screen writes at its end.
        GameController.Instance.Save(true);

        ResultsPanel.ClearMessages();
        // One BattleResult per character, created in character order and seeded with that
        // character's xp, so result i belongs to characters[i].
        for (int i = 0; i < warband.characters.Count; i++)
        {
            ResultsPanel.CreateBattleResult(i).startingXP = warband.characters[i].xp;
        }
        // Each outcome is set on both the character and its result, as a finished battle leaves
        // them; hurt is characters[2] and lucky is characters[3].
        warband.characters[0].dead = true;
        ResultsPanel.GetBattleResult(0).dead = true;
        hurt.injury = 2;
        BattleResult injured = ResultsPanel.GetBattleResult(2);
        injured.injuries.Add("Hurt has a light leg wound.");
        injured.missBattles = 2;
        BattleResult found = ResultsPanel.GetBattleResult(3);
        found.xp = 3;
        found.xpAwards.Add("+1 xp (Survived bonus)");
        found.gold = 12;
        found.items.Add("human_sword_1");
        // lucky gains the same 3 xp as found.xp, so characters[3].xp is startingXP plus 3, the
        // value ResultsBody expects in the xp label.
        lucky.xp += 3;
        return warband;
    }

    /// <summary>The results screen, as BattleController.ReturnToMenu opens it.</summary>
    static ResultsPanel OpenResults()
    {
        MenuSystem.LoadMenuScreen("results", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("results"));
        Game.Run("ResultsPanel.Init");
        return Object.FindObjectOfType<ResultsPanel>();
    }

    [Fact]
    public void ResultsShowEachWarriorThenSaveTheWarbandWithoutTheDead() => Sandbox.Run(typeof(ResultsTests), nameof(ResultsBody));

    public static void ResultsBody()
    {
        Game.Boot();
        WarbandData warband = AfterBattle();
        // heir is the captain-template member at index 1; with index 0 dead it is the one expected
        // to become leader.
        CharacterData heir = warband.characters[1];

        // The dead come first; the captain's death makes the other leader captain.
        ResultsPanel panel = OpenResults();
        // The panel opens on result 0, the dead captain, with the heal button shown; each Skip
        // moves to the next result in index order.
        Assert.Equal(warband.characters[0].GetName(), panel.nameLabel.text);
        Assert.True(panel.healButton.gameObject.activeSelf);
        Game.Run("ResultsPanel.Skip");
        // The promotion has already happened once the panel leaves the dead captain, and the heal
        // button is hidden for a living warrior.
        Assert.True(heir.leader);
        Assert.Equal(heir.GetName(), panel.nameLabel.text);
        Assert.Contains(Localisation.GetString("t.results.msg.promotion"), Shown(panel));
        Assert.False(panel.healButton.gameObject.activeSelf);
        Game.Run("ResultsPanel.Skip");
        Assert.Contains("Hurt has a light leg wound.", Shown(panel));
        Game.Run("ResultsPanel.Skip");
        string shown = Shown(panel);
        Assert.Contains("+1 xp (Survived bonus)", shown);
        Assert.Contains("12", shown);
        Assert.Contains(Localisation.GetString("t.item.name.human_sword_1"), shown);
        // The xp label holds the total, startingXP plus the 3 gained, not the gain alone.
        Assert.Equal((warband.characters[3].xp).ToString(), panel.xpAmount.text);

        // At the end the dead are gone, hires are made anew, the warband is saved and shown.
        Game.Run("ResultsPanel.Skip");
        Assert.True(Game.SceneLoaded("warband"));
        WarbandData saved = SaveData.LoadWarbandData(GameController.GetPlayerData().activeSlot);
        // Four members minus the dead captain leave 3; heir has moved to index 0, and hurt has
        // moved to index 1 with its injury of 2 kept.
        Assert.Equal(3, saved.characters.Count);
        Assert.True(saved.characters[0].leader);
        Assert.Equal(2, saved.characters[1].injury);
        Assert.NotEmpty(saved.hires);
        Game.AssertNoException();
    }

    [Fact]
    public void FateResurrectsTheDeadCaptainWhoStaysInTheWarband() => Sandbox.Run(typeof(ResultsTests), nameof(HealBody));

    public static void HealBody()
    {
        // The game API is a local GameServer whose URL goes in GAME_API_URL; the finally block
        // stops it and clears the variable even when an assertion throws.
        GameServer server = GameServer.Start();
        System.Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            Game.Boot();
            Game.Run("StartPanel.Continue");
            WarbandData warband = AfterBattle();
            // Exactly 3 fate is granted, the price of resurrection, so the balance is expected to
            // be 0 afterward.
            server.GiveFate(DeltaDNA.DDNA.Instance.UserID, 3);
            ResultsPanel panel = OpenResults();

            // Resurrection costs 3 fate; the captain is shown healed and is no longer dead.
            Game.Run("HealButton.TryHeal");
            Assert.Equal(0, server.GetAccount(DeltaDNA.DDNA.Instance.UserID).Fate);
            Assert.Contains(Localisation.GetString("t.results.msg.healed"), Shown(panel));
            Assert.Equal(warband.characters[0].GetName(), panel.nameLabel.text);
            // Four Skips pass the four results, the healed captain's included, and end on the
            // save.
            for (int i = 0; i < 4; i++)
            {
                Game.Run("ResultsPanel.Skip");
            }
            WarbandData saved = SaveData.LoadWarbandData(GameController.GetPlayerData().activeSlot);
            // All 4 are kept since the captain is no longer dead, and no promotion happens, so
            // characters[1] stays without the leader flag.
            Assert.Equal(4, saved.characters.Count);
            Assert.True(saved.characters[0].leader);
            Assert.False(saved.characters[0].dead);
            Assert.False(saved.characters[1].leader);
            Game.AssertNoException();
        }
        finally
        {
            server.Stop();
            System.Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }

    [Fact]
    public void TheTutorialGoesThroughItsSectionsInOrder() => Sandbox.Run(typeof(ResultsTests), nameof(TutorialSectionsBody));

    public static void TutorialSectionsBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        TutorialManager.Instance.StartTutorial(true);
        // screens[i] is the scene expected for sections[i]; a battle section is completed without
        // Continue, so its entry goes unchecked.
        string[] screens = { "intro", "faction", "warband", "barfight", "hire", "warband", "roster", "campaign" };
        for (int i = 0; i < screens.Length; i++)
        {
            string section = TutorialManager.Instance.sections[i];
            if (section == "battle")
            {
                // The tutorial battle has a test of its own.
                TutorialManager.CompleteSection(section);
                continue;
            }
            Assert.True(TutorialManager.Continue());
            Engine.RunUntilIdle(Host.IdleSeconds);
            Assert.True(Game.SceneLoaded(screens[i]), section);
            TutorialManager.CompleteSection(section);
        }
        // Once these eight sections are completed, Continue is expected to report false.
        Assert.False(TutorialManager.Continue());
        Game.AssertNoException();
    }

    [Fact]
    public void TheRateRequestShowsAfterTheSetNumberOfWins() => Sandbox.Run(typeof(ResultsTests), nameof(RateBody));

    public static void RateBody()
    {
        Game.Boot();
        // Every log line is captured, since the rate dialog is checked only through its log
        // output.
        System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (condition, stackTrace, type) => log.Add(condition);

        // Each win counts; the boot scene's RateRequest asks on the next start once there are enough.
        for (int i = 0; i < 4; i++)
        {
            RateRequest.IncreaseWinCount();
        }
        // A fresh RateRequest acts as the boot scene's on the next start; with 4 wins it must not
        // ask.
        new GameObject("RateRequest").AddComponent<RateRequest>();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.DoesNotContain(log, line => line.StartsWith("rate dialog"));

        // The fifth win reaches the count, so the next RateRequest logs the dialog.
        RateRequest.IncreaseWinCount();
        new GameObject("RateRequest").AddComponent<RateRequest>();
        Engine.RunUntilIdle(Host.IdleSeconds);
        // Single also proves there is exactly one rate dialog line in all, so the first
        // RateRequest did not ask later either.
        Assert.Contains("rate dialog: " + Localisation.GetString("t.rate.dialog.title"), log.Single(line => line.StartsWith("rate dialog")));
        Game.AssertNoException();
    }

    [Fact]
    public void MatchHistoryListsTheRecordedMatchesAndDeletesOne() => Sandbox.Run(typeof(ResultsTests), nameof(HistoryBody));

    public static void HistoryBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        for (int i = 0; i < 2; i++)
        {
            // As BattleController records a battle's start.
            MatchRecorder.CreateNewRecord();
            // Seeds 1000 and 1001, with a 1 ms pause between saves, keep the two records apart;
            // the list is expected to show two items.
            MatchRecorder.SetSeed(1000 + i);
            MatchRecorder.AddPlayerData(GameController.GetActiveWarband());
            MatchRecorder.SetMissionData("map6", new MissionData());
            MatchRecorder.SaveRecord();
            System.Threading.Thread.Sleep(1);
        }

        Game.Run("MenuSystem.LoadMenuScreen options");
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        Game.Run("OptionsPanel.ViewMatchHistory");
        Assert.True(Game.SceneLoaded("history"));
        Game.Run("HistoryPanel.Init");
        HistoryItem[] items = Object.FindObjectsOfType<HistoryItem>();
        Assert.Equal(2, items.Length);

        string deleted = items[0].idLabel.text;
        items[0].Click();
        Game.Run("HistoryPanel.DeleteMatchHistory");
        HistoryItem item = Object.FindObjectsOfType<HistoryItem>().Single();
        Assert.NotEqual(deleted, item.idLabel.text);
        // The match folder must hold exactly one file, named by the remaining id plus .json, so
        // deletion removes the file itself.
        Assert.Equal(new[] { item.idLabel.text + ".json" }, System.IO.Directory.GetFiles(Application.persistentDataPath + "/match").Select(System.IO.Path.GetFileName));
        Game.AssertNoException();
    }

    [Fact]
    public void TheTutorialBattleOpensWithItsIntroAndScriptedFirstMoves() => Sandbox.Run(typeof(ResultsTests), nameof(TutorialBattleBody));

    public static void TutorialBattleBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        TutorialManager.Instance.StartTutorial(true);
        // With these three sections completed, Continue opens the tutorial battle in the barfight
        // scene.
        foreach (string section in new[] { "intro", "faction", "camp1" })
        {
            TutorialManager.CompleteSection(section);
        }
        Assert.True(TutorialManager.Continue());
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("barfight"));
        BattleController battle = Object.FindObjectOfType<BattleController>();
        // Player 1 is the scripted TutorialPlayer and the local player is a LocalPlayer, whose
        // actions the test calls directly.
        Assert.IsType<TutorialPlayer>(battle.GetPlayer(1));
        LocalPlayer local = (LocalPlayer)battle.GetLocalPlayer();

        // The intro: the narrative, then the guide, the player and the enemy speak in turn.
        GameObject.FindGameObjectWithTag("Narrative").GetComponent<TutorialText>().OnClick();
        Engine.RunUntilIdle(Host.IdleSeconds);
        CharacterDialog npc = GameObject.Find("TutorialNPCDialog").GetComponent<CharacterDialog>();
        CharacterDialog player = GameObject.Find("TutorialPlayerDialog").GetComponent<CharacterDialog>();
        // Five clicks in this order; the battle stays in Intro before each, and only the last
        // moves it to Playing.
        foreach (CharacterDialog dialog in new[] { npc, player, npc, player, npc })
        {
            Assert.Equal(GameState.Intro, battle.GetState());
            dialog.OnClick();
            Engine.RunUntilIdle(Host.IdleSeconds);
        }

        // The enemy's scripted move and shot, then the guide shows the player where to walk.
        Assert.Equal(GameState.Playing, battle.GetState());
        // After the intro the enemy's first warrior stands at (-1, 0, -1) and the local player is
        // active.
        Assert.Equal(new Vector3(-1f, 0f, -1f), battle.GetPlayer(1).characters[0].position);
        Assert.Same(local, battle.GetRuleset().ActivePlayer);
        npc.OnClick();
        Engine.RunUntilIdle(Host.IdleSeconds);
        // Pick is given no collider and only a point, and MoveAction is expected to bring the
        // local warrior to that point.
        local.Pick(null, new Vector3(-5f, 0f, 3f));
        Engine.RunUntilIdle(Host.IdleSeconds);
        local.MoveAction();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Equal(new Vector3(-5f, 0f, 3f), local.characters[0].position);
        // Miss is the result text left by the enemy's scripted shot.
        Assert.Equal("Miss", Object.FindObjectOfType<InfoDisplay>().resultText.text);

        // The guide's knife takes the thrower down; the enemy captain waits, the player's charge hits her.
        Player enemy = battle.GetPlayer(1);
        npc.OnClick();
        // RangeAction is called twice before the engine runs; afterward enemy characters[1], the
        // thrower, must be out of action.
        local.RangeAction();
        local.RangeAction();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(enemy.characters[1].isOutOfAction());
        npc.OnClick();
        // Pick is given the enemy captain's collider and position as the charge target.
        local.Pick(enemy.characters[0].GetComponent<Collider>(), enemy.characters[0].position);
        Engine.RunUntilIdle(Host.IdleSeconds);
        local.AttackAction();
        Engine.RunUntilIdle(Host.IdleSeconds);

        // The guide's turn ends, the enemy captain routs; the guide's last line leads to the next section.
        local.EndTurn();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(battle.IsGameOver());
        // The battle is over, but the scene stays on barfight until the guide's last line is
        // clicked.
        Assert.True(Game.SceneLoaded("barfight"));
        Assert.Contains("Well fought", Host.Screen());
        npc.OnClick();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("hire"));
        Assert.Equal("battle", TutorialManager.CurrentProgress());
        Game.AssertNoException();
    }

    /// <summary>
    /// An AI-against-AI battle on the first campaign map, as the battle prefab's inspector flag starts it;
    /// runs until it is over.
    /// </summary>
    static void Simulate()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        Scenario.Init(null);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Scenario.Create(new MissionData { locationId = 1, scenarioType = ScenarioType.Skirmish, time = ScenarioTime.Start });
        ((GameObject)Resources.Load("BattleController")).GetComponent<BattleController>().simulate = true;
        LevelManager.LoadMap(Scenario.Instance.map);
        BattleController battle = null;
        // Steps frame by frame, picking up the BattleController once the map has made it, until
        // the battle is over or 100000 frames pass.
        for (int frame = 0; frame < 100000 && !(battle != null && battle.IsGameOver()); frame++)
        {
            Engine.Step();
            battle = battle ?? Object.FindObjectOfType<BattleController>();
        }
        Assert.True(battle.IsGameOver());
    }

    [Fact]
    public void ASimulatedBattleIsRecordedAndTheMapReloaded() => Sandbox.Run(typeof(ResultsTests), nameof(SimulateBody));

    public static void SimulateBody()
    {
        int loads = 0;
        // The handler is added before Simulate so the first map6 load is counted too.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loads += scene.name == "map6" ? 1 : 0;
        Simulate();
        MatchRecord record = MatchRecorder.GetRecords().Single();
        Assert.Equal(2, record.warbands.Count);
        Assert.NotEmpty(record.events);

        // Once over, the map is loaded again for the next simulated battle.
        Engine.RunUntilIdle(5f);
        // Two loads: the one Simulate starts and the reload after the battle ends.
        Assert.Equal(2, loads);
        Game.AssertNoException();
    }

    [Fact]
    public void ARecordedBattleIsReplayedFromTheHistory() => Sandbox.Run(typeof(ResultsTests), nameof(ReplayBody));

    public static void ReplayBody()
    {
        Simulate();
        BattleController simulated = Object.FindObjectOfType<BattleController>();
        // The simulated battle's end state, per side and per warrior, is kept before the replay's
        // scene replaces it.
        int[][] hitPoints = HitPoints(simulated);
        MatchRecord record = MatchRecorder.GetRecords().Single();
        ((GameObject)Resources.Load("BattleController")).GetComponent<BattleController>().simulate = false;
        MenuSystem.LoadMenuScreen("history", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("HistoryPanel.Init");
        Object.FindObjectOfType<HistoryItem>().Click();
        Object.FindObjectOfType<HistoryPanel>().PlayMatchHistory();

        // Both sides are the recorded warbands, which play every recorded action in turn.
        HistoricPlayer replayed = null;
        // Runs until the HistoricPlayer exists and has played all its queued events, at most
        // 100000 frames.
        for (int frame = 0; frame < 100000 && (replayed == null || replayed.events.Count > 0); frame++)
        {
            Engine.Step();
            replayed = replayed ?? Object.FindObjectOfType<HistoricPlayer>();
        }
        BattleController battle = Object.FindObjectOfType<BattleController>();
        // Both players carry the recorded warbands' names, in recorded order.
        Assert.Equal(record.warbands.Select(w => w.name), Enumerable.Range(0, 2).Select(i => battle.GetPlayer(i).warbandData.name));
        Assert.IsType<HistoricPlayer>(battle.GetPlayer(1));
        Assert.Empty(replayed.events);
        Assert.Equal(record.seed, GameController.GetRNG().Seed);
        // With the recorded seed every roll comes out as recorded, so each warrior is left as the
        // recorded battle left him. No end of turn is recorded, so the replay stops at the last
        // recorded action where the recorded side ended its turn unasked.
        for (int frame = 0; frame < 10000 && !battle.IsGameOver(); frame++)
        {
            Engine.Step();
        }
        // xunit compares the nested arrays element by element, so each warrior on each side must
        // match, in order.
        Assert.Equal(hitPoints, HitPoints(battle));

        // The next campaign battle is played by the local player again.
        battle = BattleTests.LoadBattle(ScenarioType.Skirmish, ScenarioTime.Start);
        Assert.IsType<LocalPlayer>(battle.GetPlayer(0));
        Game.AssertNoException();
    }

    static int[][] HitPoints(BattleController battle)
    {
        // Side 0 then side 1, each holding its warriors' HitPoints in the order of that side's
        // characters, so a comparison is order-sensitive.
        return Enumerable.Range(0, 2).Select(i => battle.GetPlayer(i).characters.Select(c => c.HitPoints).ToArray()).ToArray();
    }

    /// <summary>The messages the results panel shows.</summary>
    static string Shown(ResultsPanel panel)
    {
        // GetComponentsInChildren without includeInactive reads only active Text components, so
        // hidden messages are left out; the texts are joined with newlines for substring checks.
        return string.Join("\n", panel.group.GetComponentsInChildren<Text>().Select(t => t.text));
    }
}

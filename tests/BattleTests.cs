using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Campaign and battle: pick a mission, fight it against the AI through the local player's actions, to
/// the results screen.
/// </summary>
public class BattleTests
{
    /// <summary>
    /// Boots with a Reikland warband (a captain and a marksman) and starts a battle of that scenario
    /// through GameController.LoadGame, as the campaign does, up to play, with the enemy held off and
    /// the map's loot taken away (the AI would go for it); returns its controller.
    /// </summary>
    public static BattleController StartBattle(ScenarioType type)
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        Engine.RunUntilIdle(Host.IdleSeconds);
        WarbandData warband = GameController.GetActiveWarband();
        warband.characters.Add(warband.GetTemplate().GenerateCharacter("marksman"));
        BattleController battle = LoadBattle(type, ScenarioTime.Middle);
        HoldOff(battle);
        foreach (GameObject loot in GameObject.FindGameObjectsWithTag("Pickup"))
        {
            loot.SetActive(false);
        }
        Game.Run("GameUI.ActionContinue");
        return battle;
    }

    /// <summary>
    /// Starts a battle of that scenario on the first campaign map with the active warband, through
    /// GameController.LoadGame as the campaign does, up to its intro; returns its controller.
    /// </summary>
    public static BattleController LoadBattle(ScenarioType type, ScenarioTime time)
    {
        Scenario.Init(null);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Scenario.Create(new MissionData { locationId = 1, scenarioType = type, time = time });
        GameController.Instance.LoadGame();
        Engine.RunUntilIdle(Host.IdleSeconds);
        return Object.FindObjectOfType<BattleController>();
    }

    /// <summary>
    /// Places the enemy 40 units off the local warband, toward its own side: beyond a move and the
    /// longest shot (30), so whoever goes first, the enemy's turns are moves toward the warband.
    /// </summary>
    public static void HoldOff(BattleController battle)
    {
        Player ai = battle.GetPlayer(1);
        Vector3 captain = battle.GetLocalPlayer().characters[0].position;
        for (int j = 0; j < ai.characters.Count; j++)
        {
            ai.characters[j].position = captain + (ai.spawn.transform.position - captain).normalized * 40f + Vector3.right * j * 2f;
        }
    }

    static Character Nearest(Character character, Character[] others)
    {
        Character nearest = null;
        foreach (Character other in others)
        {
            if (!other.isOutOfAction() && (nearest == null || Vector3.Distance(character.position, other.position) < Vector3.Distance(character.position, nearest.position)))
            {
                nearest = other;
            }
        }
        return nearest;
    }

    static RadialButton Button(RadialActions action)
    {
        return System.Array.Find(Object.FindObjectsOfType<RadialButton>(), b => b.Action == action && b.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AWarriorWalkingOverAWyrdstonePicksItUpAsAShard() => Sandbox.Run(typeof(BattleTests), nameof(WyrdstoneBody));

    public static void WyrdstoneBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        Engine.RunUntilIdle(Host.IdleSeconds);
        BattleController battle = LoadBattle(ScenarioType.WyrdstoneHunt, ScenarioTime.Middle);

        // The captain starts a step off one of the hunt's wyrdstones (the other loot taken away) and walks onto it.
        GameObject[] loot = GameObject.FindGameObjectsWithTag("Pickup");
        GameObject stone = System.Array.Find(loot, l => l.name.StartsWith("wyrdstone"));
        System.Array.ForEach(loot, l => l.SetActive(l == stone));
        LocalPlayer local = (LocalPlayer)battle.GetLocalPlayer();
        Character captain = local.characters[0];
        captain.position = stone.transform.position + Vector3.right * 2f;
        HoldOff(battle);
        Game.Run("GameUI.ActionContinue");
        for (int i = 0; i < 20 && !local.ActivePlayer; i++)
        {
            Engine.RunUntilIdle(Host.IdleSeconds);
        }
        // A rooftop over the stone, with no path up to it, picked after the stone, offers no move.
        local.Pick(null, stone.transform.position);
        Engine.RunUntilIdle(Host.IdleSeconds);
        local.Pick(null, stone.transform.position + Vector3.up * 5f);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Null(Button(RadialActions.Move));
        local.Pick(null, stone.transform.position);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Button(RadialActions.Move).GetComponent<Button>().onClick.Invoke();
        // Sent on to the stone again before he gets there, he ends the walk with nothing left running.
        Engine.Step();
        Engine.Step();
        captain.Move(stone.transform.position);
        Assert.True(Engine.RunUntilIdle(Host.IdleSeconds));
        Assert.False(stone.activeSelf);
        Assert.Equal(1, Scenario.Instance.GetShards(captain));
        Game.AssertNoException();
    }

    [Fact]
    public void AMissionIsFoughtToTheResultsScreen() => Sandbox.Run(typeof(BattleTests), nameof(WholeBattleBody));

    public static void WholeBattleBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        Engine.RunUntilIdle(Host.IdleSeconds);
        MenuSystem.LoadMenuScreen("campaign");
        Engine.RunUntilIdle(Host.IdleSeconds);
        new GameObject("DioramaCamera").AddComponent<DioramaCamera>().gameObject.tag = "DioramaCamera";
        Game.Run("CampaignPanel.Init");

        // The hub's tabs: news, leaderboards, then back to the missions.
        CampaignPanel campaign = Object.FindObjectOfType<CampaignPanel>();
        campaign.selectButtons[1].GetComponent<Button>().onClick.Invoke();
        Assert.True(campaign.newsPanel.activeSelf);
        campaign.selectButtons[2].GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(campaign.leaderboardPanel.gameObject.activeSelf);
        campaign.selectButtons[0].GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);

        MissionPanel missions = Object.FindObjectOfType<MissionPanel>();
        Assert.Equal(CampaignPanel.MISSION_COUNT, missions.GetButtons().Count);
        missions.GetButtons()[0].GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(missions.selectedMission);

        Game.Run("CampaignPanel.LoadMission");
        Assert.True(Game.SceneLoaded(Scenario.Instance.map));
        BattleController battle = Object.FindObjectOfType<BattleController>();
        Assert.Equal(GameState.Intro, battle.GetState());

        Game.Run("GameUI.ActionContinue");
        Game.Run("GameUI.OpenSettings");
        Assert.NotNull(Object.FindObjectOfType<SettingsPanel>());
        LocalPlayer local = (LocalPlayer)battle.GetLocalPlayer();
        Ruleset ruleset = battle.GetRuleset();
        for (int turn = 0; turn < 200 && battle.GetState() != GameState.GameOver; turn++)
        {
            Game.AssertNoException();
            if (ruleset.ActivePlayer != local)
            {
                Engine.RunUntilIdle(Host.IdleSeconds);
                continue;
            }
            // The player picks the nearest enemy and takes the radial menu's attack (or charge), else its move.
            for (int action = 0; action < 3 && local.ActivePlayer; action++)
            {
                Character enemy = Nearest(local.ActiveCharacter, local.GetOpponents());
                // An enemy not yet spotted cannot be picked: the player picks the ground short of it.
                Vector3 toward = enemy.position + (local.ActiveCharacter.position - enemy.position).normalized * 1.5f;
                bool visible = enemy.hiddenState == HiddenState.Visible;
                local.Pick(visible ? enemy.GetComponent<CapsuleCollider>() : null, visible ? enemy.position : toward);
                Engine.RunUntilIdle(Host.IdleSeconds);
                RadialButton button = Button(RadialActions.Attack) ?? Button(RadialActions.Move);
                if (button == null)
                {
                    break;
                }
                button.GetComponent<Button>().onClick.Invoke();
                Engine.RunUntilIdle(Host.IdleSeconds);
            }
            if (local.ActivePlayer)
            {
                Game.Run("LocalPlayer.EndTurn");
            }
        }
        Assert.Equal(GameState.GameOver, battle.GetState());

        // The result overlay names the outcome; its Continue button leads to the results screen.
        GameResultDisplay result = Object.FindObjectOfType<GameResultDisplay>();
        Assert.Contains(result.resultText.text, Host.Screen());
        Assert.True(result.continueButton.activeSelf);
        Game.Run("GameResultDisplay.Continue");
        Assert.True(Game.SceneLoaded("results"));
        Assert.False(GameController.InMatch());

        // Back at the hub with no mission chosen the map name is empty: no bundle holds that map, so its
        // load fails and the loading screen stays.
        Scenario.Init(null);
        GameController.Instance.LoadGame();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("loading"));
        Game.AssertNoException();
    }
}

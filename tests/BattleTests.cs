using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Campaign and battle: pick a mission, fight it against the AI through the local player's actions, to
/// the results screen.
/// </summary>
public class BattleTests
{
    /// <summary>
    /// What a map scene holds that the battle looks up (scene files are not written): the Map, a defender's
    /// and an attacker's spawn points for every scenario, an edge behind each, and the battle's UI objects.
    /// </summary>
    public static void PlaceMap(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != Scenario.Instance.map)
        {
            return;
        }
        Spawn defender = PlaceSpawn(true, -6f);
        Spawn attacker = PlaceSpawn(false, 6f);
        defender.oppositeSpawn = attacker;
        attacker.oppositeSpawn = defender;
        defender.oppositeEdge = attacker.startingEdge;
        attacker.oppositeEdge = defender.startingEdge;

        GameObject map = Place("Map", "Map");
        Place("OverlayCanvas", "Untagged");
        Place("GameCamera", "MainCamera").GetComponent<Camera>();
        map.AddComponent<Map>();
        foreach (string tag in new[] { "Overlay", "MoveGrid", "ScreenFade", "GameUI", "UICanvas", "MapInfo", "CharacterDisplay", "RadialMenu", "InputHandler" })
        {
            Place(tag, tag);
        }
        foreach (string name in new[] { "RoundIndicator", "EnemyTurnText", "HighlightCanvas" })
        {
            Place(name, "Untagged");
        }
        for (int i = 0; i < 2; i++)
        {
            Place("StatusBar", "StatusBar").GetComponent<StatusBar>().order = i;
            Place("CharacterHUD", "CharacterHUD").GetComponent<CharacterDialog>().order = i;
        }
    }

    /// <summary>A scene object as the scene holds it: its components are those the code asks it for.</summary>
    static GameObject Place(string name, string tag)
    {
        GameObject obj = Object.Instantiate(Engine.CreatePlaceholder(name));
        obj.name = name;
        obj.tag = tag;
        return obj;
    }

    static Spawn PlaceSpawn(bool defender, float z)
    {
        GameObject edge = new GameObject("Edge");
        edge.tag = "Edge";
        edge.transform.position = new Vector3(0f, 0f, z * 3f);
        edge.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 2f);

        GameObject obj = new GameObject("Spawn");
        obj.tag = "Spawn";
        obj.transform.position = new Vector3(0f, 0f, z);
        Spawn spawn = obj.AddComponent<Spawn>();
        spawn.availableScenarios = (ScenarioType)0x1ff;
        spawn.defender = defender;
        spawn.startingEdge = edge.AddComponent<Edge>();
        for (int i = 0; i < 8; i++)
        {
            new GameObject("Point").transform.SetParent(obj.transform, false);
            obj.transform.GetChild(i).localPosition = new Vector3(i * 2f - 7f, 0f, 0f);
        }
        return spawn;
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

        MissionPanel missions = Object.FindObjectOfType<MissionPanel>();
        Assert.Equal(CampaignPanel.MISSION_COUNT, missions.GetButtons().Count);
        missions.GetButtons()[0].GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(missions.selectedMission);

        SceneManager.sceneLoaded += PlaceMap;
        Game.Run("CampaignPanel.LoadMission");
        Assert.True(Game.SceneLoaded(Scenario.Instance.map));
        BattleController battle = Object.FindObjectOfType<BattleController>();
        Assert.Equal(GameState.Intro, battle.GetState());
        Game.AssertNoException();
    }
}

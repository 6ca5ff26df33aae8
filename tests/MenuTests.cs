using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Menus: navigation and back through MenuSystem and LevelManager, a menu scene's MenuScreen starting
/// its panel, the main menu, and the loading screen.
/// </summary>
public class MenuTests
{
    [Fact]
    public void MenuButtonsLoadScreensAndGoBack() => Sandbox.Run(typeof(MenuTests), nameof(NavigationBody));

    public static void NavigationBody()
    {
        Game.Boot();
        List<string> loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);

        // The options screen shares the start screen's diorama, so it is added on top of it.
        MenuButton options = new GameObject("OptionsButton").AddComponent<MenuButton>();
        options.Screen = "options";
        options.OnClick();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("options"));
        Assert.False(Game.SceneLoaded("start"));
        Assert.DoesNotContain("loading", loaded);

        Game.Run("MenuButton.Back");
        Assert.True(Game.SceneLoaded("start"));
        Assert.False(Game.SceneLoaded("options"));

        // Another diorama goes through the loading scene.
        MenuSystem.LoadMenuScreen("campaign");
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Equal(new[] { "options", "start", "loading", "town_crier_diorama", "campaign" }, loaded);
        Assert.Equal(1f, LevelManager.progress);

        // MainMenu saves, clears the back stack and opens the main menu.
        GameController.Instance.LoadSave();
        File.Delete(Application.persistentDataPath + "/playerData.json");
        Game.Run("MenuButton.MainMenu");
        Assert.True(Game.SceneLoaded("menu"));
        Assert.False(Game.SceneLoaded("campaign"));
        Assert.True(File.Exists(Application.persistentDataPath + "/playerData.json"));

        // A menu loaded with no diorama named goes on the one shown, and takes every menu scene open
        // with it; the intro reached without the tutorial's fade shows its first screen.
        SceneManager.LoadScene("credits", LoadSceneMode.Additive);
        Engine.Step();
        Game.Run("LevelManager.LoadMenu intro");
        Assert.True(Game.SceneLoaded("intro"));
        Assert.False(Game.SceneLoaded("menu") || Game.SceneLoaded("credits"));
        Game.Run("IntroPanel.Init");
        Assert.True(Object.FindObjectOfType<IntroPanel>().textItems[0].buttonImage.enabled);
        Game.AssertNoException();
    }

    [Fact]
    public void MenuScreenStartsTheMainMenuAndNewGameStartsTheTutorial() => Sandbox.Run(typeof(MenuTests), nameof(MainMenuBody));

    public static void MainMenuBody()
    {
        Game.Boot();

        // The menu scene's objects: the two background textures and the screen with its panel.
        new GameObject("TextureBack").AddComponent<CandleFlicker>();
        new GameObject("TextureCenter").AddComponent<CandleFlicker>();
        MenuScreen screen = new GameObject("MenuScreen").AddComponent<MenuScreen>();
        MainMenuPanel panel = new GameObject("MainMenuPanel").AddComponent<MainMenuPanel>();
        screen.panel = panel;
        Engine.RunUntilIdle(Host.IdleSeconds);

        // No save yet: New is offered, Continue and Load are not.
        Assert.NotNull(GameController.GetPlayerData());
        Assert.True(panel.newButton.gameObject.activeSelf);
        Assert.False(panel.loadButton.gameObject.activeSelf);
        Assert.False(panel.continueButton.gameObject.activeSelf);

        Game.Run("MainMenuPanel.NewGame");
        Assert.True(GameController.GetPlayerData().tutorialStarted);
        Assert.True(Game.SceneLoaded("intro"));

        // The intro takes over from the tutorial's fade (its prefab is no scene object) and clears it.
        Assert.NotNull(GameObject.FindGameObjectWithTag("FadeCanvas"));
        Game.Run("IntroPanel.Init");
        Assert.Null(GameObject.FindGameObjectWithTag("FadeCanvas"));
        Game.AssertNoException();
    }

    [Fact]
    public void LoadingHintShowsALocalisedHintAfterTwoSeconds() => Sandbox.Run(typeof(MenuTests), nameof(LoadingHintBody));

    public static void LoadingHintBody()
    {
        Game.Boot();
        LoadingHint hint = new GameObject("LoadingHint").AddComponent<LoadingHint>();
        Engine.Step();
        Engine.Step();
        Assert.False(hint.label.gameObject.activeSelf);

        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(hint.label.gameObject.activeSelf);
        Assert.False(string.IsNullOrEmpty(hint.label.text));
        Assert.DoesNotContain("t.hint", hint.label.text);
        Game.AssertNoException();
    }
}

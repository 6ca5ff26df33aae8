/*
 * Boots the game and checks the start path: shipped data loaded through the asset loader into the
 * start scene, then what StartPanel.Continue does on a first run, with a saved warband, and with a
 * corrupt save. Each body runs in Sandbox, which gives it its own persistentDataPath, so files
 * written there before or after Game.Boot shape what the boot and Continue find.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

/// <summary>
/// The start: the boot from the first scene through the asset loader on shipped data to the start
/// menu, and the start screen's Continue.
/// </summary>
public class StartTests
{
    [Fact]
    public void BootLoadsTheDataAndOpensTheStartMenu() => Sandbox.Run(typeof(StartTests), nameof(BootBody));

    public static void BootBody()
    {
        // The first scene's logos lead through the asset loader, which takes the local bundles, to init;
        // a saved version file that can't be read counts as version 0.
        File.WriteAllText(Application.persistentDataPath + "/bundleData.json", "{\"version\":");
        Game.Boot();
        Assert.Equal(1, Loader.GetBundleVersion());
        Assert.True(File.Exists(Application.persistentDataPath + "/bundleData.json"));
        // The loader is gone once boot has reached the start menu.
        Assert.Null(Loader.Instance);

        Assert.Contains(Equipment.GetItemManifest().entries, entry => entry.name == "human_sword_1");
        Assert.Equal("captain", WarbandTemplate.Instance.GetWarbandTemplate(WarbandType.Middenheim).GetWarriorTemplate("captain").id);
        // A non-empty error title shows the localisation table loaded.
        Assert.NotEqual("", Localisation.GetString("t.dialog.title.error"));
        Assert.True(Game.SceneLoaded("start"));
        Assert.True(Game.SceneLoaded("road_to_mordheim_diorama"));
        Game.AssertNoException();
    }

    [Fact]
    public void ContinueOnAFirstRunStartsTheTutorial() => Sandbox.Run(typeof(StartTests), nameof(FirstRunBody));

    public static void FirstRunBody()
    {
        Game.Boot();
        Game.Run("StartPanel.Continue");

        // A first Continue marks the tutorial as started, saves player data and opens intro,
        // signed in to the platform.
        Assert.True(GameController.GetPlayerData().tutorialStarted);
        Assert.True(File.Exists(Application.persistentDataPath + "/playerData.json"));
        Assert.True(Game.SceneLoaded("intro"));
        Assert.True(Social.localUser.authenticated);

        // Once signed in, unlocks and increments reach the platform, increments as a share of the
        // achievement's amount.
        AchievementManager.UnlockAchievement("brawler");
        AchievementManager.IncrementAchievement("vanquisher");
        IAchievement[] reported = null;
        Social.LoadAchievements(list => reported = list);
        Assert.Equal(100.0, Array.Find(reported, a => a.id == "brawler").percentCompleted);
        // One increment reporting 10 percent means it counts as a tenth of vanquisher's amount; an
        // unlock reports 100.
        Assert.Equal(10.0, Array.Find(reported, a => a.id == "vanquisher").percentCompleted);
        Game.AssertNoException();
    }

    [Fact]
    public void ContinueWithASavedWarbandOpensTheMainMenu() => Sandbox.Run(typeof(StartTests), nameof(SecondRunBody));

    public static void SecondRunBody()
    {
        Game.Boot();
        // Player data and a slot 0 warband saved before Continue make this a returning player.
        SaveData.SavePlayerData(PlayerData.Create());
        SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));

        Game.Run("StartPanel.Continue");

        Assert.False(GameController.GetPlayerData().tutorialStarted);
        Assert.Equal("reikland", GameController.GetActiveWarband().type);
        Assert.True(Game.SceneLoaded("menu"));
        Game.AssertNoException();
    }

    [Fact]
    public void ACorruptSaveShowsItsDialogBeforeContinuing() => Sandbox.Run(typeof(StartTests), nameof(CorruptSaveBody));

    public static void CorruptSaveBody()
    {
        Game.Boot();
        // Slot 2 gets a warband file with a crc the check is expected to reject.
        File.WriteAllText(Application.persistentDataPath + "/warband2.json", "{\"name\":\"x\",\"crc\":\"0\"}");

        Game.Run("StartPanel.Continue");

        DialogBox dialog = UnityEngine.Object.FindObjectOfType<DialogBox>();
        Assert.Equal("Slot 2 is corrupted\n The data has been deleted", dialog.message.text);
        // Continue waits on the dialog and opens neither menu nor intro yet.
        Assert.False(Game.SceneLoaded("menu") || Game.SceneLoaded("intro"));

        // Closing the dialog lets Continue go on to the menu and removes the dialog.
        dialog.Close();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("menu"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<DialogBox>());
    }
}

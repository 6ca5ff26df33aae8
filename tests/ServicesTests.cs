/*
 * Checks the services that start with the game and follow its pause, resume and quit, plus the
 * developer tools as they behave on the prod build. Each body boots inside Sandbox.Run and reads
 * the state the services recorded: DDNA.Instance.Events, FB.Activations,
 * NotificationManager.Scheduled, or files under Application.persistentDataPath.
 */
using System.Collections.Generic;
using System.IO;
using Assets.SimpleAndroidNotifications;
using DeltaDNA;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The background services (analytics, Facebook, the return reminder, saving on pause and quit)
/// and the developer tools.
/// </summary>
public class ServicesTests
{
    [Fact]
    public void BootStartsAnalyticsAndFacebookOnProd() => Sandbox.Run(typeof(ServicesTests), nameof(AnalyticsBody));

    public static void AnalyticsBody()
    {
        Game.Boot();

        Assert.True(DDNA.Instance.HasStarted);
        // On prod, analytics uses the live environment key.
        Assert.Equal(deltaDNA.LIVE_ENVIRONMENT_KEY, DDNA.Instance.EnvironmentKey);
        Assert.Equal("1.2.2", DDNA.Instance.ClientVersion);
        Assert.Equal(1, FB.Activations);

        // Metrics.Progress records an "initialLoadProgress" event, with the step as a parameter
        // set to true. It is read as the last event recorded.
        Metrics.Progress("assetBundleLoaded");
        Dictionary<string, object> recorded = DDNA.Instance.Events[DDNA.Instance.Events.Count - 1];
        Assert.Equal("initialLoadProgress", recorded["eventName"]);
        Assert.Equal(true, ((Dictionary<string, object>)recorded["eventParams"])["assetBundleLoaded"]);
        Game.AssertNoException();
    }

    [Fact]
    public void PauseSavesAndSchedulesTheReminderResumeCancelsIt() => Sandbox.Run(typeof(ServicesTests), nameof(PauseBody));

    public static void PauseBody()
    {
        Game.Boot();
        SaveData.SavePlayerData(PlayerData.Create());
        SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));
        GameController.Instance.LoadSave();
        // Changed after loading and never saved, so the files hold these values only if pausing
        // saves.
        GameController.GetActiveWarband().gold = 777;
        GameController.GetPlayerData().MarkHintSeen("cover");

        Engine.Pause(true);
        // Pausing schedules exactly one reminder.
        NotificationManager.Notification reminder = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal(Localisation.GetString("t.notify.title"), reminder.Title);
        Assert.NotEqual("", reminder.Message);
        Assert.Equal(777, SaveData.LoadWarbandData(0).gold);
        Assert.Contains("cover", SaveData.LoadPlayerData().hints);
        Assert.True(File.Exists(Application.persistentDataPath + "/match.json"));

        Engine.Pause(false);
        // Resuming cancels it.
        Assert.Empty(NotificationManager.Scheduled);

        // Quitting outside the editor keeps only the match records and the settings.
        PlayerPrefs.SetString("lang", "fr");
        Engine.Quit();
        // Quitting writes the prefs to playerprefs.json, including the language just set.
        Assert.Contains("\"fr\"", File.ReadAllText(Application.persistentDataPath + "/playerprefs.json"));
        Game.AssertNoException();
    }

    [Fact]
    public void DeveloperToolsOnProd() => Sandbox.Run(typeof(ServicesTests), nameof(DeveloperToolsBody));

    public static void DeveloperToolsBody()
    {
        Game.Boot();

        // The item export, placed in a scene, writes every item of the manifest.
        new GameObject("ItemInfoExporter").AddComponent<ItemInfoExporter>();
        // The exporter runs when the scene updates, so the engine runs until it has written the
        // file.
        Engine.RunUntilIdle(Host.IdleSeconds);
        string info = File.ReadAllText(Application.persistentDataPath + "/item_info.txt");
        Assert.Contains("Name: " + Localisation.GetString("t.item.name.human.sword.1") + "\n", info);
        // Splitting on "Name: " gives one more piece than there are entries, which is why 1 is
        // subtracted.
        Assert.Equal(Equipment.GetItemManifest().entries.Count, info.Split("Name: ").Length - 1);

        // The version shows no channel on prod, and the FPS overlay is not made there.
        GameObject version = new GameObject("Version");
        Text text = version.AddComponent<Text>();
        version.AddComponent<VersionText>();
        Engine.Step();
        Assert.Equal("v1.2.2", text.text);
        // On prod, asking for the FPS overlay creates no canvas.
        HUDFPS.ShowFPS();
        Assert.Null(GameObject.Find("FPSCanvas(Clone)"));

        // The debug panel hides itself.
        DebugPanel debug = new GameObject("DebugPanel").AddComponent<DebugPanel>();
        Game.Run("DebugPanel.Toggle");
        Assert.False(debug.gameObject.activeSelf);
        Game.AssertNoException();
    }
}

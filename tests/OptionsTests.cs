/*
 * Drives the menu screens the way their buttons do, mostly through Game.Run with a "Type.Method
 * argument" string. It then checks what the screens show and what they store in SaveData,
 * PlayerPrefs, analytics events and achievement progress. OpenOptions saves a player and a warband
 * before loading the options screen, because the panel's Init reads them. It also creates a camera
 * tagged MainCamera between the load and Init. The Progress helper reads achievement percentages
 * back through Social.LoadAchievements. Each body ends with Game.AssertNoException.
 */
using System;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The options screen and what it opens: settings, language, cheats, credits, achievements, hints,
/// help and release notes.
/// </summary>
public class OptionsTests
{
    /// <summary>
    /// A saved warband, the options screen with the diorama's camera, and the panel's Init.
    /// </summary>
    static OptionsPanel OpenOptions()
    {
        Game.Boot();
        // A player and a starting warband are saved first so the screen opens with a warband.
        // KeptPlayerBody covers the case without one.
        SaveData.SavePlayerData(PlayerData.Create());
        SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));
        Game.Run("MenuSystem.LoadMenuScreen options");
        // Created before Init so the panel finds a camera tagged MainCamera.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        Game.Run("OptionsPanel.Init");
        return UnityEngine.Object.FindObjectOfType<OptionsPanel>();
    }

    [Fact]
    public void OptionsBackSavesTheToggles() => Sandbox.Run(typeof(OptionsTests), nameof(OptionsBody));

    public static void OptionsBody()
    {
        OptionsPanel panel = OpenOptions();

        // Neither admin nor editor, on prod: no cheats, reset or match history.
        Assert.False(panel.cheatsButton.activeSelf);
        Assert.False(panel.resetButton.activeSelf);
        Assert.False(panel.historyButton.activeSelf);
        Assert.True(panel.showTutorialToggle.isOn);

        // The toggles only change state in memory here. They are checked through a fresh
        // LoadPlayerData after Back, so the test passes only if Back writes them to the save.
        Game.Run("OptionsPanel.SetTutorial false");
        Game.Run("OptionsPanel.SetHints false");
        Game.Run("OptionsPanel.Back");

        PlayerData saved = SaveData.LoadPlayerData();
        Assert.False(saved.showTutorial);
        Assert.False(saved.showHints);
        // Back returns to the start scene and unloads the options scene.
        Assert.True(Game.SceneLoaded("start"));
        Assert.False(Game.SceneLoaded("options"));
        Game.AssertNoException();
    }

    [Fact]
    public void TheSavedPlayerIsKeptWithoutAWarband() => Sandbox.Run(typeof(OptionsTests), nameof(KeptPlayerBody));

    public static void KeptPlayerBody()
    {
        Game.Boot();
        // Nothing is saved before this load, so the options screen starts with no warband.
        Game.Run("MenuSystem.LoadMenuScreen options");
        Game.Run("OptionsPanel.Init");
        Game.Run("OptionsPanel.SetTutorial false");
        Game.Run("OptionsPanel.Back");

        // No warband yet: the next screen loads the save again.
        Game.Run("MenuSystem.LoadMenuScreen options");
        Game.Run("OptionsPanel.Init");
        // Init reloads the save, so the toggle being off proves that Back kept the setting even
        // without a warband.
        Assert.False(UnityEngine.Object.FindObjectOfType<OptionsPanel>().showTutorialToggle.isOn);
        Game.AssertNoException();
    }

    [Fact]
    public void AnAdminsCheatsChangeTheWarband() => Sandbox.Run(typeof(OptionsTests), nameof(CheatsBody));

    public static void CheatsBody()
    {
        OptionsPanel panel = OpenOptions();

        // The server's permission, as /accounts/me hands it on.
        GameController.GetPlayerData().Permissions = (int)Permission.API_ACCESS;
        // Init runs again because it decides whether the cheats button shows, and the permission
        // has only just been set.
        Game.Run("OptionsPanel.Init");
        Assert.True(panel.cheatsButton.activeSelf);
        Assert.False(panel.cheats.activeSelf);
        Game.Run("OptionsPanel.ToggleCheats");
        Assert.True(panel.cheats.activeSelf);

        WarbandData warband = GameController.GetActiveWarband();
        int gold = warband.gold;
        int points = warband.characters[0].points;
        Game.Run("OptionsPanel.GiveGold");
        Game.Run("OptionsPanel.GiveSkillPoints");
        Game.Run("OptionsPanel.RandomiseShop");
        Game.Run("OptionsPanel.RandomiseWarriors");
        Game.Run("OptionsPanel.PickMissions");
        // Each cheat has a fixed effect: 100 gold, 100 points for the first character, a filled
        // shop and hire list, and two missions.
        Assert.Equal(gold + 100, warband.gold);
        Assert.Equal(points + 100, warband.characters[0].points);
        Assert.NotEmpty(warband.shopContents);
        Assert.NotEmpty(warband.hires);
        Assert.Equal(2, warband.missions.Count);
        Game.AssertNoException();
    }

    [Fact]
    public void SettingsAreSavedAppliedAndReported() => Sandbox.Run(typeof(OptionsTests), nameof(SettingsBody));

    public static void SettingsBody()
    {
        OptionsPanel panel = OpenOptions();
        SettingsPanel settings = panel.settings;
        // Volume is shown with two decimals. -20 is what the screen shows when no volume has been
        // saved.
        Assert.Equal("-20.00", settings.musicVolValue.text);

        Game.Run("SettingsPanel.MusicVolChanged -10");
        Game.Run("SettingsPanel.DragChanged 0.3");
        // Close hides the panel and records one "options" analytics event per changed setting, in
        // the order they were changed.
        Game.Run("SettingsPanel.Close");

        Assert.False(settings.gameObject.activeSelf);
        Assert.Equal("-10.00", settings.musicVolValue.text);
        Assert.Equal(-10f, PlayerPrefs.GetFloat("musicVol"));
        List<Dictionary<string, object>> options = DDNA.Instance.Events.FindAll(e => (string)e["eventName"] == "options");
        Assert.Equal(new[] { "musicVol", "cameraDragSpeed" }, options.ConvertAll(e => (string)((Dictionary<string, object>)e["eventParams"])["action"]));

        // A battle camera reads the saved speed when it wakes.
        new GameObject("Map") { tag = "Map" };
        // CameraScript reads the saved drag speed when it wakes, and it needs the object tagged
        // Map made just above.
        CameraScript camera = new GameObject("GameCamera").AddComponent<CameraScript>();
        Assert.Equal(0.3f, camera.dragSpeed);
        // Destroyed at once so that later lookups in this body do not find the extra camera.
        UnityEngine.Object.DestroyImmediate(camera.gameObject);

        // Open shows the panel again after Close.
        settings.Open();
        Assert.True(settings.gameObject.activeSelf);
        Game.AssertNoException();
    }

    [Fact]
    public void LanguageSwitchRefreshesTextsAndFallsBackToEnglish() => Sandbox.Run(typeof(OptionsTests), nameof(LanguageBody));

    public static void LanguageBody()
    {
        OpenOptions();
        GameObject label = new GameObject("Title");
        Text text = label.AddComponent<Text>();
        label.AddComponent<LocalisedText>().Tag = "t.credits.title";
        // One engine step lets LocalisedText fill the label from its tag.
        Engine.Step();
        Assert.Equal("Credits", text.text);

        Game.Run("OptionsPanel.SetItalian");
        Assert.Equal("Riconoscimenti", text.text);
        // The chosen language is kept in PlayerPrefs under "lang".
        Assert.Equal("it", PlayerPrefs.GetString("lang"));
        // A key the Italian file lacks comes from English; one no file holds is empty.
        Assert.Equal("Audio", Localisation.GetString("t.credits.audio"));
        Assert.Equal("", Localisation.GetString("t.credits.none"));

        Game.Run("OptionsPanel.SetFrench");
        // Switching from one non-English language to another still refreshes labels that already
        // exist.
        Assert.Equal("Crédits", text.text);
        Game.Run("OptionsPanel.SetEnglish");
        Assert.Equal("Credits", text.text);
        Assert.Equal("en", PlayerPrefs.GetString("lang"));
        Game.AssertNoException();
    }

    [Fact]
    public void CreditsShowTheLocalisedHeadersAndScroll() => Sandbox.Run(typeof(OptionsTests), nameof(CreditsBody));

    public static void CreditsBody()
    {
        Game.Boot();
        // The credits screen needs no saved player or warband.
        Game.Run("MenuSystem.LoadMenuScreen credits");
        Game.Run("CreditsPanel.Init");

        string screen = Host.Screen();
        Assert.Contains("text: Credits", screen);
        Assert.Contains("text: Programming", screen);
        Assert.Contains("text: The Programming Team", screen);
        // No raw "t.credits" key on screen means every header was translated.
        Assert.DoesNotContain("t.credits", screen);
        CreditsPanel panel = UnityEngine.Object.FindObjectOfType<CreditsPanel>();
        // The scroll starts at the top, with a y position of zero.
        Assert.Equal(0f, panel.group.GetComponent<RectTransform>().anchoredPosition.y);
        Game.AssertNoException();
    }

    [Fact]
    public void AchievementsCountTowardsTheirGoal() => Sandbox.Run(typeof(OptionsTests), nameof(AchievementsBody));

    public static void AchievementsBody()
    {
        Game.Boot();
        SaveData.SavePlayerData(PlayerData.Create());
        SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));
        Game.Run("StartPanel.Continue");
        WarbandData warband = GameController.GetActiveWarband();
        CharacterData character = warband.characters[0];

        // Hires count up to the goal of ten and no further.
        for (int i = 0; i < 9; i++)
        {
            // Nine hires out of a goal of ten make 90 percent.
            AchievementManager.IncrementAchievement("recruiter");
        }
        // 9 of 10 gives 90. Two more increments pass the goal, and progress stays at 100.
        Assert.Equal(90.0, Progress("recruiter"));
        AchievementManager.IncrementAchievement("recruiter");
        AchievementManager.IncrementAchievement("recruiter");
        Assert.Equal(100.0, Progress("recruiter"));

        AchievementManager.CheckWarbandAchievements();
        AchievementManager.CheckEquipAchievements(character, ItemSlot.Armour, "human_heavy_armour_1");
        AchievementManager.CheckEquipAchievements(character, ItemSlot.Armour, "human_sword_1");
        AchievementManager.IncrementShardAchievements(20);
        AchievementManager.IncrementShardAchievements(40);
        // Warband size is measured against eight and capped at 100. For example, 4 characters
        // would read 50.
        Assert.Equal(Math.Min(100.0, warband.GetCharacterCount() * 100.0 / 8), Progress("warband8"));
        Assert.Equal(100.0, Progress("equiphuman_heavy_armour_1"));
        // A sword equipped in the armour slot records no achievement, so Progress finds no entry
        // and returns null.
        Assert.Null(Progress("equiphuman_sword_1"));
        // 20 plus 40 shards is 60, which passes the goal of 50 and is capped at 100.
        Assert.Equal(100.0, Progress("shards50"));
        Game.AssertNoException();
    }

    static double? Progress(string id)
    {
        // The callback's list is used right after LoadAchievements returns, so the callback must
        // have run by then.
        IAchievement[] reported = null;
        Social.LoadAchievements(list => reported = list);
        IAchievement achievement = Array.Find(reported, a => a.id == id);
        // Returns null when no achievement with this id was reported.
        return achievement?.percentCompleted;
    }

    [Fact]
    public void HintsShowOnceAndNotWhenTurnedOff() => Sandbox.Run(typeof(OptionsTests), nameof(HintsBody));

    public static void HintsBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        PlayerData player = GameController.GetPlayerData();

        Game.Run("HintManager.ShowHint cover");
        InstructionText shown = UnityEngine.Object.FindObjectOfType<InstructionText>();
        // The hint shows the localised text for "t.hint.cover", and showing it records the id in
        // the player's hints.
        Assert.Equal(Localisation.GetString("t.hint.cover"), shown.instructionText.GetComponent<Text>().text);
        Assert.Contains("cover", player.hints);
        // Clicking the text dismisses the hint, and the engine step lets it go before the next
        // checks.
        shown.OnTextClick();
        Engine.Step();

        // Seen once; turned off in the options; an unknown id.
        Game.Run("HintManager.ShowHint cover");
        // With hints turned off, "pickup" is asked for but must not be shown or marked as seen.
        player.showHints = false;
        Game.Run("HintManager.ShowHint pickup");
        player.showHints = true;
        Game.Run("HintManager.ShowHint nosuchhint");
        // None of the three calls above left a hint on screen.
        Assert.Null(UnityEngine.Object.FindObjectOfType<InstructionText>());
        Assert.DoesNotContain("pickup", player.hints);
        Game.AssertNoException();
    }

    [Fact]
    public void HelpAndReleaseNotesMarkThePlayer() => Sandbox.Run(typeof(OptionsTests), nameof(HelpBody));

    public static void HelpBody()
    {
        Game.Boot();
        SaveData.SavePlayerData(PlayerData.Create());
        SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));
        GameController.Instance.LoadSave();

        // Opening help and the release notes marks the player, and Save then writes those marks to
        // disk.
        Game.Run("HelpPanel.Init");
        Game.Run("ReleaseNotesPanel.Init");
        Assert.Contains("text: 1.2.2", Host.Screen());
        GameController.Instance.Save();

        PlayerData saved = SaveData.LoadPlayerData();
        // There are ten help pages, and none of them is marked true.
        Assert.Equal(10, saved.helpPages.Count);
        Assert.DoesNotContain(true, saved.helpPages);
        Assert.True(saved.seenReleaseNotes);
        Assert.True(saved.tutorialStarted);
        Game.AssertNoException();
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Test;
using AssetBundles;

/// <summary>
/// Keeps achievement progress for the session and reports it to the active social platform. The
/// achievement list (ids, target amounts, platform ids) is the "achievements" asset of the core
/// bundle. The Check methods read their achievements by id: "location" + location id, "equip" +
/// item name, and the prefixes "warband", "death", "injury", "combat", "skills" and "shards"
/// with the amount as the target count.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    private static AchievementManager instance;
    private static GameAchievements achievements;
    private static Dictionary<string, double> progress = new Dictionary<string, double>();
    private static Dictionary<string, int> counts = new Dictionary<string, int>();

    public static AchievementManager Init()
    {
        if (instance == null)
        {
            GameObject obj = new GameObject("AchievementManager");
            DontDestroyOnLoad(obj);
            instance = obj.AddComponent<AchievementManager>();
        }
        return instance;
    }

    public IEnumerator LoadAchievements()
    {
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("core", "achievements", typeof(GameAchievements));

        if (operation == null)
        {
            Debug.LogError("failed to load achievements from core bundle");
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        achievements = operation.GetAsset<GameAchievements>();
    }

    /// <summary>
    /// Takes over the progress the platform already holds, so increments go on from it.
    /// </summary>
    public static void LoadSocialAchievements()
    {
        if (Social.Active == null)
            return;

        Social.LoadAchievements(list =>
        {
            if (list == null)
                return;
            foreach (IAchievement entry in list)
            {
                GameAchievement achievement = FindByPlatformId(entry.id);
                string id = achievement != null ? achievement.id : entry.id;
                progress[id] = entry.percentCompleted;
                counts[id] = (int)Math.Round(entry.percentCompleted * GetTarget(achievement) / 100.0);
            }
        });
    }

    public static void UnlockAchievement(string id)
    {
        Report(id, 100.0);
    }

    public static void IncrementAchievement(string id, int amount = 1)
    {
        int count;
        counts.TryGetValue(id, out count);
        SetCount(id, count + amount);
    }

    public static void IncrementShardAchievements(int shardCount)
    {
        if (shardCount > 0)
            ForEachWithPrefix("shards", id => IncrementAchievement(id, shardCount));
    }

    public static void CheckLocationAchievements(int locationId)
    {
        UnlockIfListed("location" + locationId);
    }

    /// <summary>
    /// Counts the living warriors of the active warband.
    /// </summary>
    public static void CheckWarbandAchievements()
    {
        WarbandData warband = GameController.GetActiveWarband();
        if (warband != null)
            ForEachWithPrefix("warband", id => SetCount(id, warband.GetCharacterCount()));
    }

    public static void CheckEquipAchievements(CharacterData character, ItemSlot slot, string item)
    {
        if (!string.IsNullOrEmpty(item))
            UnlockIfListed("equip" + item);
    }

    /// <summary>
    /// Counts every warrior lost in battle.
    /// </summary>
    public static void CheckDeathAchievements(List<BattleResult> results)
    {
        int dead = results == null ? 0 : results.FindAll(x => x.dead).Count;
        if (dead > 0)
            ForEachWithPrefix("death", id => IncrementAchievement(id, dead));
    }

    /// <summary>
    /// Counts the permanent injuries of the most injured living warrior of the active warband.
    /// </summary>
    public static void CheckInjuryAchievements()
    {
        WarbandData warband = GameController.GetActiveWarband();
        if (warband == null)
            return;
        int most = 0;
        foreach (CharacterData character in warband.characters)
        {
            if (!character.dead)
                most = Mathf.Max(most, character.PermanentInjuryCount());
        }
        ForEachWithPrefix("injury", id => SetCount(id, most));
    }

    /// <summary>
    /// Called when the attacker took an enemy out of action; counts those of the local player.
    /// </summary>
    public static void CheckCombatAchievements(Character attacker)
    {
        if (attacker != null && attacker.player != null && attacker.player.IsLocal)
            ForEachWithPrefix("combat", id => IncrementAchievement(id, 1));
    }

    /// <summary>
    /// Counts the skills the warrior has learned.
    /// </summary>
    public static void CheckSkillAchievements(CharacterData character, SkillData skill)
    {
        if (character != null)
            ForEachWithPrefix("skills", id => SetCount(id, character.skills.Count));
    }

    /// <summary>
    /// The platform forgets its progress too, so the next report starts again from zero.
    /// </summary>
    public static void ResetAchievements()
    {
        progress.Clear();
        counts.Clear();
        if (Client.GetSocialPlatform() == "apple")
            GameCenterPlatform.ResetAllAchievements(success => { });
        else if (Social.Active is TestPlatform)
            ((TestPlatform)Social.Active).ResetAllAchievements();
    }

    static void SetCount(string id, int count)
    {
        counts[id] = count;
        Report(id, Math.Min(100.0, count * 100.0 / GetTarget(Find(id))));
    }

    /// <summary>
    /// Reports only progress beyond what is already kept.
    /// </summary>
    static void Report(string id, double percent)
    {
        double current;
        if (progress.TryGetValue(id, out current) && current >= percent)
            return;
        progress[id] = percent;

        if (Social.Active != null && Social.localUser != null && Social.localUser.authenticated)
            Social.ReportProgress(GetPlatformId(id), percent, success => { });
    }

    static void UnlockIfListed(string id)
    {
        if (Find(id) != null)
            UnlockAchievement(id);
    }

    static void ForEachWithPrefix(string prefix, Action<string> action)
    {
        if (achievements == null || achievements.list == null)
            return;
        foreach (GameAchievement achievement in achievements.list)
        {
            if (achievement.id != null && achievement.id.StartsWith(prefix, StringComparison.Ordinal))
                action(achievement.id);
        }
    }

    static GameAchievement Find(string id)
    {
        if (achievements == null || achievements.list == null)
            return null;
        return achievements.list.Find(x => x.id == id);
    }

    static GameAchievement FindByPlatformId(string platformId)
    {
        if (achievements == null || achievements.list == null)
            return null;
        return achievements.list.Find(x => GetPlatformId(x.id) == platformId);
    }

    static int GetTarget(GameAchievement achievement)
    {
        return (achievement != null && achievement.amount > 0) ? achievement.amount : 1;
    }

    /// <summary>
    /// The id the current platform knows the achievement by; the game id when none is listed.
    /// </summary>
    static string GetPlatformId(string id)
    {
        GameAchievement achievement = Find(id);
        string platform = Client.GetSocialPlatform();
        SocialAchievement entry = (achievement == null || achievement.platforms == null) ? null : achievement.platforms.Find(x => x.platform == platform);
        return (entry != null && !string.IsNullOrEmpty(entry.id)) ? entry.id : id;
    }
}

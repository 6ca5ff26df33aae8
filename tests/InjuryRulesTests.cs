/*
 * Checks the rules that run after a battle: the fate of warriors taken out of action, who becomes
 * the next leader, and how xp turns into levels. The Player helper builds a LocalPlayer whose
 * characters each carry a fixed out-of-action result, and InjuryResolver.Apply walks them. Results
 * are read back from ResultsPanel.GetBattleResult, which is indexed by the character's position in
 * the warband's list, not in the player's list. RewardBody instead plays a whole battle to its end
 * through BattleController.GameOver. Each body starts with Game.Boot and ends with
 * Game.AssertNoException.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules after a battle: injury, recovery and death of warriors taken out of action, the next
/// leader, and experience levels.
/// </summary>
public class InjuryRulesTests
{
    /// <summary>The local player of a battle with these warriors, each with its out-of-action result.</summary>
    static LocalPlayer Player(WarbandData warband, List<(string template, BaseResult result)> warriors)
    {
        // The map's move grid, which players look up.
        GameObject grid = new GameObject("MoveGrid");
        // The grid gets its tag before any player is made, so a player can find it by tag.
        grid.tag = "MoveGrid";
        grid.AddComponent<MoveGrid>();
        GameObject go = new GameObject("LocalPlayer");
        // In Unity, components added to an inactive object do not get Awake until it is activated,
        // so LocalPlayer does not wake while the fields below are still empty.
        go.SetActive(false);
        LocalPlayer player = go.AddComponent<LocalPlayer>();
        player.warbandData = warband;
        foreach (var (template, result) in warriors)
        {
            // Each entry adds a new CharacterData to the warband, after the starting members. This
            // is what lets warband.characters.IndexOf map a character back to its results row.
            CharacterData data = warband.AddCharacter(warband.GetTemplate().GenerateCharacter(template));
            // Each warrior is its own copy of the Character prefab from Resources. Load then fills
            // it from the template and the data.
            Character character = ((GameObject)Object.Instantiate(Resources.Load("Character"))).GetComponent<Character>();
            character.player = player;
            character.Load(warband.GetTemplate(), data);
            // The result is fixed for each warrior, so the test knows which branch of the checks
            // below each character must meet.
            character.injuryResult = result;
            player.characters.Add(character);
        }
        return player;
    }

    [Fact]
    public void OutOfActionWarriorsRecoverAreInjuredOrDie() => Sandbox.Run(typeof(InjuryRulesTests), nameof(ApplyBody));

    public static void ApplyBody()
    {
        Game.Boot();
        WarbandData warband = WarbandTemplate.Instance.GenerateStartingWarband("reikland");
        var warriors = new List<(string, BaseResult)>();
        foreach (BaseResult result in new[] { BaseResult.Recovered, BaseResult.Injured, BaseResult.Dead })
        {
            // This adds 40 captains and 40 warriors for each of the three results, 240 in all.
            // That gives enough rolls under one seed for the range checks at the end to see both
            // outcomes.
            for (int i = 0; i < 40; i++)
            {
                warriors.Add(("captain", result));
                warriors.Add(("warrior", result));
            }
        }
        LocalPlayer player = Player(warband, warriors);
        // Equipment is compared as serialised JSON, so any change to it counts, including an item
        // removed.
        Dictionary<Character, string> items = player.characters.ToDictionary(c => c, c => JsonUtility.ToJson(c.data.items));
        Dictionary<Character, int> xp = player.characters.ToDictionary(c => c, c => c.data.xp);

        // Cleared before Apply so that every results row read below comes from this run.
        ResultsPanel.ClearMessages();
        InjuryResolver resolver = new GameObject("BattleController").AddComponent<InjuryResolver>();
        resolver.Init();
        // Seeded after Init and before Apply, so every run rolls the same dice and the range
        // checks at the end stay stable.
        resolver.GetRNG().Seed = 1;
        resolver.Apply(player);

        int robbed = 0;
        int bonus = 0;
        HashSet<string> injuries = new HashSet<string>();
        foreach (Character character in player.characters)
        {
            CharacterData data = character.data;
            // The row is found by the character's index in the warband, because player.characters
            // has a different order and fewer members.
            BattleResult result = ResultsPanel.GetBattleResult(warband.characters.IndexOf(data));
            // The left side is true only for a Dead result. The right side needs both the data and
            // the row marked dead, so a mismatch in either fails.
            Assert.Equal(character.injuryResult == BaseResult.Dead, data.dead && result.dead);
            Assert.Equal(data.injury, result.missBattles);
            Assert.Equal(data.xp - xp[character], result.xp);
            if (character.injuryResult == BaseResult.Recovered)
            {
                // One recovery each; only leaders can be robbed of their equipment; survivors learn 1 xp.
                Assert.Single(result.recovery);
                Assert.Empty(result.injuries);
                bool lostItems = JsonUtility.ToJson(data.items) != items[character];
                // This fails only when a warrior that is not of the Leader type lost equipment.
                Assert.False(lostItems && data.type != WarriorType.Leader);
                robbed += lostItems ? 1 : 0;
                bonus += result.xp;
                // An xp of exactly 1 must come with exactly the one recovery-bonus award, and any
                // other xp must not come with that list.
                Assert.Equal(result.xp == 1, result.xpAwards.SequenceEqual(new[] { "+1 xp (Recovery Bonus)" }));
                Assert.Equal(0, data.injury);
            }
            else if (character.injuryResult == BaseResult.Injured)
            {
                // Each injury is told, costs at most three battles and its stat losses carry its tag.
                Assert.Empty(result.recovery);
                Assert.Contains(data.GetName(), result.injuries[0]);
                // Taking the warrior's name out leaves the injury's own wording, so the set counts
                // kinds of injury rather than warriors.
                injuries.Add(result.injuries[0].Replace(data.GetName(), ""));
                Assert.InRange(data.injury, 0, 3);
                foreach (StatHistoryData history in data.stats.history)
                {
                    Assert.Equal(StatHistoryType.Injury, history.type);
                    Assert.InRange(history.amount, -15, -1);
                    Assert.Contains(history.data, new[] { "1i", "3i", "4i", "5i", "6i" });
                }
            }
        }
        // Some of the 40 recovered captains must be robbed, but not all of them.
        Assert.InRange(robbed, 1, 39);
        // Of the 80 recovered warriors, between 1 and 79 earn bonus xp. At 1 xp each, that means
        // some do and some do not.
        Assert.InRange(bonus, 1, 79);
        // Among the 80 injured warriors, between 10 and 14 distinct injury texts must appear.
        Assert.InRange(injuries.Count, 10, 14);
        Game.AssertNoException();
    }

    [Fact]
    public void TheLivingLeaderWithMostLeadershipIsPromoted() => Sandbox.Run(typeof(InjuryRulesTests), nameof(LeaderBody));

    public static void LeaderBody()
    {
        Game.Boot();
        WarbandData warband = WarbandTemplate.Instance.GenerateStartingWarband("reikland");
        CharacterData captain = warband.characters[0];
        CharacterData warrior = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("warrior"));
        CharacterData steady = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("captain"));
        CharacterData bold = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("captain"));
        CharacterData boldest = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("captain"));
        // Worked case: the captain (90) and boldest (70) are dead, and the warrior (80) is not of
        // the leader type. Between steady (40) and bold (60), bold leads.
        captain.stats.Set(Characteristic.Leadership, 90);
        warrior.stats.Set(Characteristic.Leadership, 80);
        steady.stats.Set(Characteristic.Leadership, 40);
        bold.stats.Set(Characteristic.Leadership, 60);
        boldest.stats.Set(Characteristic.Leadership, 70);
        captain.dead = true;
        boldest.dead = true;

        // Only a living warrior of the leader type may follow, the one with most leadership.
        Assert.Same(bold, InjuryResolver.GetNextLeader(warband));
        // The asserts below show that promotion sets the leader flag and leaves the template as
        // captain.
        InjuryResolver.PromoteCharacter(bold);
        Assert.True(bold.leader);
        Assert.Equal("captain", bold.template);

        bold.dead = true;
        steady.dead = true;
        // Only the warrior is still alive, and it is not of the leader type, so no successor is
        // returned.
        Assert.Null(InjuryResolver.GetNextLeader(warband));
        Game.AssertNoException();
    }

    [Fact]
    public void TheWinnerEarnsShardsXpAndTheLootItsWarriorsCollected() => Sandbox.Run(typeof(InjuryRulesTests), nameof(RewardBody));

    public static void RewardBody()
    {
        Game.Boot();
        GameController.Instance.LoadSave();
        GameController.Instance.CreateNewWarband("reikland");
        WarbandData warband = GameController.GetActiveWarband();
        CharacterData recruit = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("warrior"));
        // The recruit joins the battle roster as the second local character, which is the one made
        // to fall below.
        warband.AddToWarband(recruit);

        // A battle at the start of the campaign, as a mission starts it.
        BattleController battle = BattleTests.LoadBattle(ScenarioType.Skirmish, ScenarioTime.Start);
        Player local = battle.GetPlayer(0);
        Player enemy = battle.GetPlayer(1);

        // The captain takes two enemies down and a chest; the recruit falls; the enemy is wiped out.
        Character captain = local.characters[0];
        Character fallen = local.characters[1];
        captain.kills = 2;
        Pickup chest = Pickup.Spawn("chest", Vector3.zero, Quaternion.identity);
        chest.type = "container";
        chest.gold = 15;
        chest.AddToContents("human_sword_1");
        // The captain collects the chest by entering its trigger, so its 15 gold and the sword are
        // credited to results row 0.
        chest.OnTriggerEnter(captain.GetComponent<Collider>());
        // With hp below zero the recruit is down, and the Dead result means he dies instead of
        // recovering.
        fallen.hp = -100;
        fallen.injuryResult = BaseResult.Dead;
        enemy.characters.ForEach(c => c.hp = -100);
        // These values are snapshotted before the battle ends, so the asserts below can compare
        // against them.
        int shards = warband.shards;
        int gold = warband.gold;
        int xp = captain.data.xp;
        int level = captain.data.level;
        int points = captain.data.points;
        string items = JsonUtility.ToJson(captain.data.items);

        // As Ruleset.EndTurn ends the battle.
        Assert.True(Scenario.Instance.CheckWinCondition(new List<Player> { local, enemy }));
        battle.GameOver();
        // The end-of-battle work finishes only when the engine runs, so the checks wait until it
        // is idle.
        Engine.RunUntilIdle(Host.IdleSeconds);

        // Two dice (the win and the captain standing) give one or two shards.
        Assert.InRange(warband.shards - shards, 1, 2);
        BattleResult result = ResultsPanel.GetBattleResult(0);
        Assert.Contains("+1 xp (Winning bonus)", result.xpAwards);
        Assert.Contains("+2 xp (2 kills)", result.xpAwards);
        Assert.Equal(xp + result.xp, captain.data.xp);
        // The level must match the new xp, unless the old level was higher, because a level never
        // drops.
        Assert.Equal(Skills.CalculateLevel(captain.data.xp), System.Math.Max(level, captain.data.level));
        // Each level gained adds one point. Going from level 2 to 3 turns 4 points into 5.
        Assert.Equal(points + captain.data.level - level, captain.data.points);
        Assert.Equal(15, result.gold);
        Assert.Equal(new[] { "human_sword_1" }, result.items);
        Assert.Equal(gold + 15, warband.gold);
        Assert.NotNull(warband.GetStashItem("human_sword_1"));
        // The captain stood to the end: he has nothing to recover from and keeps his equipment.
        Assert.Empty(result.recovery);
        Assert.Empty(result.injuries);
        Assert.Equal(items, JsonUtility.ToJson(captain.data.items));

        // The win counts towards the rate request.
        Assert.Equal(1, PlayerPrefs.GetInt("winCount"));

        BattleResult dead = ResultsPanel.GetBattleResult(1);
        Assert.True(dead.dead && recruit.dead);
        // A dead warrior earns no xp, not even the winning bonus.
        Assert.Equal(0, dead.xp);
        Game.AssertNoException();
    }

    [Fact]
    public void EachLevelTakesOneMoreXpThanTheLast()
    {
        // Levels at 1, 3, 6, 10... xp: one short of a level stays a level below.
        Assert.Equal(new[] { 0, 1, 3, 6, 10 }, Enumerable.Range(0, 5).Select(Skills.GetXpForLevel));
        // GetXpForLevel(n) gives n(n+1)/2, for example 6 xp for level 3. Every level up to 19 is
        // checked at its threshold and one below it.
        for (int level = 1; level < 20; level++)
        {
            Assert.Equal(level, Skills.CalculateLevel(Skills.GetXpForLevel(level)));
            // One short, 9 xp is still level 3, because level 4 needs 10.
            Assert.Equal(level - 1, Skills.CalculateLevel(Skills.GetXpForLevel(level) - 1));
        }
    }
}

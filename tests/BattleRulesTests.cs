using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules a battle rests on, on warriors the game itself set up in a battle (a Reikland captain and
/// marksman against a generated warband), with seeded dice.
/// </summary>
public class BattleRulesTests
{
    [Fact]
    public void MeleeHitsWoundCriticalsParriesStunAndTakeOutOfAction() => Sandbox.Run(typeof(BattleRulesTests), nameof(MeleeBody));

    public static void MeleeBody()
    {
        BattleController battle = BattleTests.StartBattle(ScenarioType.Skirmish);
        Ruleset ruleset = battle.GetRuleset();
        Character captain = battle.GetLocalPlayer().characters[0];
        Character enemy = battle.GetPlayer(1).characters[0];
        enemy.position = captain.position + Vector3.forward;

        // To hit: the base plus the difference in weapon skill, within 0..100.
        Assert.Equal(Mathf.Clamp(50 + captain.GetWeaponSkill() - enemy.GetWeaponSkill(), 0, 100), ruleset.GetMeleeToHit(captain, enemy));
        Assert.True(ruleset.OpponentInCombatRange(captain, enemy));

        // One sure hit on the captain (his buckler parries): a critical doubles it, a parry takes one off;
        // 0 hit points or less stuns, past the knock-down wounds is out of action, and each out of action
        // counts a kill for the attacker.
        HashSet<string> seen = new HashSet<string>();
        int outOfAction = 0;
        int knockDown = captain.GetStatLine().KnockDownWounds;
        int[] start = { 2, 1, 1 - knockDown, 2 - knockDown };
        for (int seed = 0; seed < 60; seed++)
        {
            ruleset.GetRNG().Seed = seed;
            captain.HitPoints = start[seed % start.Length];
            int before = captain.HitPoints;
            ActionInfo info = ruleset.ResolveAttack(enemy, captain, true);
            Assert.Equal(System.Math.Max(0, (info.critical ? 2 : 1) - (info.parried ? 1 : 0)), info.damage);
            Assert.Equal(before - info.damage, captain.HitPoints);
            AttackResult expected = captain.isOutOfAction() ? AttackResult.OutOfAction : captain.HitPoints <= 0 ? AttackResult.Stunned : AttackResult.Hit;
            Assert.Equal(expected, info.attackResult);
            outOfAction += info.attackResult == AttackResult.OutOfAction ? 1 : 0;
            seen.Add(info.attackResult + (info.critical ? " critical" : "") + (info.parried ? " parried" : ""));
        }
        Assert.Equal(outOfAction, enemy.kills);
        Assert.Contains(seen, s => s.Contains("critical"));
        Assert.Contains(seen, s => s.Contains("parried"));
        Assert.Contains(seen, s => s.StartsWith("Stunned"));
        Assert.Contains(seen, s => s.StartsWith("OutOfAction"));
        Game.AssertNoException();
    }

    [Fact]
    public void ShootingLosesAccuracyWithRangeAndMovesAndIsNeverParried() => Sandbox.Run(typeof(BattleRulesTests), nameof(ShootingBody));

    public static void ShootingBody()
    {
        BattleController battle = BattleTests.StartBattle(ScenarioType.Skirmish);
        Ruleset ruleset = battle.GetRuleset();
        Character marksman = battle.GetLocalPlayer().characters[1];
        Character enemy = battle.GetPlayer(1).characters[0];
        RangedItem bow = marksman.GetSlotRangeItem(ItemSlot.LeftHand);
        Assert.NotNull(bow);

        enemy.lastMoveRate = MoveRate.None;
        marksman.lastMoveRate = MoveRate.None;
        marksman.shotsTaken = 0;
        enemy.position = marksman.position + Vector3.forward * 12f;
        int far = ruleset.GetRangeToHit(marksman, enemy);
        enemy.position = marksman.position + Vector3.forward * 2f;
        int near = ruleset.GetRangeToHit(marksman, enemy);
        Assert.True(far < near);

        // Moving before firing, or a target that moved, costs accuracy.
        marksman.lastMoveRate = MoveRate.Move;
        Assert.True(ruleset.GetRangeToHit(marksman, enemy) < near);
        marksman.lastMoveRate = MoveRate.None;
        enemy.lastMoveRate = MoveRate.Run;
        enemy.lastMoveDistance = 6;
        Assert.True(ruleset.GetRangeToHit(marksman, enemy) < near);

        for (int seed = 0; seed < 20; seed++)
        {
            ruleset.GetRNG().Seed = seed;
            enemy.HitPoints = 10;
            Assert.False(ruleset.ResolveRangeAttack(marksman, enemy).parried);
        }
        // A bow never runs out; a weapon that reloads is empty after its shot until reloaded.
        Assert.Equal(-1, bow.Ammo);
        bow.Ammo = 1;
        marksman.availableActions = Actions.RangeAttack;
        ruleset.ResolveRangeAttack(marksman, enemy);
        Assert.Equal(0, bow.Ammo);
        Assert.Equal(Actions.None, marksman.availableActions & Actions.RangeAttack);
        Game.AssertNoException();
    }

    [Fact]
    public void HidingSpottingAndRoutFollowDistancesAndLosses() => Sandbox.Run(typeof(BattleRulesTests), nameof(HidingAndRoutBody));

    public static void HidingAndRoutBody()
    {
        BattleController battle = BattleTests.StartBattle(ScenarioType.Skirmish);
        Player local = battle.GetLocalPlayer();
        Player ai = battle.GetPlayer(1);
        Character enemy = ai.characters[0];
        Character captain = local.characters[0];
        Character dummy = null;
        ai.UpdateHiddenStates(ref dummy);

        // Seen from the local warband: in the open near it, visible; beyond half the visual range in the
        // open, hidden; beyond the visual range, not seen at all.
        foreach (Character c in local.characters)
        {
            c.position = captain.position;
        }
        enemy.position = captain.position + Vector3.forward * 2f;
        ai.UpdateHiddenState(enemy);
        Assert.Equal(HiddenState.Visible, enemy.hiddenState);
        enemy.position = captain.position + Vector3.forward * (captain.GetVisualRange() * 0.75f);
        ai.UpdateHiddenState(enemy);
        Assert.Equal(HiddenState.Hidden, enemy.hiddenState);
        enemy.position = captain.position + Vector3.forward * (captain.GetVisualRange() + 5f);
        ai.UpdateHiddenState(enemy);
        Assert.Equal(HiddenState.None, enemy.hiddenState);

        // Rout: a warband may rout once enough of it is out of action or down.
        local.CheckRout();
        Assert.False(local.CanRout);
        local.characters[1].HitPoints = -100;
        captain.HitPoints = 0;
        local.CheckRout();
        Assert.True(local.CanRout);
        Game.AssertNoException();
    }

    [Fact]
    public void EachScenarioIsWonByWipeOutRoutOrItsObjective() => Sandbox.Run(typeof(BattleRulesTests), nameof(WinConditionBody));

    public static void WinConditionBody()
    {
        BattleController battle = BattleTests.StartBattle(ScenarioType.StreetFight);
        Player local = battle.GetLocalPlayer();
        Player ai = battle.GetPlayer(1);
        List<Player> players = new List<Player> { local, ai };
        Scenario scenario = Scenario.Instance;

        // Nobody has won at the start of any scenario.
        foreach (ScenarioType type in System.Enum.GetValues(typeof(ScenarioType)))
        {
            scenario.type = type;
            Assert.False(scenario.CheckWinCondition(players));
        }

        // Street fight: the whole warband standing in the opposite edge wins.
        scenario.type = ScenarioType.StreetFight;
        foreach (Character c in local.characters)
        {
            c.position = local.spawn.oppositeEdge.transform.position;
        }
        Assert.True(scenario.CheckWinCondition(players));
        Assert.True(local.isWinner);
        local.isWinner = false;

        // Breakthrough: two attackers in the opposite edge win, for the attacker only.
        scenario.type = ScenarioType.Breakthrough;
        Assert.Equal(!local.defender, scenario.CheckWinCondition(players));
        local.isWinner = false;

        // Occupy is decided after round 8 by who holds more warriors in the zone.
        scenario.type = ScenarioType.Occupy;
        Assert.False(scenario.CheckWinCondition(players));

        // Wipe-out: the side left standing wins any scenario.
        scenario.type = ScenarioType.Skirmish;
        foreach (Character c in ai.characters)
        {
            c.HitPoints = -100;
        }
        Assert.True(scenario.CheckWinCondition(players));
        Assert.Same(local, scenario.GetWinningPlayer(players));
        Game.AssertNoException();
    }

    [Fact]
    public void TheAIAttacksAnEnemyInReachAndOtherwiseClosesAndLootIsCollected() => Sandbox.Run(typeof(BattleRulesTests), nameof(AIBody));

    public static void AIBody()
    {
        BattleController battle = BattleTests.StartBattle(ScenarioType.Skirmish);
        Player local = battle.GetLocalPlayer();
        Character ai = battle.GetPlayer(1).characters[0];
        MoveGrid grid = Object.FindObjectOfType<MoveGrid>();
        foreach (Character c in local.characters)
        {
            c.position = ai.position + Vector3.forward * 20f;
        }

        ai.availableActions = Actions.Move | Actions.Attack;
        Engine.RunUntilIdle(Host.IdleSeconds);
        RunRoutine(grid.BuildMoveList(ai));
        WeightedAction far = ai.GetBehaviour().CalcActions();
        Assert.Contains(far.action, new[] { BehaviourActions.Move, BehaviourActions.Charge });
        Assert.True(Vector3.Distance(far.Position, local.characters[0].position) < 20f);

        local.characters[0].position = ai.position + Vector3.forward;
        RunRoutine(grid.BuildMoveList(ai));
        WeightedAction near = ai.GetBehaviour().CalcActions();
        Assert.Equal(BehaviourActions.Attack, near.action);
        Assert.Same(local.characters[0], near.GetOpponent());

        // Loot: the AI goes for a pickup; a warrior who reaches it collects it.
        Character marksman = local.characters[1];
        Pickup pickup = Pickup.Spawn("wyrdstone", marksman.position + Vector3.right * 3f, Quaternion.identity);
        Assert.Contains(battle.GetPlayer(1).GetObjectives(ai), o => o.type == AIObjectiveType.Pickup && o.target == pickup.gameObject);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.DoesNotContain(pickup, marksman.GetCollectedItems());
        marksman.position += Vector3.right * 3f;
        Engine.Step();
        Assert.Contains(pickup, marksman.GetCollectedItems());
        Assert.False(pickup.gameObject.activeSelf);

        // Loot scattered about a spot whose every point in reach is taken lies on the spot itself, as
        // does a pickup respawned there.
        Vector3 spot = Grid.GridPosition(marksman.position + Vector3.left * 6f);
        Pickup.Spawn("wyrdstone", spot, 1f);
        Assert.Equal(spot, Pickup.Spawn("wyrdstone", spot, 1f).transform.position);
        Pickup.Respawn(pickup, spot, 1f);
        Assert.Equal(spot, pickup.transform.position);
        Game.AssertNoException();
    }

    static void RunRoutine(System.Collections.IEnumerator routine)
    {
        while (routine.MoveNext())
        {
        }
    }
}

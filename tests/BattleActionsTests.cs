using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's turn through the radial menu's buttons (shoot, reload, pouch, cancel, retreat), and
/// the AI's turn with the zombie behaviour.
/// </summary>
public class BattleActionsTests
{
    /// <summary>
    /// As the warband data would hold them, before the map loads its warriors: a pistol for the marksman,
    /// a healing herb in the captain's pouch, and the zombie behaviour on the (Reikland) warrior templates.
    /// </summary>
    static void PrepareWarriors(Scene scene, LoadSceneMode mode)
    {
        if (Scenario.Instance == null || scene.name != Scenario.Instance.map)
        {
            return;
        }
        WarbandData warband = GameController.GetActiveWarband();
        warband.characters[0].items.SetPouchItem(0, "human_healing_herb");
        warband.characters[1].items.SetSlotItem(ItemSlot.LeftHand, "human_pistol");
        foreach (WarriorTemplateData template in WarbandTemplate.Instance.GetWarbandTemplate("reikland").templates)
        {
            template.behaviour = "zombie";
        }
    }

    /// <summary>
    /// Ends the local player's turns until the given warrior is the active one; the enemy is held off
    /// at each of them, so the zombies' turns are moves toward the warband.
    /// </summary>
    static void TurnOf(BattleController battle, Character character)
    {
        LocalPlayer local = (LocalPlayer)battle.GetLocalPlayer();
        for (int i = 0; i < 50; i++)
        {
            if (local.ActivePlayer)
            {
                BattleTests.HoldOff(battle);
                if (local.ActiveCharacter == character)
                {
                    break;
                }
                Game.Run("LocalPlayer.EndTurn");
            }
            Engine.RunUntilIdle(Host.IdleSeconds);
        }
        Assert.Same(character, local.ActiveCharacter);
    }

    static Button Button(RadialActions action)
    {
        Transform menu = Object.FindObjectOfType<RadialMenu>().group.transform;
        RadialButton button = System.Array.Find(Object.FindObjectsOfType<RadialButton>(), b => b.Action == action && b.transform.parent == menu);
        return button == null ? null : button.GetComponent<Button>();
    }

    static void Click(RadialActions action)
    {
        Button(action).onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    [Fact]
    public void TheMarksmanShootsAndReloadsTheCaptainUsesAHerbThenRetreatsAndLosesAgainstZombies() => Sandbox.Run(typeof(BattleActionsTests), nameof(PlayerTurnBody));

    public static void PlayerTurnBody()
    {
        SceneManager.sceneLoaded += PrepareWarriors;
        BattleController battle = BattleTests.StartBattle(ScenarioType.Skirmish);
        LocalPlayer local = (LocalPlayer)battle.GetLocalPlayer();
        Player ai = battle.GetPlayer(1);
        Character captain = local.characters[0];
        Character marksman = local.characters[1];
        Character zombie = ai.characters[0];
        RangedItem pistol = marksman.GetSlotRangeItem(ItemSlot.LeftHand);

        // The zombie closes on a distant enemy and attacks one in reach.
        Assert.IsType<ZombieBehaviour>(zombie.GetBehaviour());
        MoveGrid grid = Object.FindObjectOfType<MoveGrid>();
        zombie.availableActions = Actions.Move | Actions.Attack;
        zombie.position = captain.position + Vector3.forward * 20f;
        RunRoutine(grid.BuildMoveList(zombie));
        Assert.Contains(zombie.GetBehaviour().CalcActions().action, new[] { BehaviourActions.Move, BehaviourActions.Charge });
        zombie.position = captain.position + Vector3.forward;
        battle.GetRuleset().UpdateCombatFlags();
        RunRoutine(grid.BuildMoveList(zombie));
        WeightedAction near = zombie.GetBehaviour().CalcActions();
        Assert.Equal(BehaviourActions.Attack, near.action);
        Assert.Equal(captain, near.GetOpponent());
        BattleTests.HoldOff(battle);

        // The marksman aims at the nearest enemy in sight, at the edge of his range (Target), and shoots
        // (Shoot): his one shot is spent.
        TurnOf(battle, marksman);
        zombie.position = marksman.position + Vector3.forward * (pistol.GetRange() - 0.5f);
        ai.UpdateHiddenState(zombie);
        battle.GetRuleset().UpdateCombatFlags();
        local.CheckActions();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Click(RadialActions.Target);
        Assert.Contains(battle.GetRuleset().GetRangeToHit(marksman, zombie) + "%", Host.Screen());
        Click(RadialActions.Shoot);
        Assert.Equal(0, pistol.Ammo);
        Assert.Equal(Actions.RangeAttack, marksman.lastAction);

        // Next turn he reloads, which takes his whole turn.
        TurnOf(battle, marksman);
        Click(RadialActions.Reload);
        Assert.Equal(1, pistol.Ammo);
        Assert.Equal(Localisation.GetString("t.battle.msg.reload"), Object.FindObjectOfType<InfoDisplay>().resultText.text);

        // The captain opens his pouch, cancels back to the base menu, then, wounded, uses the herb
        // through the pouch panel: it heals him and leaves the pouch.
        TurnOf(battle, captain);
        Click(RadialActions.Pouch);
        Assert.Null(Button(RadialActions.Skip));
        Click(RadialActions.Cancel);
        Assert.NotNull(Button(RadialActions.Skip));
        Click(RadialActions.Pouch);
        captain.HitPoints = 1;
        Click(RadialActions.Pouch);
        Game.Run("PouchInfoPanel.UseItem");
        Assert.Equal(captain.GetStatLine().Wounds, captain.HitPoints);
        Assert.Equal("", captain.data.items.GetPouchItem(0));
        Assert.True(((ConsumableItem)captain.GetPouchSlotItem(0)).consumed);

        // The captain (leader) retreats and confirms: the warband routs and the battle is lost.
        TurnOf(battle, captain);
        Game.Run("LocalPlayer.RetreatAction");
        Game.Run("DialogBox.OK");
        Assert.Equal(GameState.GameOver, battle.GetState());
        Assert.True(local.IsRouted());
        Assert.False(local.isWinner);
        string enemyName = string.IsNullOrEmpty(ai.warbandData.name) ? Localisation.GetString(ai.warbandData.GetTemplate().name) : ai.warbandData.name;
        Assert.Contains(Localisation.GetString("t.battle.result.rout", new Dictionary<string, object> { { "warband", enemyName } }), Host.Screen());
        Game.Run("GameResultDisplay.Continue");
        Assert.True(Game.SceneLoaded("results"));
        Game.AssertNoException();
    }

    static void RunRoutine(System.Collections.IEnumerator routine)
    {
        while (routine.MoveNext())
        {
        }
    }
}

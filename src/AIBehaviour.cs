/*
 * Drives one character's AI choice. Init connects the battle controller, the owning player and its
 * pathfinder. CalcActions then gets the player's objectives, scores each one through the
 * overridable GetBestAction, and returns whichever result WeightedActionSort puts first.
 * Subclasses supply the candidate actions and the cell scoring. They reuse the protected helpers
 * for move targets, move length and ranged threat, and these helpers restore any position they
 * change while testing.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class AIBehaviour : MonoBehaviour 
{
	protected BattleController battleController;
	protected Character character;
	protected Player player;
	protected Pathfinder pathfinder;
    protected WeightedActionSort actionSort;
    protected List<WeightedAction> actions;

	private bool pathError;
	private NavMeshPath navPath;

	/// <summary>
	/// Fetched from battleController on every access, so it only works after Init.
	/// </summary>
	protected Ruleset ruleset
	{
		get { return battleController.GetRuleset(); }
	}

	void Awake()
	{
		character = GetComponent<Character>();

        actions = new List<WeightedAction>();
	}

	/// <summary>
	/// Must run after Awake, because it reads the player from the Character found there.
	/// </summary>
	public virtual void Init(BattleController battleController)
	{
		this.battleController = battleController;

		player = character.player;
		pathfinder = player.pathfinder;

        actionSort = new WeightedActionSort();
	}

	/// <summary>
	/// Sets PathComplete as the callback, starts the search, then reads pathError at once. The
	/// result is whatever PathComplete recorded by then, and path is only replaced on success.
	/// </summary>
	private bool SearchPath( Vector3 position, float distance, ref NavMeshPath path )
	{
		pathfinder.pathCompleteCallback = new PathCompleteDelegate(PathComplete);
		pathfinder.SearchPath( character.NavAgent, character.position, position, distance );
		
		if(!pathError)
		{
			path = navPath;

			return true;
		}

		return false;
	}

	private void PathComplete( bool error, NavMeshPath path )
	{
		pathError = error;

		if(!error)
		{
			navPath = path;
		}
	}

	public WeightedAction CalcActions()
	{
        ruleset.ClearDebugRays();

        var objectives = player.GetObjectives(character);

        WeightedAction chosenAction = null;

        actions.Clear();
        for (int i = 0; i < objectives.Count; i++)
        {
            var objective = objectives[i];
            var bestAction = GetBestAction(objective);

            actions.Add(bestAction);
        }

        // Each objective contributes one entry; the first entry after sorting is chosen and the
        // loop below only logs.
        actions.Sort(actionSort);

        chosenAction = actions[0];

        for (int i = 0; i < actions.Count; i++)
        {
            Debug.Log("action " + actions[i].action + " " + actions[i].objective.type + " " + actions[i].weight);
        }
        Debug.Log("chosen action " + chosenAction.action + " " + chosenAction.objective.type + " " + chosenAction.weight);

        return chosenAction;
	}

	/// <summary>
	/// Returns the objective's position unless the grid has no cell there or that cell's weight is
	/// zero or less. In that case it returns the last point of a nav path that moveGrid.LimitPath
	/// trims by the run value, and falls back to the raw position if the search fails.
	/// </summary>
	protected Vector3 GetMoveTarget( AIObjective objective )
	{
		var moveGrid = player.moveGrid;
		Character targetChar = null;
		
		if (objective.type != AIObjectiveType.Map && objective.type != AIObjectiveType.Pickup)
		{
			targetChar = objective.target.GetComponent<Character>();
		}
		
		// Character targets stop at twice their radius, so radius 0.4 gives 0.8; map and pickup
		// targets use 0.5.
		float radius = targetChar != null ? targetChar.GetRadius() * 2 : 0.5f;
		var pos = objective.target.transform.position;
		NavMeshPath path = null;
		var target = objective.target.transform.position;
		var targetCell = moveGrid.FindCell(target);
		
		if (targetCell == null || targetCell.weight <= 0)
		{
			if (SearchPath(pos, radius, ref path))
			{
				int run = character.GetRun();
				var newPath = moveGrid.LimitPath(path.corners, run);

				target = newPath[newPath.Length - 1];
			}
		}
		
		return target;
	}

	/// <summary>
	/// Uses the walk value when the left-hand range item's moveRate is below MoveRate.Half.
	/// Otherwise, or with no item, it uses the run value.
	/// </summary>
	protected float GetIdealMoveLength()
	{
        var longArm = character.GetSlotRangeItem(ItemSlot.LeftHand);

		if(longArm != null && longArm.moveRate < MoveRate.Half)
		{
			return character.GetMove();
		}

		return character.GetRun();
	}

	/// <summary>
	/// Puts the character on the cell and averages GetRangeToHit over enemies within their visual
	/// range that are visible, ranged, not engaged, and have line of sight without cover. Two such
	/// enemies at 40 and 60 give (100 / 2) * 0.01 = 0.5; none gives 0.
	/// </summary>
	protected float GetEnemyShooterWeight( AIObjective objective, MoveCell cell )
	{
		var original = character.position;

        character.position = cell.position;

		var enemies = character.player.GetOpponents();

		float threat = 0;
		int count = 0;
		
		for (int i = 0; i < enemies.Length; i++)
		{
			var archetype = AIBehaviour.GetArchetype(enemies[i]);
			float dist = Vector3.Distance(character.position, enemies[i].position);
            if (dist > enemies[i].GetVisualRange())
            {
                continue;
            }

			if (enemies[i].hiddenState == HiddenState.Visible && archetype == AIArchetype.Ranged && 
				!enemies[i].inCombat && ruleset.HasLineOfSight(enemies[i], character) && 
				!ruleset.InCover(enemies[i], character))
			{
				int rtoHit = ruleset.GetRangeToHit(enemies[i], character);
				threat += rtoHit;
				count++;
			}
		}

		character.position = original;

		if (count > 0)
		{
			return (threat / count) * 0.01f;
		}

		return 0;
	}

	protected float GetEnemyChargerWeight( AIObjective objective, MoveCell cell )
	{
		return 0;
	}

    /// <summary>
    /// Default: None at the current position with weight 0.
    /// </summary>
    protected virtual WeightedAction GetBestAction(AIObjective objective)
    {
        var action = new WeightedAction(BehaviourActions.None, 0);
        action.objective = objective;
        action.Position = character.position;

        return action;
    }

	protected virtual List<WeightedAction> GetAvailableActionsFromObjective( AIObjective objective )
	{
		return null;
	}
	
	/// <summary>
	/// No left-hand item, or a close-combat one, counts as melee.
	/// </summary>
	public static AIArchetype GetArchetype( Character character )
	{
		var item = character.GetSlotRangeItem(ItemSlot.LeftHand);

		if(item != null && !item.CloseCombat())
		{
			return AIArchetype.Ranged;
		}

		return AIArchetype.Melee;
	}

    public static AIBehaviour AddBehaviour(GameObject obj, string type)
    {
        switch (type)
        {
            case "merc":
                return obj.AddComponent<MercBehaviour>();
            case "zombie":
                return obj.AddComponent<ZombieBehaviour>();
            default:
                return obj.AddComponent<AIBehaviour>();
        }
    }
}

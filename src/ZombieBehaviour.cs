/*
 * Chooses a zombie's action with the same cell-scoring loop as the mercenary, but with fewer
 * candidates and simpler scores. Only leader and character objectives produce Move, Charge or
 * Attack, and every objective also gets a None candidate worth 0. Moves ignore path length, cover
 * and ranged threat. Charges skip AttackCheck and the to-hit bonus, so closing distance drives
 * most choices.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZombieBehaviour : AIBehaviour 
{
    /// <summary>
    /// Map and pickup objectives end up with only the None candidate.
    /// </summary>
    protected override List<WeightedAction> GetAvailableActionsFromObjective(AIObjective objective)
    {
        var actions = new List<WeightedAction>();

        switch (objective.type)
        {
            case AIObjectiveType.Leader:
                if ((character.availableActions & Actions.Move) > 0)
                {
                    // A leader objective always yields Move, whatever the distance to the leader.
                    actions.Add(new WeightedAction(BehaviourActions.Move, 2));
                }
                break;
            case AIObjectiveType.Character:
                var enemy = objective.target.GetComponent<Character>();

                if ((character.availableActions & Actions.Move) > 0)
                {
                    // Base 1 with no skill bonus, below Charge at 3 and Attack at 4.
                    actions.Add(new WeightedAction(BehaviourActions.Move, 1));
                    
                    if (!character.inCombat && !enemy.Hidden)
                    {
                        actions.Add(new WeightedAction(BehaviourActions.Charge, 3));
                    }
                }
                if ((character.availableActions & Actions.Attack) > 0)
                {
                    actions.Add(new WeightedAction(BehaviourActions.Attack, 4));
                }
                break;
        }

        // Weight 0. A Move scores 1 plus 0.05 per unit of distance gained, so it beats staying put
        // unless it ends more than 20 units farther from the target.
        actions.Add(new WeightedAction(BehaviourActions.None, 0));

        return actions;
    }

    protected override WeightedAction GetBestAction(AIObjective objective)
    {
        var moveGrid = player.moveGrid;
        var cells = moveGrid.GetMoveList();
        var target = GetMoveTarget(objective);
        float originalDist = Vector3.Distance(character.position, target);
        float distStep = 0.5f;
        var actions = GetAvailableActionsFromObjective(objective);
        var enemy = objective.target.GetComponent<Character>();
        var currentCell = moveGrid.FindCell(character.position);

        for (int i = 0; i < cells.Count; i++)
        {
            var cell = cells[i];
            float dist = 0;

            // Clearing the shared cell lists drops the actions scored for the previous objective.
            cell.actions.Clear();

            foreach (var action in actions)
            {
                float weight = float.MinValue;
                BehaviourActions actionTarget = action.action;
                
                switch (action.action)
                {
                    case BehaviourActions.Move:
                        if (cell.weight > 0 && cell != currentCell)
                        {
                            // Example: base 1, with distance cut from 12 to 2, gives 1 + 10 * 0.5
                            // * 0.1 = 1.5.
                            dist = Vector3.Distance(cell.position, target);

                            weight = action.weight;
                            weight += (originalDist - dist) * distStep * 0.1f;
                        }
                        break;
                    case BehaviourActions.Charge:
                        if (cell.weight > 0)
                        {
                            var enemyDist = Vector3.Distance(enemy.position, cell.position);
                            
                            // Any reachable cell within attack range plus the enemy's radius
                            // qualifies; run 6 and path length 2 give 3.04.
                            if (enemyDist <= character.GetAttackRange() + enemy.GetRadius())
                            {
                                weight = action.weight;
                                weight += (character.GetRun() - cell.length) * 0.01f;
                            }
                        }
                        break;
                    case BehaviourActions.Attack:
                        // Flat weight 4, scored only on the current cell when already in combat
                        // range.
                        if (currentCell == cell && ruleset.OpponentInCombatRange(character, enemy))
                        {
                            weight = action.weight;
                        }
                        break;
                    case BehaviourActions.None:
                        if (currentCell == cell)
                        {
                            weight = action.weight;
                        }
                        break;
                }

                // Only actions that moved off the float.MinValue sentinel are stored.
                if (weight > float.MinValue)
                {
                    var newAction = new WeightedAction(actionTarget, weight);
                    newAction.objective = objective;
                    newAction.Position = cell.position;
                    newAction.length = cell.length;

                    cell.actions.Add(newAction);
                }
            }

            cell.actions.Sort(actionSort);
        }

        float highestWeight = float.MinValue;
        WeightedAction chosenAction = null;

        // Takes each sorted cell's first entry. Strict comparison keeps the earliest cell on ties,
        // and the result is null when no cell holds any action.
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].actions.Count > 0 && cells[i].actions[0].weight > highestWeight)
            {
                chosenAction = cells[i].actions[0];
                highestWeight = chosenAction.weight;
            }
        }

        return chosenAction;
    }
}

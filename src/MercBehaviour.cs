/*
 * Chooses a mercenary's action for one objective by scoring candidate actions against every cell
 * of the player's move grid. GetAvailableActionsFromObjective turns the objective type and the
 * character's availableActions flags into candidates with base weights. GetBestAction rebuilds
 * each cell's action list from these candidates, sorts it with actionSort, and returns the first
 * entry of the cell whose first entry weighs most. Fire scoring simulates a move and restores
 * position, move rate and move distance afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class MercBehaviour : AIBehaviour 
{
    /// <summary>
    /// Candidates hold only an action and a base weight, and GetBestAction adds the cell bonuses. A
    /// None candidate worth 1 is always appended, so the list is never empty.
    /// </summary>
    protected override List<WeightedAction> GetAvailableActionsFromObjective(AIObjective objective)
    {
        var actions = new List<WeightedAction>();

        switch (objective.type)
        {
            case AIObjectiveType.Map:
                // Bit test on the flags: movement candidates appear only while Move is still
                // available.
                if ((character.availableActions & Actions.Move) > 0)
                {
                    bool searchMove = true;
                    var spawn = objective.target.GetComponent<Spawn>();
                    var edge = objective.target.GetComponent<Edge>();
                    var occupy = objective.target.GetComponent<OccupyObjective>();

                    // Being inside the spawn or the occupy radius means taking cover instead of
                    // moving. Being inside the edge zone adds nothing, which leaves only None.
                    if (spawn && spawn.PointInSpawn(character.position))
                    {
                        searchMove = false;
                        actions.Add(new WeightedAction(BehaviourActions.Cover, 2));
                    }
                    else if (edge != null && edge.CharacterInEdge(character))
                    {
                        searchMove = false;
                    }
                    else if (occupy != null && occupy.CharacterInRadius(character))
                    {
                        searchMove = false;
                        actions.Add(new WeightedAction(BehaviourActions.Cover, 2));
                    }

                    if (searchMove)
                    {
                        actions.Add(new WeightedAction(BehaviourActions.Move, 2));
                    }
                }
                break;
            case AIObjectiveType.Leader:
                if ((character.availableActions & Actions.Move) > 0)
                {
                    int leaderRange = player.GetLeaderRange();
                    var leader = player.GetLeader();

                    // Move only when the leader is farther away than the allowed leader range.
                    if (leaderRange < Vector3.Distance(leader.position, character.position))
                    {
                        actions.Add(new WeightedAction(BehaviourActions.Move, 2));
                    }
                }
                break;
            case AIObjectiveType.Pickup:
                if ((character.availableActions & Actions.Move) > 0)
                {
                    float dist = Vector3.Distance(character.position, objective.target.transform.position);

                    // A pickup within walking range gets weight 2, a farther one gets 1.
                    actions.Add(new WeightedAction(BehaviourActions.Move, dist <= character.GetMove() ? 2 : 1));
                }
                break;
            case AIObjectiveType.Character:
                var enemy = objective.target.GetComponent<Character>();

                if ((character.availableActions & Actions.Move) > 0)
                {
                    // A ballistic skill of 40 raises the Move weight from 1 to 1.4.
                    float bsBonus = enemy.GetStatLine().BallisticSkill * 0.01f;
                    
                    actions.Add(new WeightedAction(BehaviourActions.Move, 1 + bsBonus));
                    
                    if (!character.inCombat && !enemy.Hidden)
                    {
                        actions.Add(new WeightedAction(BehaviourActions.Charge, 3));
                    }
                }
                if ((character.availableActions & Actions.Attack) > 0)
                {
                    actions.Add(new WeightedAction(BehaviourActions.Attack, 4));
                }

                if ((character.availableActions & Actions.RangeAttack) > 0)
                {
                    var longArm = character.GetSlotRangeItem(ItemSlot.LeftHand);
                    bool canShootEnemy = false;

                    // A close-combat left-hand item allows Fire only while engaged; any other item
                    // only when neither side is engaged.
                    if (longArm.CloseCombat())
                    {
                        canShootEnemy = character.inCombat;
                    }
                    else
                    {
                        canShootEnemy = !character.inCombat && !enemy.inCombat;
                    }

                    if (canShootEnemy)
                    {
                        actions.Add(new WeightedAction(BehaviourActions.Fire, 4));
                    }
                }
                if ((character.availableActions & Actions.Reload) > 0)
                {
                    actions.Add(new WeightedAction(BehaviourActions.Reload, 2));
                }
                break;
        }

        actions.Add(new WeightedAction(BehaviourActions.None, 1));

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

            // Cells are shared grid objects, so each call replaces the previous objective's
            // entries. The returned action is a separate object and survives this.
            cell.actions.Clear();

            bool isInCover = Map.PointInCover(cell.position);

            foreach (var action in actions)
            {
                // float.MinValue marks an action as not applicable; only weights above it are
                // stored on the cell.
                float weight = float.MinValue;
                BehaviourActions actionTarget = action.action;

                switch (action.action)
                {
                    case BehaviourActions.Move:
                        // Needs a reachable cell other than the current one, with a path no longer
                        // than GetIdealMoveLength. Example: base 2, with distance to the target
                        // cut from 10 to 4, adds 6 * 0.5 * 0.1 = 0.3, and cover adds 0.2, giving
                        // 2.5 before threat penalties.
                        if (cell.weight > 0 && cell != currentCell)
                        {
                            dist = Vector3.Distance(cell.position, target);

                            if (cell.length <= GetIdealMoveLength())
                            {
                                weight = action.weight;
                                weight += (originalDist - dist) * distStep * 0.1f;
                                weight += (isInCover) ? 0.2f : 0;
                                weight -= GetEnemyShooterWeight(objective, cell);
                                weight -= GetEnemyChargerWeight(objective, cell);
                            }
                        }
                        break;
                    case BehaviourActions.Cover:
                        if (cell.weight > 0 && currentCell != cell && isInCover)
                        {
                            weight = action.weight;
                            // Shorter paths score higher: run 8 and path length 3 add 0.5.
                            weight += (character.GetRun() - cell.length) * 0.1f;
                            weight -= GetEnemyShooterWeight(objective, cell);
                        }
                        break;
                    case BehaviourActions.Charge:
                        if (cell.weight > 0)
                        {
                            var enemyDist = Vector3.Distance(enemy.position, cell.position);

                            // The cell must bring the enemy within attack range plus its radius,
                            // and AttackCheck must pass from there. A melee to-hit of 50 and 5
                            // spare run add 0.5 and 0.05.
                            if (enemyDist <= character.GetAttackRange() + enemy.GetRadius())
                            {
                                if (ruleset.AttackCheck(cell.position, enemy.position))
                                {
                                    weight = action.weight;
                                    weight += ruleset.GetMeleeToHit(character, enemy) * 0.01f;
                                    weight += (character.GetRun() - cell.length) * 0.01f;
                                }
                            }
                        }
                        break;
                    case BehaviourActions.Attack:
                        // Scored only on the current cell, and only when the enemy is already in
                        // combat range.
                        if (currentCell == cell && ruleset.OpponentInCombatRange(character, enemy))
                        {
                            weight = action.weight;
                            weight += ruleset.GetMeleeToHit(character, enemy) * 0.01f;
                        }
                        break;
                    case BehaviourActions.Fire:
                        if (currentCell == cell && player.CanShootOpponent(character, enemy))
                        {
                            int rToHit = ruleset.GetRangeToHit(character, enemy);
                            var nearestEnemy = player.FindNearestOpponent(character);

                            // Shooting from here needs a to-hit of at least 25 and the target must
                            // be the nearest opponent; to-hit 40 turns base 4 into 4.4.
                            if (rToHit >= 25 && nearestEnemy == enemy)
                            {
                                weight = action.weight;
                                weight += rToHit * 0.01f;
                                weight -= GetEnemyShooterWeight(objective, cell);
                                weight -= GetEnemyChargerWeight(objective, cell);
                            }
                        }
                        else if (cell.weight > 0 && (character.availableActions & Actions.Move) > 0)
                        {
                            var longArm = character.GetSlotRangeItem(ItemSlot.LeftHand);
                            var cellMoveRate = character.GetMoveRate(cell.length);

                            if (cellMoveRate <= longArm.moveRate)
                            {
                                Vector3 oldPos = character.position;
                                MoveRate oldMove = character.lastMoveRate;
                                int oldDist = character.lastMoveDistance;

                                // Places the character on the cell with the implied rate and
                                // distance, so the ruleset and player checks see the state after
                                // the move. All three values are restored below.
                                character.position = cell.position;
                                character.lastMoveRate = cellMoveRate;
                                character.lastMoveDistance = (int)cell.length;

                                if (!ruleset.OpponentInCombatRange(character, enemy) && player.CanShootOpponent(character, enemy))
                                {
                                    int rToHit = ruleset.GetRangeToHit(character, enemy);
                                    var nearestEnemy = player.FindNearestOpponent(character);

                                    if (rToHit >= 25 && nearestEnemy == enemy)
                                    {
                                        // Stored as a Move to this cell, weighted by the shot it
                                        // sets up.
                                        actionTarget = BehaviourActions.Move;
                                        weight = action.weight;
                                        weight += rToHit * 0.01f;
                                    }
                                }
                                
                                character.position = oldPos;
                                character.lastMoveRate = oldMove;
                                character.lastMoveDistance = oldDist;
                            }

                            // If no shot was found, weight is still float.MinValue. Subtracting a
                            // small penalty rounds back to that value, so the cell still gets no
                            // entry.
                            weight -= GetEnemyShooterWeight(objective, cell);
                            weight -= GetEnemyChargerWeight(objective, cell);
                        }
                        break;
                    case BehaviourActions.Reload:
                    // Reload and None share one rule: current cell only, plus 0.2 in cover.
                    case BehaviourActions.None:
                        if (currentCell == cell)
                        {
                            weight = action.weight;
                            weight += (isInCover) ? 0.2f : 0;
                        }
                        break;
                }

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

        // Compares only each cell's first sorted entry. On equal weights the earlier cell wins,
        // and null is returned when no cell has any entry.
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

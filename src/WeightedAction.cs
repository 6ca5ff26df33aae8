/*
 * Stores candidate AI actions with a weight, an optional objective and a position, sorts them by
 * weight from highest to lowest, and pairs an objective type with its target object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeightedAction
{
    public float weight;
    public BehaviourActions action;
    public AIObjective objective;
    public float length;

    public WeightedAction(BehaviourActions action, float weight)
    {
        this.action = action;
        this.weight = weight;
    }

    public Character GetOpponent()
    {
        // Objective must be assigned before calling. Only Head objectives yield a Character, taken
        // from the target; other types return null.
        return (objective.type == AIObjectiveType.Head) ? objective.target.GetComponent<Character>() : null;
    }

    public Vector3 Position { get; set; }
}

public class WeightedActionSort : IComparer<WeightedAction>
{
    /// <summary>
    /// For weights 2 and 5, CompareTo gives -1, and negating it gives 1, so the action weighted 5
    /// sorts first.
    /// </summary>
    public int Compare(WeightedAction a, WeightedAction b)
    {
        // -1 multiply to show decending order
        return a.weight.CompareTo(b.weight) * -1;
    }
}

public class AIObjective
{
    public AIObjectiveType type;
    public GameObject target;

    public AIObjective(AIObjectiveType type, GameObject target)
    {
        this.type = type;
        this.target = target;
    }

}

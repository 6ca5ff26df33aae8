/*
 * Records one character's AI decision: each objective it weighs, the weighted actions scored for
 * it and the move cells tied to them. It then logs the chosen action and draws that action's cells
 * as colored gizmos. Calls must run in order: StartTracking clears the state, AddObjective
 * registers an objective before AddObjectiveAction or AddMoveList refer to it, and StopTracking
 * sets the chosen entry that OnDrawGizmos reads. The tracking methods do nothing while the
 * component is disabled, but gizmo drawing still uses the last chosen entry.
 */
using System.Collections.Generic;
using UnityEngine;

internal class ObjectiveData
{
	public List<WeightedActionData> actions = new List<WeightedActionData>();
}

internal class WeightedActionData
{
	public WeightedAction action;
	public List<MoveCell> moveList;
}

public class AIDebug : MonoBehaviour
{
	/// <summary>
	/// One entry per objective, holding every weighted action recorded for it; cleared by
	/// StartTracking at the start of each decision.
	/// </summary>
	private Dictionary<AIObjective, ObjectiveData> objectives = new Dictionary<AIObjective, ObjectiveData>();
	private Character currentCharacter;
	private WeightedActionData chosenAction;

	private void Update()
	{
	}

	public void StartTracking(Character character)
	{
		if (enabled)
		{
			currentCharacter = character;
			objectives.Clear();
			chosenAction = null;
		}
	}

	public void AddObjective(AIObjective objective)
	{
		if (enabled)
		{
			// Dictionary.Add throws on a key already present, so each objective can be added only
			// once per tracking pass.
			objectives.Add(objective, new ObjectiveData());
		}
	}

	public void AddObjectiveAction(WeightedAction action)
	{
		if (enabled)
		{
			WeightedActionData a = new WeightedActionData();
			a.action = action;
			// The indexer throws KeyNotFoundException unless action.objective was first registered
			// through AddObjective.
			objectives[action.objective].actions.Add(a);
		}
	}

	public void AddMoveList(AIObjective objective, BehaviourActions action, List<MoveCell> moveList)
	{
		if (enabled)
		{
			ObjectiveData d = objectives[objective];
			// Every entry whose action kind matches gets the list, so two entries of the same kind
			// would each receive a copy.
			for (int j = 0; j < d.actions.Count; j++)
			{
				var a = d.actions[j].action.action;
				if (a == action)
				{
					// Copying keeps the recorded cells fixed even if the caller later changes or
					// reuses its own list.
					d.actions[j].moveList = new List<MoveCell>(moveList);
				}
			}
		}
	}

	public void StopTracking(WeightedAction action)
	{
		if (enabled)
		{
			string target = string.Empty;
			if (action.objective.type == AIObjectiveType.Character ||
				action.objective.type == AIObjectiveType.Assist)
			{
				Character targetChar = action.objective.target.GetComponent<Character>();
				target = targetChar.name;
			}

			Debug.Log(currentCharacter.name + " chose action " + action.action + " for objective " + action.objective.type + " " + target);

			var actions = objectives[action.objective].actions;
			// Find returns the first recorded entry for this action, or null if none was recorded.
			chosenAction = actions.Find(x => x.action == action);
			// Looks for a Fire option among the actions scored for this objective, to flag a turn
			// where firing was possible but something else was chosen.
			var fireAction = actions.Find(x => x.action.action == BehaviourActions.Fire);
			if (fireAction != null && chosenAction.action.action != BehaviourActions.Fire)
				Debug.Log("could have fired, but didn't?");
		}
	}

	private void OnDrawGizmos()
	{
		if (chosenAction != null)
		{
			var moveList = chosenAction.moveList;

			// draw weight
			for (int j = 0; j < moveList.Count; j++)
			{
				// Weights are scaled from 0 up to the first cell's weight, with negatives clamped
				// to 0. Example: first weight 8 and cell weight 4 give a = 0.5, so the hue is 60
				// of 360 (yellow), while weight 8 gives green and 0 gives red.
				float min = 0f;
				float max = moveList[0].weight;
				float a = (Mathf.Max(0f, moveList[j].weight) - min) / (max - min);
				Gizmos.color = Color.HSVToRGB((120.0f * a) / 360.0f, 1.0f, 1.0f);
				// A flat 2 by 2 cube drawn 0.2 above the cell's position.
				Gizmos.DrawCube(moveList[j].position + new Vector3(0, 0.2f, 0), new Vector3(2, 0.1f, 2));
			}
		}
	}
}

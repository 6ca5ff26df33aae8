/*
 * Replays a recorded battle by driving a player from a stack of ActionEvents instead of live
 * input. Each time actions are checked, the top event is consumed only when it belongs to this
 * player and its active character; the event is then turned into a ruleset resolution that is
 * queued on the BattleController. Turn start waits for the active character's ready callback,
 * builds the move grid, resolves stun, rout and mental checks, then resumes the same
 * check-and-process loop. The events stack must be assigned before Init, which records its size to
 * number replayed events.
 */
using UnityEngine;
using UnityEngine.AI;
using System;
using System.Collections;
using System.Collections.Generic;

public class HistoricPlayer : Player
{
	/// <summary>
	/// Player slot this instance replays; events are matched against it, and slot 0 is treated as
	/// the local player.
	/// </summary>
	public int index;

	/// <summary>
	/// Recorded actions, top first; popped as they are replayed.
	/// </summary>
	public Stack<ActionEvent> events;
	/// <summary>
	/// Initial size of events, used only to number replayed events in the log.
	/// </summary>
	private int actionCount; 

	public HistoricPlayer()
	{
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Init(BattleController battleController, WarbandData warband)
	{
		base.Init(battleController, warband);

		if (index == 0)
		{
			this.IsLocal = true;
		}

		this.actionCount = events.Count;
	}

	public override void StartGame()
	{
		base.StartGame();
	}

	public override void CheckActions()
	{
		// The top event is only peeked, so an event for another player or character stays until
		// that one is active; for now this character is given no available actions.
		if (events.Count > 0)
		{
			ActionEvent action = events.Peek();

			if (action.playerIndex == this.index && action.characterIndex == this.characters.IndexOf(activeCharacter))
			{
				HandleAction();
			}
			else
			{
				activeCharacter.availableActions = Actions.None;
			}
		}

		// Queued actions are processed before base behaviour runs, so a just-handled event
		// resolves first.
		if (battleController.ActionsQueued())
		{
			battleController.ProcessActions();
		}
		else
		{
			base.CheckActions();
		}
	}

	public override void StartTurn()
	{
		base.StartTurn();

		this.target = null;
		// FinishStartTurn runs when the character reports ready; it is unsubscribed in
		// FinishStartTurnRoutine so it fires once per turn.
		this.activeCharacter.readyCallback += new ReadyDelegate(FinishStartTurn);
	}


	protected override IEnumerator FinishStartTurnRoutine()
	{
		// Build Move
		yield return this.moveGrid.BuildMoveList(activeCharacter);

		ResolveStunned();
		// All-alone checks are skipped for a player that routs this turn.
		if (!ResolveRout())
		{
			CheckAllAlone();
		}

		CheckMentalEffects();

		this.activeCharacter.readyCallback -= new ReadyDelegate(FinishStartTurn);

		if (battleController.ActionsQueued())
		{
			battleController.ProcessActions();
		}
		else
		{
			CheckActions();
		}
	}

	public override void EndTurn()
	{
		base.EndTurn();
	}

	private void HandleAction()
	{
		// Counts events already consumed: with 10 recorded and 7 still stacked, this logs 3, the
		// zero-based number of the one being popped.
		Debug.Log ("eventNumber: " + (actionCount-events.Count));
		ActionEvent actionEvent = events.Pop();

		// Event types without a case are popped and dropped.
		switch (actionEvent.type)
		{
			case Actions.Move:
				HandleMove(actionEvent);
				break;
			case Actions.Attack:
				HandleAttack(actionEvent);
				break;
			case Actions.RangeAttack:
				HandleRangeAttack(actionEvent);
				break;
			case Actions.Reload:
				HandleReload(actionEvent);
				break;
			case Actions.Rout:
				HandleRetreat(actionEvent);
				break;
		}
	}

	/*
	 * MOVE
	 */
	private void HandleMove(ActionEvent actionEvent)
	{
		this.destination = actionEvent.destination;
		this.activeCharacter.charging = actionEvent.charging;

		pathfinder.pathCompleteCallback = new PathCompleteDelegate(PathComplete);
		pathfinder.SearchPath(this.activeCharacter.NavAgent, this.activeCharacter.position, this.destination, 0.5f);

		this.target = battleController.GetCharacter(actionEvent.targetPlayerIndex, actionEvent.targetIndex);

		StartMove();
	}

	public override void StartMove()
	{
		if (BreakFromCombatAttacks(activeCharacter))
		{
			return;
		}

		ActionInfo actionInfo = this.ruleset.ResolveMove(this.activeCharacter, target);
		// The move is queued whether or not it succeeded; only success spends the Move action and
		// records the distance.
		battleController.AddAction(Actions.Move, this.activeCharacter, this.target, actionInfo);
		if (actionInfo.result)
		{
			this.activeCharacter.availableActions &= ~(Actions.Move);
			// Distance is truncated before comparing: with GetMove() 4, 6.7 becomes 6 and is a
			// Run, while 4.9 becomes 4, not above 4, and is a Move.
			this.activeCharacter.lastMoveRate = (int)travelledDistance > this.activeCharacter.GetMove() ? MoveRate.Run : MoveRate.Move;
			this.activeCharacter.lastMoveDistance = (int)travelledDistance;

			CheckAmbush(activeCharacter);
		}
	}

	protected override void MoveFinished(GameObject sender)
	{
		base.MoveFinished(sender);
	}

	/*
	 * ATTACK
	 */
	private void HandleAttack(ActionEvent actionEvent)
	{
		this.target = battleController.GetCharacter(actionEvent.targetPlayerIndex, actionEvent.targetIndex);

		StartAttack();
	}

	public override void StartAttack()
	{
		base.StartAttack();

		// A reaction attack takes over and the recorded attack is not queued.
		if (ReactionAttack(activeCharacter, target))
		{
			return;
		}

		ActionInfo actionInfo = this.ruleset.ResolveAttack(this.activeCharacter, this.target, false);
		battleController.AddAction(Actions.Attack, this.activeCharacter, this.target, actionInfo);
	}

	/*
	 * RANGE ATTACK
	 */
	private void HandleRangeAttack(ActionEvent actionEvent)
	{
		this.target = battleController.GetCharacter(actionEvent.targetPlayerIndex, actionEvent.targetIndex);

		StartRangeAttack();
	}

	public override void StartRangeAttack()
	{
		base.StartRangeAttack();
		
		ActionInfo actionInfo = this.ruleset.ResolveRangeAttack(this.activeCharacter, this.target, false);
		battleController.AddAction(Actions.RangeAttack, this.activeCharacter, this.target, actionInfo);
	}

	/*
	 * RELOAD
	 */
	private void HandleReload(ActionEvent actionEvent)
	{
		StartReload();
	}

	public override void StartReload()
	{
		base.StartReload();
		// Reload needs no target or ruleset result.
		battleController.AddAction(Actions.Reload, this.activeCharacter, null, null);
	}

	/*
	 * RETREAT
	 */
	private void HandleRetreat(ActionEvent actionEvent)
	{
		StartRetreat();
	}

	public void StartRetreat()
	{
		this.isRouted = true;

		// A rout always succeeds, so a result is built here instead of asking the ruleset.
		ActionInfo actionInfo = new ActionInfo(); 
		actionInfo.result = true; 
		battleController.AddAction(Actions.Rout, this.activeCharacter, null, actionInfo);
	}
}

/*
 * An AI player that plays its characters' turns without input. StartTurn clears the target and
 * hooks FinishStartTurn to the character's ready callback. FinishStartTurnRoutine builds the move
 * grid, resolves stun, rout and mental effects and sorts opponents by distance, then either
 * processes queued actions or calls CheckActions. CheckActions masks out disabled actions and
 * calls Think while any action remains. Each Start method resolves its action through the ruleset,
 * adds and records it with the battle controller, then calls ProcessActions. GetObjectives builds
 * the map, opponent, leader and pickup objectives the AI weighs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIPlayer : Player
{
		/// <summary>
		/// Opponents ordered nearest first; rebuilt at each turn start by FindNearestOpponents.
		/// </summary>
		private List<Character> targets;

		public bool alwaysPassRout = false;

		// we can disable move/attack/shoot, which is useful for dice testing
		public bool canMove = true;
		public bool canAttack = true;
		public bool canShoot = true;

		protected override void Awake ()
		{
				base.Awake ();

				// Created once here so each turn refills the same list instead of allocating a new
				// one.
				this.targets = new List<Character> ();
		}

		public override void Init (BattleController battleController, WarbandData warband)
		{
				base.Init (battleController, warband);

				for (int i = 0; i < characters.Count; i++) {
						characters [i].AffectFogOfWar (false);
				}
		}

		public override void StartGame ()
		{
				base.StartGame ();
		}

		public override void StartMove ()
		{
				base.StartMove ();

				// if breaking from combat, AI should skip requesting move, since there's nothing it can do!
				if (!BreakFromCombatAttacks (activeCharacter)) {
						// The move is resolved, queued and recorded first. Each later step runs
						// only if the one before passed: a successful move, no ambush, no reaction
						// attack, and a charging character. Only then is an attack queued straight
						// after the move.
						ActionInfo moveInfo = ruleset.ResolveMove (activeCharacter, target);
						ActionData action = battleController.AddAction (Actions.Move, activeCharacter, target, moveInfo);

						// log action so that the ruleset processes it
						battleController.RecordAction (action);

						if (moveInfo.result) {
								if (!CheckAmbush (activeCharacter)) {
										if (!ReactionAttack (activeCharacter, target)) {
												if (activeCharacter.charging) {
														// using StartAttack() will stop the routine in Character instead of waiting
														// for the target to be resolved
														base.StartAttack ();

														ActionInfo attackInfo = ruleset.ResolveAttack (activeCharacter, target);
														ActionData attackAction = battleController.AddAction (Actions.Attack, activeCharacter, target, attackInfo);

														battleController.RecordAction (attackAction);
												}
										}
								}
						}
				}

				// Reached on every branch, including a break from combat, so anything queued above
				// is always processed.
				battleController.ProcessActions ();
		}
  
		protected override void MoveFinished (GameObject sender)
		{
				base.MoveFinished (sender);
		}

		public override void CheckActions ()
		{
				if (!canMove) {
						// Clears only the Move bit and leaves the other action flags as they were.
						activeCharacter.availableActions &= ~Actions.Move;
				}

				if (!canAttack) {
						activeCharacter.availableActions &= ~Actions.Attack;
				}

				if (!canShoot) {
						activeCharacter.availableActions &= ~Actions.RangeAttack;
				}

				// With no opponent left standing there is nothing to act on, so the turn ends and the
				// ruleset can end the game.
				if (ruleset.GetOpponents (this).Length == 0) {
						activeCharacter.availableActions = Actions.None;
				}

				// Runs after the masks so the base check sees only the actions still allowed.
				base.CheckActions ();

				// Think runs only if some action bit survives both the masks and the base check.
				if (activeCharacter.availableActions != Actions.None) {
						Think ();
				}
		}

		public override void StartTurn ()
		{
				base.StartTurn ();

				// Cleared so a target from the previous turn is not carried into this one.
				this.target = null;
				
				// Paired with the removal in FinishStartTurnRoutine; without that removal the
				// handler would pile up across turns.
				activeCharacter.readyCallback += FinishStartTurn;
		}

		protected override IEnumerator FinishStartTurnRoutine ()
		{
				// Waits for the move list before any resolution step that needs it.
				yield return moveGrid.BuildMoveList (activeCharacter);

				ResolveStunned ();

				// Cannot recover from rout? Then we are definitely all alone! We can't even move.
				if (!ResolveRout ()) {
						CheckAllAlone ();
				}

				CheckMentalEffects ();

				FindNearestOpponents (activeCharacter, activeCharacter.GetVisualRange ());
				
				activeCharacter.readyCallback -= FinishStartTurn;

				// If the resolution steps above queued actions, those are processed instead;
				// otherwise the AI picks its action through CheckActions.
				if (battleController.ActionsQueued ()) {
						battleController.ProcessActions ();
				} else {
						CheckActions ();
				}
		}

		public override void EndTurn ()
		{
				base.EndTurn ();
		}

		public override void StartAttack ()
		{
				base.StartAttack ();
		
				// A reaction attack takes the place of the normal attack; either way
				// ProcessActions follows.
				if (!ReactionAttack (activeCharacter, target)) {
						ActionInfo attackInfo = ruleset.ResolveAttack (activeCharacter, target);
						ActionData action = battleController.AddAction (Actions.Attack, activeCharacter, target, attackInfo);

						battleController.RecordAction (action);
				}

				battleController.ProcessActions ();
		}

		public override void StartRangeAttack ()
		{
				base.StartRangeAttack ();

				ActionInfo shootInfo = ruleset.ResolveRangeAttack (activeCharacter, target);
				ActionData action = battleController.AddAction (Actions.RangeAttack, activeCharacter, target, shootInfo);

				battleController.RecordAction (action);
				battleController.ProcessActions ();
		}

		public override void StartReload ()
		{
				base.StartReload ();

				// Reload data storage
				ActionData action = battleController.AddAction (Actions.Reload, activeCharacter, null, null);
				battleController.RecordAction (action);

				battleController.ProcessActions ();
		}

		private void FindNearestOpponents (Character character, float range)
		{
				targets.Clear ();
				for (int j = 0; j < opponents.Length; j++) {
						targets.Add (opponents [j]);
				}

				// The array holds the candidates while targets is emptied to serve as both the
				// output and the set of opponents already placed.
				Character[] bestList = targets.ToArray ();
				targets.Clear ();

				// Selection sort by distance: each pass adds the nearest opponent not yet placed.
				// Example: distances A 5, B 2, C 9 give targets B, A, C.
				for (int j = 0; j < bestList.Length; j++) {
						float minDist = float.MaxValue;
						int index = 0;
						for (int i = 0; i < bestList.Length; i++) 
						{
								Character opponent = bestList [i];
								float dist = Vector3.Distance (character.position, opponent.position);
								if (dist < minDist && !targets.Contains (opponent)) {
										minDist = dist;
										index = i;
								}
						}

						targets.Add (bestList [index]);
				}
		}

		private void OnDrawGizmos ()
		{
				Gizmos.color = Color.red;
				// Red sphere at the move destination, yellow sphere 4 units above the leader, and
				// a cyan wire sphere showing the leader range.
				Gizmos.DrawSphere (destination, 1);

				var leader = GetLeader ();
				if (leader != null) {
						Gizmos.color = Color.yellow;
						Gizmos.DrawSphere (new Vector3 (leader.position.x, leader.position.y + 4, leader.position.z), 2);
		     
						Gizmos.color = Color.cyan;
						Gizmos.DrawWireSphere (leader.position, GetLeaderRange ());
				}
		
		}

		public override void SetLastKnownPosition (Vector3 position)
		{
				base.SetLastKnownPosition (position);
		}

		public override List<AIObjective> GetObjectives (Character currentCharacter)
		{
				List<AIObjective> list = new List<AIObjective> ();

				// only 1 type of map objective exists at a time
				Objective objective = Scenario.Instance.GetObjective (this);
				if (objective != null) {
						// A map objective from the scenario comes first; the defender fallback
						// runs only when the scenario gives none.
						list.Add (new AIObjective (AIObjectiveType.Map, objective.gameObject));
				} else if (defender) { // defender types
						switch (Scenario.Instance.type) {
						case ScenarioType.Breakthrough:
						case ScenarioType.DefendTheFind:
								// In these two scenario types a defender without a map objective
								// treats its own spawn as the map objective.
								list.Add (new AIObjective (AIObjectiveType.Map, spawn.gameObject));
								break;
						}
				}

				Character[] c = GetOpponents ();
				for (int i = 0; i < c.Length; i++) {
						list.Add (new AIObjective (AIObjectiveType.Character, c [i].gameObject));
				}
		
				// A leader has no leader objective of its own; every other character gets one
				// pointing at the leader.
				if (!currentCharacter.Leader) {
						list.Add (new AIObjective (AIObjectiveType.Leader, GetLeader ().gameObject));
				}

				// pickups
				GameObject[] pickups = GameObject.FindGameObjectsWithTag ("Pickup");
				for (int i = 0; i < pickups.Length; i++) {
						list.Add (new AIObjective (AIObjectiveType.Pickup, pickups [i].gameObject));
				}

				return list;
		}
}

/*
 * Drives the human player's side of a battle turn. Clicks from the input handler become path
 * searches or target choices, and the player picks an action from a radial menu. Each chosen
 * action is resolved through the ruleset and added to the battle controller, which records and
 * processes it. StartTurn resets the turn's state and subscribes FinishStartTurn to the active
 * character's readyCallback. FinishStartTurnRoutine then builds the move grid and either processes
 * queued actions or calls CheckActions, which chooses the menu. actionList holds the buttons being
 * built and oldActions the previous set. In tutorial battles, currentTurn selects one of three
 * scripted steps and limits which clicks count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Events;

public class LocalPlayer : Player
{
		MoveLine line;
		CameraScript cam;
		TargetInfo targetInfo;
		InputHandler input;
		/// <summary>
		/// The character most recently chosen by a melee, charge or ranged selection. CheckActions
		/// uses it to offer the same attack or shot again after the previous action.
		/// </summary>
		Character lastTarget;
		/// <summary>
		/// True when the pending move ends within melee reach of the target. AttackAction then
		/// starts a move instead of a plain attack, and StartMove copies the flag into the
		/// character's charging state.
		/// </summary>
		bool moveAttack;

		/// <summary>
		/// The point sent to the path search. For a target, it is replaced by the charge position
		/// when the move grid finds one.
		/// </summary>
		Vector3 targetPosition;

		RadialMenu _radialMenu;
		/// <summary>
		/// Found by tag on first use and then cached, so the tagged object must exist by then.
		/// </summary>
		RadialMenu radialMenu {
			get {
					if (_radialMenu == null) {
							GameObject d = GameObject.FindGameObjectWithTag ("RadialMenu");
							_radialMenu = d.GetComponent<RadialMenu> ();
					}
					return _radialMenu;
			}
		}

		/// <summary>
		/// Pick only acts in Base. Shoot and Pouch are set while those menus are open, and None
		/// when the menu is hidden.
		/// </summary>
		ActionState currentState;

		/// <summary>
		/// The last complete path from PathComplete. It is cleared at turn start, on cancel, or
		/// when a search fails.
		/// </summary>
		NavMeshPath lastPath;

		CharacterDisplay _characterDisplay;
		/// <summary>
		/// Found by tag and cached in the same way as the radial menu.
		/// </summary>
		CharacterDisplay characterDisplay {
			get {
					if (_characterDisplay == null) {
							GameObject d = GameObject.FindGameObjectWithTag ("CharacterDisplay");
							_characterDisplay = d.GetComponent<CharacterDisplay> ();
					}
					return _characterDisplay;
			}
		}

		/// <summary>
		/// oldActions keeps the previous button set and actionList the one being built.
		/// PopulateButtons compares them element by element to decide whether the menu must be
		/// rebuilt.
		/// </summary>
		List<RadialActions> oldActions = new List<RadialActions> ();
		List<RadialActions> actionList = new List<RadialActions> ();

		// Tutorials
		GameObject blocker;
		GameObject moveIndicator;

		CharacterDialog npcDialog;
		/// <summary>
		/// Counts this player's ended turns. In tutorial battles, 0 is the move step, 1 the shoot
		/// step and 2 the attack step, and LimitPick and PathComplete branch on it.
		/// </summary>
		int currentTurn;
		/// <summary>
		/// Created only in tutorial battles and indexed by currentTurn.
		/// </summary>
		List<System.Collections.IEnumerator> tutorialSequence;

		/// <summary>
		/// Resolves scene objects by tag. The tutorial Blocker and MoveHint are optional and start
		/// hidden. The MoveLine, MainCamera, TargetInfo and InputHandler tags must exist. A
		/// TargetPicker is spawned from Resources when none is in the scene.
		/// </summary>
		protected override void Awake ()
		{
				base.Awake ();

				gameObject.tag = "Player";
				IsLocal = true;

				blocker = GameObject.Find ("Blocker");
				if (blocker) {
						blocker.SetActive (false);
				}

				moveIndicator = GameObject.Find ("MoveHint");
				if (moveIndicator != null) {
						moveIndicator.SetActive (false);
				}

				line = GameObject.FindGameObjectWithTag ("MoveLine").GetComponent<MoveLine> ();
				cam = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<CameraScript> ();
				targetInfo = GameObject.FindGameObjectWithTag ("TargetInfo").GetComponent<TargetInfo> ();

				GameObject picker = GameObject.FindGameObjectWithTag ("TargetPicker");
				if (picker == null) {
						GameObject.Instantiate ((GameObject)Resources.Load ("TargetPicker"));
				}

				input = GameObject.FindGameObjectWithTag ("InputHandler").GetComponent<InputHandler> ();
				input.Init ();
		}

		public override void Init (BattleController battleController, WarbandData warband)
		{
				base.Init (battleController, warband);

				// Tutorial battles add an extra agent character built from the warband template,
				// using the template's first two colours. It is parented under this player, and
				// its Wounds are added to startingHP so the total includes it.
				if (BattleController.tutorialBattle) {
						// Generate new agent character
						WarbandTemplateData warbandData = WarbandTemplate.Instance.GetWarbandTemplate (warband.type);
						WarriorTemplateData template = warbandData.GetWarriorTemplate ("agent");
						CharacterData data = warbandData.GenerateCharacter ("agent");
						data.customColors.Clear ();
						data.customColors.Add (ColorData.FromColor (template.colours.Get (0)));
						data.customColors.Add (ColorData.FromColor (template.colours.Get (1)));
						
						GameObject characterObject = GameObject.Instantiate ((GameObject)Resources.Load ("Character"));
						Character character = characterObject.GetComponent<Character> ();
						character.player = this;
						character.Load (warbandData, data);

						startingHP += character.GetStatLine ().Wounds;
						
						characterObject.transform.SetParent (gameObject.transform);
						characters.Add (character);

						GameObject npcdiag = GameObject.Find ("TutorialNPCDialog");
						npcDialog = npcdiag.GetComponent<CharacterDialog> (); 

						// The order here matches currentTurn: move, then shoot, then attack.
						tutorialSequence = new List<System.Collections.IEnumerator> ();
						tutorialSequence.Add (moveTutorial ());
						tutorialSequence.Add (shootTutorial ());
						tutorialSequence.Add (attackTutorial ());
				}
		}

		protected override void Start ()
		{
				base.Start ();

				// The display stays hidden until a turn starts and FinishStartTurnRoutine shows
				// it.
				characterDisplay.gameObject.SetActive (false);
		}

		// Update is called once per frame
		protected override void Update ()
		{

		}

		public override void StartGame ()
		{
				base.StartGame ();

				// Focus camera on player leader
				Character leader = GetLeader ();
				// The camera starts on the leader, using the spawn's camera facing.
				cam.SetTarget (leader.transform.position);
				cam.SetAngle (spawn.GetCameraFacing ());
				cam.SetTime (1.0f);
		}

		public override void AlignCamera ()
		{
				cam.SetTarget (spawn.transform.position);
				cam.SetAngle (spawn.GetCameraFacing ());
				cam.SetTime (1.0f);
		}

		public override void StartTurn ()
		{
				// Clears all selection state so that nothing from the previous turn carries into
				// this one.
				base.StartTurn ();
				input.Active = true;

				moveAttack = false;
				target = null;
				lastTarget = null;
				oldActions.Clear ();
				actionList.Clear ();
				lastPath = null;

				// Setup continues once the character reports ready. FinishStartTurnRoutine removes
				// this handler again, so it runs once per turn.
				activeCharacter.readyCallback += FinishStartTurn;
		}

		// Be aware that FinishStartTurnRoutine is in the base, Player class
		protected override System.Collections.IEnumerator FinishStartTurnRoutine ()
		{
				// The move grid for the active character must finish building before highlights or
				// the menu rely on it.
				yield return moveGrid.BuildMoveList (activeCharacter);
				SetSelectedHighlight (true);

				characterDisplay.Show (activeCharacter);
				characterHUD.Hide ();

				cam.SetTarget (activeCharacter.gameObject);

				activeCharacter.readyCallback -= FinishStartTurn;
				characterDisplay.Refresh ();
				characterDisplay.RefreshStatus ();
				BattleController.ShowHint ("turnorder");
				BattleController.ShowHint ("playerselect");
				ResolveStunned ();

				// Check to rout all alone first
				if (!ResolveRout ()) {
						CheckAllAlone ();
				}

				CheckMentalEffects ();

				// If the battle controller already has actions queued, those are processed and no
				// menu is built now.
				if (battleController.ActionsQueued ()) {
						battleController.ProcessActions ();
				} else {
						CheckActions ();				
				}

				// Because currentTurn counts ended turns, only a tutorial's first three turns run
				// a scripted step.
				if (BattleController.tutorialBattle && currentTurn < tutorialSequence.Count) {
						StartCoroutine (tutorialSequence [currentTurn]);
				}
		}

		void PopulateButtons (bool force=false)
		{
				// The set counts as new if the count differs or any position holds a different
				// action. For example, old [Skip, Reload] and new [Skip, Reload] without force
				// leave the menu untouched.
				bool newset = oldActions.Count != actionList.Count;
				if (actionList.Count == oldActions.Count) {
						for (int i = 0; i < oldActions.Count; i++) {
								if (oldActions [i] != actionList [i]) {
										newset = true;
								}
						}
				}

				if (force || newset) {
						// An empty list while actions remain still gets a Skip button, so the
						// player can always end the turn.
						if (activeCharacter.availableActions != Actions.None && actionList.Count == 0) {
								actionList.Add (RadialActions.Skip);
						}
					
						for (int i = 0; i < actionList.Count; i++) {
								RadialActions action = actionList [i];
								UnityAction lambda = null;

								// Tutorial battles never show Skip, even when it is the only
								// entry.
								if (BattleController.tutorialBattle) {
										if (action == RadialActions.Skip) {
												continue;
										}
								}

								switch (action) {
								case RadialActions.Move:
										lambda = MoveAction;
										break;
								case RadialActions.Attack:
										lambda = AttackAction;
										break;
								case RadialActions.Target:
										lambda = FocusRangeTarget;
										break;
								case RadialActions.Shoot:
										lambda = RangeAction;
										break;
								case RadialActions.Reload:
										lambda = ReloadAction;
										break;
								case RadialActions.Pouch:
										lambda = PouchAction;
										break;
								case RadialActions.Magic:
										lambda = null;
										break;
								case RadialActions.Retreat:
										lambda = RetreatAction;
										break;
								case RadialActions.Skip:
										lambda = EndTurn;
										break;
								case RadialActions.Cancel:
										lambda = CancelAction;
										break;
								}
						
								radialMenu.AddButton (action, lambda);
						}

						radialMenu.Show ();
				}
		}

		/// <summary>
		/// Saves the current set into oldActions and builds the base menu. Skip is always offered.
		/// Reload is offered when possible; otherwise Target is offered when rangedOpponent has a
		/// positive ranged hit chance. Retreat is added for the leader when routing is allowed, and
		/// Pouch when an item can be used. The rebuild is forced.
		/// </summary>
		void RefreshActions ()
		{
				cam.Reset ();
				oldActions.Clear ();
				oldActions.AddRange (actionList);
				actionList.Clear ();

				if (activeCharacter.availableActions != Actions.None) {
						currentState = ActionState.Base;

						actionList.Add (RadialActions.Skip);

						if ((activeCharacter.availableActions & Actions.Reload) != 0) {
								actionList.Add (RadialActions.Reload);
								BattleController.ShowHint ("reload");
						} else if ((activeCharacter.availableActions & Actions.RangeAttack) != 0 && rangedOpponent != null) {
								if (ruleset.GetRangeToHit (activeCharacter, rangedOpponent) > 0) {
										actionList.Add (RadialActions.Target);
										BattleController.ShowHint ("shootclosest");
								}
						}

						if (canRout && activeCharacter == GetLeader ()) {
								actionList.Add (RadialActions.Retreat);
						}
				
						if ((activeCharacter.availableActions & Actions.Item) != 0) {
								actionList.Add (RadialActions.Pouch);
								HintManager.ShowHint ("useitems");
						}

						PopulateButtons (true);
				} else {
						// With no actions left the menu is hidden and the state becomes None, so
						// Pick ignores clicks.
						radialMenu.Hide ();
						currentState = ActionState.None;
				}

				if (activeCharacter.availableActions != Actions.None) {
						targetInfo.ShowObjective (this);
				} else {
						targetInfo.HideObjective (this);
				}
		}

		public override void CheckActions ()
		{
				target = null;
				SetSelectedHighlight (true);
				characterDisplay.Refresh ();
 
				// RangeAttack is removed only when no opponent can be hit and Move is not
				// available. This happens before the base CheckActions runs.
				if (activeRangedItem != null) {
						rangedOpponent = FindNearestOpponent (activeCharacter);
						if (rangedOpponent == null || ruleset.GetRangeToHit (activeCharacter, rangedOpponent) <= 0) {
								if ((activeCharacter.availableActions & Actions.Move) == 0) {
										activeCharacter.availableActions &= ~(Actions.RangeAttack);
								}
						}
				}

				base.CheckActions ();

				if (activeCharacter.availableActions != Actions.None) {
						if ((activeCharacter.availableActions & Actions.RangeAttack) != 0 && rangedOpponent != null) {
								targetInfo.AddShootIcon (this, rangedOpponent.position);
						}

						// Repeats a shot at the same nearest opponent by going straight to the
						// shoot menu.
						if ((activeCharacter.availableActions & Actions.RangeAttack) != 0
								&& activeCharacter.lastAction == Actions.RangeAttack
			                    && lastTarget != null
								&& rangedOpponent == lastTarget) {

								FocusRangeTarget ();

						} else if (activeCharacter.lastAction == Actions.Attack
								&& CanAttackLastTarget ()) {

								// The menu shows only Attack. CanAttackLastTarget has already
								// checked the Attack flag, so SetTarget adds it, and the list is
								// not empty, so PopulateButtons adds no Skip.
								actionList.Clear ();
								currentState = ActionState.Base;
								SetTarget (lastTarget);
								PopulateButtons (true);

						} else {
								RefreshActions ();
						}
				}
		}

		bool CanAttackLastTarget ()
		{
				// True only when lastTarget exists, is not out of action, Attack is available and
				// it is in combat range.
				if (lastTarget != null && !lastTarget.isOutOfAction ()) {
						bool attack = (activeCharacter.availableActions & Actions.Attack) != 0;
						bool range = ruleset.OpponentInCombatRange (activeCharacter, lastTarget);
						if (attack && range) {
								return true;
						}
				}
				return false;
		}

		void HideInfo ()
		{
				radialMenu.Hide ();
				// Setting None here makes Pick ignore clicks until a menu is built again.
				currentState = ActionState.None;
				SetSelectedHighlight (false);
				targetInfo.ClearAll ();
				line.ResetLine ();
		}

		public override void EndTurn ()
		{
				// Input is turned off first so no menu press can start another action while the
				// turn winds down.
				input.Active = false;
				cam.Reset ();
				HideInfo ();

				currentTurn++;

				// Hidden state is updated only for a player that has not routed.
				if (!isRouted) {
						UpdateHiddenState (activeCharacter);
						characterDisplay.RefreshStatus ();
			
						if (activeCharacter.Hidden) {
								BattleController.ShowHint ("hidden");
								battleController.ShowHiddenEffect (activeCharacter.position);
						}
				}

				StartCoroutine (FinishEndTurn ());
		}

		System.Collections.IEnumerator FinishEndTurn ()
		{
				// The one-second wait keeps the character display and hidden hint on screen before
				// the base class ends the turn.
				yield return new WaitForSeconds (1.0f);
				characterDisplay.Hide ();
				base.EndTurn ();
		}

		protected override void PathComplete (bool error, NavMeshPath path)
		{
				base.PathComplete (error, path);

				// Only a complete path is kept; a failed search clears the previous one.
				if (!error && path.status == NavMeshPathStatus.PathComplete) {
						lastPath = path;
				} else {
						lastPath = null;
				}

				// With a target, the path is a charge when the destination is within attack range
				// plus the target's radius. For example, range 1.5 and radius 0.5 allow up to 2.0;
				// at 2.3 only Move is offered.
				if (lastPath != null) {
						if (target != null) {
								float dist = Vector3.Distance (target.position, destination);
								targetInfo.SetTarget (target);

								if (dist <= (activeCharacter.GetAttackRange () + target.GetRadius ())) {
										targetInfo.ShowHitChance (ruleset.GetMeleeToHit (activeCharacter, target));
										moveAttack = true;
										BattleController.ShowHint ("charging");

										ResetLastTarget ();
										lastTarget = target;

										actionList.Add (RadialActions.Attack);
								} else {
										actionList.Add (RadialActions.Move);
										BattleController.ShowHint ("move");
								}
						} else {
								if (BattleController.tutorialBattle && currentTurn == 0) {
										// On tutorial turn 0 without a target, Move is offered
										// only for a destination within 0.1 of the scripted point.
										float distance = Vector3.Distance (destination, new Vector3 (-5.0f, 0.0f, 3.0f));
										if (distance <= 0.1f) {
												actionList.Add (RadialActions.Move);
												Metrics.TutorialProgress ("selectMove");
										}
								} else {
										actionList.Add (RadialActions.Move);
										BattleController.ShowHint ("move");
								}
						}

						// The callback is switched before the second search, so its result draws
						// the path instead of coming back into this method.
						pathfinder.pathCompleteCallback = DisplayPathComplete;
						pathfinder.SearchPath (activeCharacter.NavAgent, activeCharacter.position, destination, 0.5f);
				}

				// Runs even after a failed search. It compares against the set Pick saved, so an
				// unchanged result leaves the menu as it is.
				PopulateButtons (false);

				if (BattleController.tutorialBattle) {
						if (currentTurn == 0) {
								radialMenu.ButtonFlash (RadialActions.Move);
								// The move hint stays visible until the player picks a spot that
								// offers Move.
								moveIndicator.SetActive (!actionList.Contains (RadialActions.Move));
						} else if (currentTurn == 2) {
								radialMenu.ButtonFlash (RadialActions.Attack);
						}
				}
		}

		void DisplayPathComplete (bool error, NavMeshPath path)
		{
				// Show path to user
				if (!error && path.status == NavMeshPathStatus.PathComplete) {
						// Trims the path to the character's run distance before drawing. The
						// length is truncated to an integer, so 7.8 becomes 7.
						Vector3[] corners = moveGrid.LimitPath (path.corners, activeCharacter.GetRun ());
						float length = MoveLine.GetLength (corners);

						line.UpdateLine (corners, activeCharacter.GetMove (), (int)length, target);
				}
		}

		protected override void MoveFinished (GameObject sender)
		{
				base.MoveFinished (sender);
				line.ResetLine ();
		}

		public void SetTarget (Character other)
		{
				// Appends Attack to whatever the caller left in actionList. Nothing happens
				// without the Attack flag.
				if ((activeCharacter.availableActions & Actions.Attack) != 0) {
						target = other;
						
						ResetLastTarget ();
						lastTarget = target;
			
						actionList.Add (RadialActions.Attack);
						targetInfo.SetTarget (target);
						targetInfo.ShowHitChance (ruleset.GetMeleeToHit (activeCharacter, target));
				}
		}

		public void SetRangeTarget (Character other)
		{
				// Only the current rangedOpponent is accepted. The menu becomes Shoot plus Cancel,
				// and the camera frames the shot aimed MOVE_LIMIT above the opponent.
				if ((activeCharacter.availableActions & Actions.RangeAttack) != 0 && rangedOpponent == other) {
						target = other;
						
						ResetLastTarget ();
						lastTarget = target;
			
						currentState = ActionState.Shoot;

						actionList.Add (RadialActions.Shoot);
						actionList.Add (RadialActions.Cancel);
			
						targetInfo.SetTarget (target);
						targetInfo.ShowRangeHitChance (ruleset.GetRangeToHit (activeCharacter, target));
						targetInfo.HideObjective (this);

						cam.FocusFire (activeCharacter.position, rangedOpponent.position + new Vector3 (0.0f, MOVE_LIMIT, 0.0f));
				}
		}

		public void FocusRangeTarget ()
		{
				// If SetRangeTarget rejects the opponent, the list stays empty and PopulateButtons
				// falls back to a lone Skip while actions remain.
				actionList.Clear ();

				SetRangeTarget (rangedOpponent);
				PopulateButtons (true);

				if (BattleController.tutorialBattle && currentTurn == 1) {
						radialMenu.ButtonFlash (RadialActions.Shoot);
						Metrics.TutorialProgress ("selectShoot");
				}
		}

		public void CancelAction ()
		{
				Cancel ();
		}

		/// <summary>
		/// Set by SearchPath when a search starts. Pick resets it, and if it is still false
		/// afterwards, Pick refreshes the menu itself; otherwise PathComplete does.
		/// </summary>
		bool deferredButtonUpdate;

		public void SearchPath (Vector3 position, Character target = null)
		{
				if ((activeCharacter.availableActions & Actions.Move) != 0) {
						deferredButtonUpdate = true;

						this.target = target;
						targetPosition = position;
						// The search tolerance is twice the target's radius, or 0.5 for a plain
						// ground point.
						float radius = target != null ? target.GetRadius () * 2.0f : 0.5f;

						if (target != null) {
								targetInfo.SetTarget (target);

								Vector3 pos = Vector3.zero;
								float distance = 0.0f;
								bool result = moveGrid.GetChargePosition (pathfinder, activeCharacter, target, ref pos, ref distance);

								if (result) {
										targetPosition = pos;
								}
						}

						pathfinder.pathCompleteCallback = PathComplete;
						pathfinder.SearchPath (activeCharacter.NavAgent, activeCharacter.position, targetPosition, radius);
				}
		}

		/// <summary>
		/// Counts SetLastKnownPosition calls between hints.
		/// </summary>
		int lastKnownPositionCount = 0;

		void ResetLastTarget ()
		{
				lastTarget = null;
		}

		public override void StartMove ()
		{
				base.StartMove ();

				if (BattleController.tutorialBattle) {
						InstructionText.Remove ();
				}

				// Clears the UI before resolving, so the menu and path line do not stay on screen
				// during the move.
				HideInfo ();

				characterDisplay.ClearCoverStatus ();
				characterDisplay.ClearHiddenStatus ();

				if (activeCharacter.GetSlotRangeItem (ItemSlot.LeftHand) != null) {
						BattleController.ShowHint ("shootmoverate");
				}

				// Resolve break and attack actions
				if (!BreakFromCombatAttacks (activeCharacter)) {
						activeCharacter.charging = moveAttack;
						// Cleared so that a later plain attack is not treated as a charge.
						moveAttack = false;
						ActionInfo actionInfo = ruleset.ResolveMove (activeCharacter, target);

						// Record the action
						ActionData data = battleController.AddAction (Actions.Move, activeCharacter, target, actionInfo);
						battleController.RecordAction (data);

						// Move the character
						if (actionInfo.result) {
								bool ambush = CheckAmbush (activeCharacter);
								if (!ambush && !ReactionAttack (activeCharacter, target)) {
										if (activeCharacter.charging) {
												base.StartAttack ();

												// Record the action
												ActionInfo attack = ruleset.ResolveAttack (activeCharacter, target, BattleController.tutorialBattle);
												ActionData act = battleController.AddAction (Actions.Attack, activeCharacter, target, attack);
												battleController.RecordAction (act);
										}
								}
						}
				}

				battleController.ProcessActions ();
		}

		public override void StartAttack ()
		{
				base.StartAttack ();
				HideInfo ();

				// A plain melee attack on target, used when no move is needed first.
				ActionInfo actionInfo = ruleset.ResolveAttack (activeCharacter, target, false);
				ActionData data = battleController.AddAction (Actions.Attack, activeCharacter, target, actionInfo);
				battleController.RecordAction (data);

				battleController.ProcessActions ();
		}

		public override void StartRangeAttack ()
		{
				base.StartRangeAttack ();

				if (BattleController.tutorialBattle) {
						InstructionText.Remove ();
				}

				HideInfo ();

				ActionInfo actionInfo = null;
				// In the tutorial the shot always takes the target out of action. Damage is hit
				// points plus knock-down wounds: for example, 2 and 1 give 3, leaving -1. The
				// left-hand item becomes the active item.
				if (BattleController.tutorialBattle) {
						actionInfo = new ActionInfo ();
						actionInfo.attackResult = AttackResult.OutOfAction;
						actionInfo.injury = BaseResult.Recovered;
						actionInfo.damage = target.HitPoints + target.GetStatLine ().KnockDownWounds;			
						target.HitPoints -= actionInfo.damage;

						activeCharacter.ActiveItem = activeCharacter.GetSlotItem (ItemSlot.LeftHand);
				} else {
						actionInfo = ruleset.ResolveRangeAttack (activeCharacter, target, false);
				}
				ActionData data = battleController.AddAction (Actions.RangeAttack, activeCharacter, target, actionInfo);
				battleController.RecordAction (data);

				battleController.ProcessActions ();
		}

		public override void StartItemUse (int index)
		{
				base.StartItemUse (index);
				HideInfo ();

				// The pouch slot is emptied before the consumable is resolved against target.
				activeCharacter.data.items.SetPouchItem (index, string.Empty);
		
				ActionInfo actionInfo = ruleset.ResolveConsumable (activeCharacter, target);
				ActionData data = battleController.AddAction (Actions.Item, activeCharacter, target, actionInfo);
				battleController.RecordAction (data);

				battleController.ProcessActions ();
		}

		// Callback events
		public void MoveAction ()
		{
				// Menu callbacks do nothing unless this player is the active one.
				if (!ActivePlayer) {
						return;
				}

				cam.Reset ();
				StartMove ();

				if (BattleController.tutorialBattle) {
						Metrics.TutorialProgress ("confirmMove");
				}
		}

		public void AttackAction ()
		{
				if (!ActivePlayer) {
						return;
				}

				cam.Reset ();

				// A pending charge goes through StartMove, which records the attack after the
				// move. Otherwise the target is already in reach.
				if (moveAttack) {
						StartMove ();
					
						if (BattleController.tutorialBattle) {
								Metrics.TutorialProgress ("confirmAttack");
						}
				} else {
						StartAttack ();
				}
		}

		public void RangeAction ()
		{
				if (!ActivePlayer) {
						return;
				}

				// Without a chosen target the first press focuses rangedOpponent, and the next
				// press fires.
				if (target != null) {
						StartRangeAttack ();
				
						if (BattleController.tutorialBattle) {
								Metrics.TutorialProgress ("confirmShoot");
						}
				} else {
						FocusRangeTarget ();
				}
		}

		public void ReloadAction ()
		{	
				if (!ActivePlayer) {
						return;
				}
				
				StartReload ();
		}

		public void RetreatAction ()
		{
				if (!ActivePlayer) {
						return;
				}

				// Ok surrenders; any other result returns to the base menu through Cancel.
				DialogBox.ShowDialog (Localisation.GetString ("t.dialog.title.confirm"),
						Localisation.GetString ("t.battle.dialog.retreat"),
						DialogType.OkCancel,
						RetreatResult);
		}

		void RetreatResult (DialogResult result)
		{
				if (result == DialogResult.Ok) {
						Surrender ();
				} else {
						Cancel ();
				}
		}

		public void PouchAction ()
		{
				if (!ActivePlayer) {
						return;
				}

				// One button per pouch slot. Consumables already used are left out, while other
				// items always appear. actionList then holds only Cancel, so later comparisons see
				// this menu as that single entry.
				currentState = ActionState.Pouch;

				oldActions.Clear ();
				oldActions.AddRange (actionList);
				actionList.Clear ();

				for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
						Item item = activeCharacter.GetPouchSlotItem (i);

						if (item != null) {
								ConsumableItem consumable = item as ConsumableItem;
								if (consumable != null) {
										if (!consumable.consumed) {
												radialMenu.AddItemButton (i, item.GetData ().icon, ItemAction);
										}
								} else {
										radialMenu.AddItemButton (i, item.GetData ().icon, ItemAction);
								}
						}
				}

				radialMenu.AddButton (RadialActions.Cancel, CancelAction);

				actionList.Add (RadialActions.Cancel);
				radialMenu.Show ();
		}

		public void ItemAction (int index)
		{
				GameObject pouchPanel = GameObject.FindGameObjectWithTag ("PouchInfoPanel");
				PouchInfoPanel info = pouchPanel.GetComponent<PouchInfoPanel> ();

				// The panel gets StartItemUse as its callback, so using the item there resolves it
				// with this slot index.
				info.Show (index, activeCharacter.GetPouchSlotItem (index).GetData (), StartItemUse);
		}

		public override void StartReload ()
		{
				base.StartReload ();
				HideInfo ();

				// A reload has no target and no resolved info.
				ActionData data = battleController.AddAction (Actions.Reload, activeCharacter, null, null);
				battleController.RecordAction (data);

				battleController.ProcessActions ();
		}

		void Cancel ()
		{
				// Drops any pending charge, path and target, hides the pouch panel and rebuilds
				// the base menu. lastTarget is cleared afterwards, so CheckActions will not offer
				// it again.
				moveAttack = false;
				line.ResetLine ();
				lastPath = null;
				target = null;
				targetInfo.ClearTarget ();

				GameObject pouchPanel = GameObject.FindGameObjectWithTag ("PouchInfoPanel");
				PouchInfoPanel info = pouchPanel.GetComponent<PouchInfoPanel> ();
				info.Hide ();

				RefreshActions ();
				ResetLastTarget ();
		}

		public void Pick (Collider collider, Vector3 position)
		{
				// Clicks are ignored while the menu animates or outside the Base state.
				if (radialMenu.Animating) {
						return;
				}

				if (currentState != ActionState.Base) {
						return;
				}

				moveAttack = false;
				target = null;
				targetInfo.ClearTarget ();

				Character c = collider != null ? collider.GetComponent<Character> () : null;
				if (c) {
						// Clicking the active character or any character of this player cancels
						// the current selection.
						if (c == activeCharacter || this == c.player) {
								if (c == activeCharacter || this == c.player) {
										Metrics.CustomEvent ("uiInteraction", new Dictionary<string, object> () {
												{ "UIAction", "Clicked" },
												{ "UILocation", "Battle" },
												{ "UIName", "Self" },
												{ "UIType", "TargetPicker" }
										});

										Cancel ();
										return;
								}
						}
				}

				if (LimitPick (c, position)) {
						return;
				}

				// Saves the current buttons so that PopulateButtons, here or in PathComplete, can
				// tell whether the new set differs.
				oldActions.Clear ();
				oldActions.AddRange (actionList);
				actionList.Clear ();

				deferredButtonUpdate = false;
				if (c) {
						float dist = Vector3.Distance (activeCharacter.position, c.position);
						Debug.Log ("Distance to " + c.name + ": " + dist);

						// A visible opponent is attacked at once when Attack is available and it
						// is in combat range. Otherwise it is approached through a charge search.
						// A hidden one counts as a plain ground click.
						if (c.hiddenState == HiddenState.Visible) {
								Metrics.CustomEvent ("uiInteraction", new Dictionary<string, object> () {
										{ "UIAction", "Clicked" },
										{ "UILocation", "Battle" },
										{ "UIName", "Enemy" },
										{ "UIType", "TargetPicker" }
								});

								bool attack = (activeCharacter.availableActions & Actions.Attack) != 0;
								bool range = ruleset.OpponentInCombatRange (activeCharacter, c);
								if (attack && range) {
										SetTarget (c);
								} else {
										SearchPath (position, c);
								}
						} else {
								SearchPath (position);
						}
				} else {
						SearchPath (position);
				}

				// We want to defer updating the radial buttons until the path search is complete
				// so we can display hints on what will happen
				if (!deferredButtonUpdate) {
						PopulateButtons ();
				}
		}

		bool LimitPick (Character target, Vector3 position)
		{
				// Tutorial limits: turn 0 allows only ground clicks, turn 1 allows none, and turn
				// 2 allows only character clicks. A true result drops the pick.
				if (BattleController.tutorialBattle) {
						if (currentTurn == 0) {
								if (target) {
										return true;
								}
						} else if (currentTurn == 1) {
								return true;
						} else if (currentTurn == 2) {
								if (!target) {
										return true;
								} else {
										Metrics.TutorialProgress ("selectEnemy");
								}
						}
				}
				return false;
		}

		void SetSelectedHighlight (bool value)
		{
				activeCharacter.Select (value, false);
		}

		public void Surrender ()
		{
				Character leader = GetLeader ();
				// The rout is recorded for the leader. Clearing the active character's actions
				// before processing ends this player's options for the turn.
				isRouted = true;

				ActionInfo actionInfo = new ActionInfo ();
				actionInfo.result = true;
		
				ActionData data = battleController.AddAction (Actions.Rout, leader, null, actionInfo);
				battleController.RecordAction (data);

				cam.SetTarget (leader.gameObject);
				targetInfo.HideObjective (this);

				HideInfo ();

				activeCharacter.availableActions = Actions.None;
				battleController.ProcessActions ();
		}

		public override void SetLastKnownPosition (Vector3 position)
		{
				base.SetLastKnownPosition (position);

				// Every fourth call animates a hint on the closest character, then the count
				// restarts. For example, calls 1 to 3 do nothing and call 4 triggers the hint.
				if (++lastKnownPositionCount > 3) {
						float dist;
						Character closest = FindClosestCharacterToPosition (position, out dist);
						battleController.AnimateHint (closest);

						lastKnownPositionCount = 0;
				}
		}

		public override void ShowMessage (Character character, string message, float duration)
		{
				// Messages for the character whose turn it is go to the character display; others
				// use the base behaviour.
				if (ruleset.ActiveCharacter == character) {
						characterDisplay.ShowMessage (message, duration);
				} else {
						base.ShowMessage (character, message, duration);
				}
		}

		System.Collections.IEnumerator moveTutorial ()
		{
				// Shows the blocker until the NPC dialog is dismissed, then reveals the step's
				// instruction. The coroutine itself ends right away.
				blocker.SetActive (true);	

				npcDialog.Show (characters [1], Localisation.GetString ("t.tutorial.battle.npctext.a"), 0.0f, 0.0f, () => {
						Metrics.TutorialProgress ("dismissBarfightAgent3");

						blocker.SetActive (false);
						moveIndicator.SetActive (true);

						InstructionText.ShowInstruction ("t.tutorial.battle.text.a");
				});
				yield break;
		}

		System.Collections.IEnumerator shootTutorial ()
		{
				blocker.SetActive (true);
				InstructionText.Remove ();
    
				npcDialog.Show (characters [1], Localisation.GetString ("t.tutorial.battle.npctext.b"), 0.0f, 0.5f, () => {
						Metrics.TutorialProgress ("dismissBarfightAgent4");
						InstructionText.Remove ();
						blocker.SetActive (false);
						// Flashes Target, since on this step LimitPick drops all clicks and the
						// shot starts from the menu.
						radialMenu.ButtonFlash (RadialActions.Target);
						InstructionText.ShowInstruction ("t.tutorial.battle.text.c");
				});
				yield break;
		}

		System.Collections.IEnumerator attackTutorial ()
		{
				blocker.SetActive (true);	
				InstructionText.Remove ();
				npcDialog.Show (characters [1], Localisation.GetString ("t.tutorial.battle.npctext.c"), 0.0f, 0.0f, () => {
						Metrics.TutorialProgress ("dismissBarfightAgent5");
						blocker.SetActive (false);
						InstructionText.ShowInstruction ("t.tutorial.battle.text.d");
				});
				yield break;
		}

		protected override void CompulsoryCharge (Character opponent, Vector3 pos, float length)
		{
				base.CompulsoryCharge (opponent, pos, length);
				// A forced charge is treated like a chosen one: the next Attack press goes through
				// StartMove.
				moveAttack = true;
				ResetLastTarget ();
				lastTarget = target;
		}
}

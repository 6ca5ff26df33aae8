/*
 * Runs one side of a turn-based skirmish: it spawns the warband's fighters, decides each turn
 * which actions the active fighter may take, tracks hidden and visible states against the opposing
 * side, and queues fight results such as flee, rout, ambush and reaction attacks onto the battle
 * controller. Init must run before anything else, because it wires up the ruleset, map and HUD and
 * builds the character list that every other method walks. A turn runs StartTurn, then Start*
 * calls that strip flags from availableActions, then CheckActions, then EndTurn. EndTurn waits for
 * the character's ready callback, then FinishEndTurn unhooks the callbacks and hands control back
 * to the ruleset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;

/// <summary>
/// Result bundle passed with each entry to battleController.AddAction; only the fields relevant to
/// that action are filled, and callbackName tags custom actions such as "stupid" or "frenzy".
/// </summary>
[System.Serializable]
public class ActionInfo
{
	public string callbackName = null;
	public bool result;
	public MentalState mentalState;
	public AttackResult attackResult;
	public BaseResult injury;
	public bool critical;
	public bool parried;
	public int damage;
	public Vector3 destination;
	public bool charging;
}

public class InitiativeComparer : IComparer<Character> 
{
	/// <summary>
	/// Sorts in descending initiative: for initiatives 5 and 3, 5.CompareTo(3) is 1, negated to -1,
	/// so the faster character comes first.
	/// </summary>
	public int Compare(Character a, Character b)
	{
		int x = a.GetInitiative();
		int y = b.GetInitiative();
		return x.CompareTo(y) * -1;
	}
}

public class DistanceComparer : IComparer<RaycastHit> 
{
	/// <summary>
	/// Sorts raycast hits in ascending order of distance, so the nearest hit comes first.
	/// </summary>
	public int Compare(RaycastHit a, RaycastHit b)
	{
		return a.distance.CompareTo(b.distance);
	}
}

public class DebugRay
{
	public bool hit;
	public Vector3 start;
	public Vector3 dir;
}

public class Player : MonoBehaviour {
	public const float MOVE_LIMIT = 2.5f;
	
	public WarbandData warbandData;
	[HideInInspector]
	public List<Character> characters = new List<Character>();

	// Reference
	protected BattleController battleController;
	protected Map map;
	protected Ruleset ruleset;
	public Pathfinder pathfinder;

	// Move vars
	protected Character activeCharacter;
	protected RangedItem activeRangedItem;
	protected Character[] opponents;
	protected Character rangedOpponent;
	/// <summary>
	/// Path length of the pending move, set by PathComplete, FleePathComplete, CompulsoryCharge or
	/// Think, and read by StartMove to choose between Move and Run.
	/// </summary>
	protected float travelledDistance;
	public Spawn spawn;
	protected bool isActivePlayer;
	protected Vector3 destination;
	protected int startingHP;
	
	public int GetStartingHP()
	{
		return startingHP;
	}
	
	protected Character target;
	
	// Player ID/Team
	public int Team { get; protected set; }
	
	public MoveGrid moveGrid;
	
	public bool defender = false;
	
	private int rating;
	
	public int GetRating()
	{
		return rating;
	}
	
	public Vector3 GetDestination()
	{
		return destination;
	}
	public bool ActivePlayer
	{
		get{ return isActivePlayer; }
	}
	
	public Character ActiveCharacter
	{
		get{ return activeCharacter; }
	}
	
	/// <summary>
	/// Shots the active character has left this turn; reset from GetShotCount in StartTurn and
	/// StartMove, and decremented by StartRangeAttack.
	/// </summary>
	public int rangedAttacks;
	
	/// <summary>
	/// Once CheckRout sets this, it stays true, because CheckRout returns early after that.
	/// </summary>
	protected bool canRout;
	public bool CanRout
	{
		get{ return canRout; }
	}
	
	protected bool isRouted;
	
	public virtual bool IsLocal { get; protected set; }
	
	public CharacterDialog characterHUD;
	public bool isWinner;
	
	public Character[] GetCharacters()
	{
		return characters.ToArray();
	}
	
	public Character[] GetOpponents()
	{
		return opponents;
	}
	
	public Character GetRangedOpponent()
	{
		return rangedOpponent;
	}
	
	public int GetLeaderRange()
	{
		Character leader = GetLeader();
		// The template range, optionally modified by the leader's "leaderrange" ability, is
		// returned doubled.
		int range = warbandData.GetTemplate().leaderRange;
		if(leader != null)
		{
			range = leader.ApplyAbilities("leaderrange", range);
		}
		
		return range * 2;
	}
	
	public string GetWarbandType()
	{
		return warbandData.type;
	}
	
	protected virtual void Awake()
	{
		LoadPathfinder();
		moveGrid = GameObject.FindGameObjectWithTag ("MoveGrid").GetComponent<MoveGrid>();
	}
	
	private void LoadPathfinder()
	{
		GameObject pathfinderObject = GameObject.FindGameObjectWithTag("Pathfinder");
		if(pathfinderObject == null)
		{
			pathfinderObject = Instantiate(Resources.Load("Pathfinder")) as GameObject;
		}
		
		pathfinder = pathfinderObject.GetComponent<Pathfinder>();
	}
	
	/// <summary>
	/// Dead or injured fighters are skipped, so with five entries of which one is dead and one
	/// injured, only three characters are built and their Wounds make up startingHP.
	/// </summary>
	public virtual void Init(BattleController battleController, WarbandData warband)
	{
		this.battleController = battleController;
		Team = battleController.GetPlayerTeam(this);
		map = battleController.GetMap();
		ruleset = battleController.GetRuleset();
		characterHUD = battleController.GetCharacterHUD(this);
		
		warbandData = warband;
		rating = warbandData.GetVolatileRating();

		List<CharacterData> characterData = warband.characters;
		
		// Get hit points
		startingHP = 0;
		for(int i = 0; i < characterData.Count; i++)
		{
			if(characterData[i].dead || characterData[i].injury > 0)
				continue;
			
			GameObject go = Instantiate(Resources.Load ("Character")) as GameObject;
			Character character = go.GetComponent<Character>();
			character.player = this;
			
			character.Load(warbandData.GetTemplate(), characterData[i]);
			startingHP += character.GetStatLine().Wounds;
			go.transform.SetParent(this.gameObject.transform);
			characters.Add(character);
		}
		
		// If no leader exists, choose one
		bool needsLeader = true;
		for(int i = 0; i < characters.Count; i++)
		{
			if(characters[i].data.leader)
			{
				needsLeader = false;
				break;
			}
		}
		
		// The leader is chosen before behaviours are enabled, so every behaviour starts with a
		// leader already set when at least one character exists.
		if(needsLeader)
		{
			AssignNewLeader();
		}
		
		// Enable behaviour
		for(int i = 0; i < characters.Count; i++)
		{
			characters[i].EnableBehaviour(battleController);
		}
	}
	
	/// <summary>
	/// Loads the characters one after another: each StartLoad finishes before the next begins.
	/// </summary>
	public IEnumerator LoadCharacters()
	{
		for(int i = 0; i < characters.Count; i++)
		{
			yield return characters[i].StartLoad();
		}
	}
		
	/// <summary>
	/// Only the first fighter is placed here; each later one is placed from SpawnNextCharacter when
	/// the one before reports ready. This requires a non-empty characters list.
	/// </summary>
	public void SpawnCharacters(Spawn spawn)
	{
		this.spawn = spawn;
		spawn.Init();
		Spawn(characters[0]);
	}
	
	int spawnIndex;
	private void SpawnNextCharacter(GameObject sender)
	{
		Character character = sender.GetComponent<Character>();
		// Unsubscribes first so that a later ready signal from this character does not advance the
		// chain again.
		character.readyCallback -= SpawnNextCharacter;
		
		// spawnIndex is never reset here, so a second call to SpawnCharacters on the same player
		// would not place anyone after the first fighter.
		spawnIndex++;
		
		if(spawnIndex < characters.Count)
		{
			Spawn(characters[spawnIndex]);
		}
	}
	
	private void Spawn(Character character)
	{
		Vector3 position = spawn.GetSpawnPoint();
		
		character.position = position;
		character.transform.Rotate(Vector3.up, spawn.GetFacing());
			
		// Hooks the ready callback that drives the spawn chain; UpdateObstacle(true) runs after
		// the callback is attached.
		character.readyCallback += SpawnNextCharacter;
		character.UpdateObstacle(true);
	}
	
	/// <summary>
	/// Refreshes the opponent list, then recomputes each live character's state; it returns true if
	/// any went from non-Visible to Visible, and revealedCharacter receives the last such character
	/// in list order.
	/// </summary>
	public virtual bool UpdateHiddenStates(ref Character revealedCharacter)
	{	
		opponents = ruleset.GetOpponents(this);
	
		bool revealed = false;
		for(int x = 0; x < characters.Count; x++)
		{
			Character character = characters[x];
			if(character.isOutOfAction()) 
				continue;
			
			HiddenState wasHiddenState = character.hiddenState;
			UpdateHiddenState(character);
			if(wasHiddenState != HiddenState.Visible && character.hiddenState == HiddenState.Visible)
			{
				revealedCharacter = character;
				revealed = true;
			}
		}
		
		return revealed;
	}
	
	public virtual void UpdateHiddenState(Character character)
	{
		// When opponents has never been set, only RefreshHiddenState runs and the stored state is
		// left unchanged.
		if(opponents != null)
		{
			CheckHidden(character, opponents);
		}
		
		character.RefreshHiddenState();

	}
	
	private void CheckHidden(Character character, Character[] opponents)
	{
		bool withinVisualRange = CheckCharacterVisibility(character);
		bool withinAwarenessRange = CheckCharacterAwareness(character);
		bool withinMiddleDistanceRange = CheckCharacterMiddleDistance(character);

		// Ranges are measured before the early return below, but nothing is changed when hiding is
		// off or there are no opponents.
		bool hidden = false;

		HiddenState hiddenState = HiddenState.Visible;
			
		if(ruleset.CanHide == false || opponents.Length == 0)
		{
			return;
		}
		
		bool isNoisy = character.lastMoveRate == MoveRate.Run || character.NoisyAction();
		bool isStartled = character.isStunned() || character.fleeing;
		
		// A character counts as hidden only when it is in cover, did not run or act noisily, is
		// outside every opponent's awareness range, and is neither stunned nor fleeing.
		if(character.InCover && !isNoisy && !withinAwarenessRange && !isStartled)
		{
			hidden = true;
		}
			
		// Inside half visual range, hidden gives Hidden and not hidden gives Stealth; outside it,
		// hidden gives Visible and not hidden gives Hidden. Outside full visual range the state is
		// None, and a stunned character is always Visible.
		if(withinMiddleDistanceRange)
		{
			hiddenState = hidden? HiddenState.Hidden : HiddenState.Stealth;
		}
		else
		{
			hiddenState = hidden? HiddenState.Visible : HiddenState.Hidden;
		}
		
		if(!withinVisualRange)
		{
			hiddenState = HiddenState.None;
		}		
		
		if(character.isStunned())
		{
			hiddenState = HiddenState.Visible;
		}
		
		character.Hidden = hidden;
		character.hiddenState = hiddenState;
	}
	
	/// <summary>
	/// Runs the same test as CheckHidden as if the character stood at destination, using the map's
	/// cover at that point instead of the character's InCover. The position is restored before
	/// returning.
	/// </summary>
	public bool WillHide(Character character, Vector3 destination, out HiddenState hiddenState)
	{
		bool hidden = false;
		hiddenState = HiddenState.Visible;

		if(ruleset.CanHide == false)
		{
			return false;
		}
		
		// temporarily move character to destination
		Vector3 origin = character.position;
		// The range checks read character.position, so it is moved here and set back to origin at
		// the end.
		character.position = destination;
		
		bool withinVisualRange = CheckCharacterVisibility(character);
		bool withinAwarenessRange = CheckCharacterAwareness(character);
		bool withinMiddleDistanceRange = CheckCharacterMiddleDistance(character);
		
		bool isNoisy = character.lastMoveRate == MoveRate.Run || character.NoisyAction();
		bool isStartled = character.isStunned() || character.fleeing;
		
		// now we are at destination perform test
		if(Map.PointInCover(destination) && !isNoisy && !withinAwarenessRange && !isStartled)
		{
			hidden = true;
		}
		
		if(withinMiddleDistanceRange)
		{
			hiddenState = hidden? HiddenState.Hidden : HiddenState.Stealth;
		}
		else
		{
			hiddenState = hidden? HiddenState.Visible : HiddenState.Hidden;
		}
		
		if(!withinVisualRange)
		{
			hiddenState = HiddenState.None;
		}	
		
		if(character.isStunned())
		{
			hiddenState = HiddenState.Visible;
		}
		
		// With no opponents the result is forced back to not hidden and Visible, after the range
		// tests have already run.
		if(ruleset.CanHide == false || opponents.Length == 0)
		{
			hidden = false;
			hiddenState = HiddenState.Visible;
		}
		
		character.position = origin;
		
		return hidden;
		}
	
	public bool Loaded()
	{
		// TrueForAll returns true for an empty list, so a player with no characters counts as
		// loaded and ready.
		return characters.TrueForAll (x => x.DataLoaded);
	}
	
	public bool IsReady()
	{
		return characters.TrueForAll (x => x.Ready);	
	}
	
	protected virtual void Start()
	{
		
	}
	
	/// <summary>
	/// Returns true when every character is out of action, including when the list is empty.
	/// </summary>
	public bool TeamOutOfAction()
	{
		for (int i = 0; i < characters.Count; i++)
		{
			if(!characters[i].isOutOfAction())
				return false;
		}
		return true;
	}
	
	public int LiveCharacterCount()
	{
		int count = 0;
		for (int i = 0; i < characters.Count; i++)
		{
			if(!characters[i].isOutOfAction())
				count++;
		}
		return count;
	}
	
	
	public bool IsRouted()
	{
		return isRouted;
	}
	
	/// <summary>
	/// At game start, each character's left-hand ranged weapon is reloaded if it can be.
	/// </summary>
	public virtual void StartGame()
	{
		for(int i = 0; i < characters.Count; i++)
		{
			Character character = characters[i];
			RangedItem rangedItem = character.GetSlotRangeItem(ItemSlot.LeftHand);
			if(rangedItem != null && rangedItem.CanReload())
			{
				rangedItem.Reload();
			}
		}
	}
	
	protected virtual void Update()
	{
		
	}
	
	/// <summary>
	/// Sets up the active character's turn: a stunned character gets no actions; otherwise it gets
	/// Move and Attack, plus RangeAttack, Reload or Item depending on its ammo and pouch.
	/// MoveFinished is subscribed here and removed again in Cleanup.
	/// </summary>
	virtual public void StartTurn()
	{
		isActivePlayer = true;
		activeCharacter = ruleset.ActiveCharacter;
		activeRangedItem = activeCharacter.GetSlotRangeItem(ItemSlot.LeftHand);
		opponents = ruleset.GetOpponents(this);
		
		activeCharacter.StartTurn();
		
		rangedOpponent = null;
		rangedAttacks = activeCharacter.GetShotCount();
		
		MoveController moveController = activeCharacter.GetMoveController();
		moveController.targetReachedCallback += MoveFinished;
		
		if(activeCharacter.isStunned())
		{
			activeCharacter.availableActions = Actions.None;
		}
		else
		{
			activeCharacter.availableActions = Actions.Move|Actions.Attack;
			if(activeRangedItem != null)
			{
				if(activeRangedItem.Ammo != 0)
				{
					activeCharacter.availableActions |= Actions.RangeAttack;
					// In combat, only a weapon that allows close combat keeps RangeAttack.
					if(activeCharacter.inCombat && !activeRangedItem.CloseCombat())
					{
						activeCharacter.availableActions &= ~Actions.RangeAttack;
					}
				}
				else if(activeRangedItem.CanReload())
				{
					// Reload is offered only when the ammo is zero; a weapon with ammo never
					// offers both.
					activeCharacter.availableActions |= Actions.Reload;
				}
				
				rangedOpponent = FindNearestOpponent(activeCharacter);
			}
			
			for(int i = 0; i < EquipmentData.POUCH_COUNT; i++)
			{
				// A single unconsumed consumable in any pouch slot is enough to allow the Item
				// action.
				ConsumableItem item = activeCharacter.GetPouchSlotItem(i) as ConsumableItem;
				if(item != null && !item.consumed)
				{
					activeCharacter.availableActions |= Actions.Item;
				}
			}	
		}

		activeCharacter.UpdateObstacle(false);
	}
	
	/// <summary>
	/// Refreshes cover before running the team-specific routine, so that routine sees the current
	/// cover state.
	/// </summary>
	protected void FinishStartTurn(GameObject sender)
	{
		activeCharacter.RefreshCoverState();
		StartCoroutine(FinishStartTurnRoutine());
	}
	
	// Override this function to run team specific turn-start logic
	protected virtual IEnumerator FinishStartTurnRoutine()
	{
		yield break;
	}
	
	/// <summary>
	/// Strips Attack when the character has moved without charging, when it can no longer move and
	/// no opponent is in combat range, or when it has no attacks left. If that leaves no actions at
	/// all, the turn ends.
	/// </summary>
	virtual public void CheckActions()
	{
		if((activeCharacter.availableActions & Actions.Move) == 0 && activeCharacter.lastMoveRate != MoveRate.None && !activeCharacter.charging)
		{
			activeCharacter.availableActions &= ~Actions.Attack;
		}
		
		if((activeCharacter.availableActions & Actions.Move) == 0 && ruleset.FindOpponentInCombatRange(activeCharacter) == null)
		{
			activeCharacter.availableActions &= ~Actions.Attack;
		}
		
		if(activeCharacter.availableAttacks == 0)
		{
			activeCharacter.availableActions &= ~Actions.Attack;
		}
		
		if(activeCharacter.availableActions == Actions.None)
		{
			EndTurn();
		}
	}
	
	/// <summary>
	/// The turn does not end at once: FinishEndTurn runs only when the character signals ready,
	/// after the obstacle, combat flags and hidden state have been updated.
	/// </summary>
	virtual public void EndTurn()
	{
		activeCharacter.UpdateObstacle(true);
		ruleset.UpdateCombatFlags();
		
		activeCharacter.lastDamage = DamageType.None;

		UpdateHiddenState(activeCharacter);

		activeCharacter.readyCallback += FinishEndTurn;
	}
	
	private void Cleanup()
	{
		isActivePlayer = false;
		
		MoveController moveController = activeCharacter.GetMoveController();
		moveController.targetReachedCallback -= MoveFinished;
		
		activeCharacter.readyCallback -= FinishEndTurn;
	}

	private void FinishEndTurn(GameObject sender)
	{
		// Cleanup runs first, so the callbacks are removed from the character that just acted
		// before ruleset.EndTurn moves play on.
		Cleanup();
		ruleset.EndTurn();
	}

	/// <summary>
	/// Clamps the found path to the character's run distance. When there is a target and the
	/// endpoint lands within its radius, the path is shortened by twice the target's obstacle
	/// radius so the mover stops short of it. On a path error, destination and travelledDistance
	/// keep their previous values.
	/// </summary>
	protected virtual void PathComplete(bool error, NavMeshPath path)
	{
		int moveMax = activeCharacter.GetRun();
		float distance = moveMax;
		
		if(!error)
		{
			Vector3[] outLimitPath = moveGrid.LimitPath(path.corners, moveMax);
			
			if(target != null)
			{
				float destinationDistance = Vector3.Distance(outLimitPath[outLimitPath.Length-1], target.position);
				float targetRadius = target.Obstacle.radius * 2f;
				if(destinationDistance <= target.GetRadius())
				{
					outLimitPath = moveGrid.LimitPath(outLimitPath, MoveLine.GetLength(outLimitPath) - targetRadius);
				}
				
				float finalDistance = Vector3.Distance(outLimitPath[outLimitPath.Length-1], target.position);
			if(finalDistance <= target.GetRadius())
				{
					Debug.LogError ("gona move to target's exact position! BAD");
				}
				
			}
			
			destination = outLimitPath[outLimitPath.Length-1];
			
			distance = MoveLine.GetLength(outLimitPath);
			travelledDistance = distance;
		}
	}
	
	protected virtual void MoveFinished(GameObject sender)
	{
		// check if we should no longer get the 'free' fire move
		if((activeCharacter.availableActions & Actions.RangeAttack) != 0 && activeCharacter.lastMoveRate > activeCharacter.GetWeaponMoveRate())
		{
			activeCharacter.availableActions &= ~Actions.RangeAttack;
		}
	}

	#region AI Battle

	public virtual void Victory()
	{
		for(int i = 0; i < characters.Count; i++)
		{
			if(!characters[i].isOutOfAction())
				characters[i].Taunt();
		}
	}

	/// <summary>
	/// Each live character runs to a random point on the spawn's starting edge; when there is no
	/// edge, nobody moves.
	/// </summary>
	public virtual void Retreat()
	{
		Edge edge = spawn.startingEdge;
		for(int i = 0; i < characters.Count; i++)
		{
			if(edge && !characters[i].isOutOfAction())
			{
				Vector3 position = edge.RandomPointInBounds();
				characters[i].RunAway(position);
			}
		}
	}
		
	/// <summary>
	/// Reload and Item take up a whole turn, so they are removed as soon as any other action
	/// starts.
	/// </summary>
	public void ClearLongActions()
	{
		activeCharacter.availableActions &= ~Actions.Reload;
		activeCharacter.availableActions &= ~Actions.Item;
	}
	
	public virtual void StartMove()
	{
		ClearLongActions();
		activeCharacter.lastAction = Actions.Move;
		activeCharacter.availableActions &= ~Actions.Move;
		
		// The travelled distance is truncated before the comparison: with GetMove 6, a distance of
		// 6.8 becomes 6 and counts as Move, while 7.2 becomes 7 and counts as Run.
		activeCharacter.lastMoveRate = (int)travelledDistance > activeCharacter.GetMove() ? MoveRate.Run : MoveRate.Move;
		activeCharacter.lastMoveDistance = (int)travelledDistance;
		
		rangedAttacks = activeCharacter.GetShotCount();
	}

	public virtual void StartAttack()
	{
		ClearLongActions();
		activeCharacter.lastAction = Actions.Attack;
		activeCharacter.availableActions &= ~Actions.Move;
		activeCharacter.attackedLastTurn = true;
		
		// Attack itself is not removed here; CheckActions removes it once availableAttacks reaches
		// zero.
		if(activeRangedItem != null && !activeRangedItem.CloseCombat())
		{
			activeCharacter.availableActions &= ~Actions.RangeAttack;
		}	
	}

	public virtual void StartRangeAttack()
	{
		ClearLongActions();
		activeCharacter.lastAction = Actions.RangeAttack;
		activeCharacter.availableActions &= ~Actions.Move;
		activeCharacter.attackedLastTurn = true;

		if(activeRangedItem != null && !activeRangedItem.CloseCombat())
		{
			activeCharacter.availableActions &= ~Actions.Attack;
		}
		
		// With a shot count of 2, the first shot leaves 1 and RangeAttack stays available; the
		// second leaves 0 and removes it.
		rangedAttacks--;
		if(rangedAttacks <= 0)
		{
			activeCharacter.availableActions &= ~Actions.RangeAttack;
		}	
	}
	
	/// <summary>
	/// Reloading uses the whole turn, so every action is cleared. The weapon is looked up again
	/// from the left hand instead of using the cached field.
	/// </summary>
	public virtual void StartReload()
	{
		activeCharacter.availableActions = Actions.None;
		RangedItem activeRangedItem = activeCharacter.GetSlotRangeItem(ItemSlot.LeftHand);
		if(activeRangedItem != null)
		{
			activeRangedItem.Reload();
		}
	}
	
	public virtual void StartItemUse(int index)
	{
		activeCharacter.availableActions = Actions.None;
		activeCharacter.lastUsedItem = index;
	}
	
	/// <summary>
	/// When hpBasedRout is set, each live character counts at least 1 HP, so with startingHP 20 and
	/// an hpThreshold of 0.5, rout becomes possible at 10 or fewer remaining. Otherwise it becomes
	/// possible once at least half the warband, rounded up, is out of action.
	/// </summary>
	public void CheckRout()
	{
		if(canRout)
			return;

		if(ruleset.hpBasedRout)
		{
			int hitPoints = 0;
			for(int i = 0; i < characters.Count; i++)
			{
				if(!characters[i].isOutOfAction())
				{
					hitPoints += Mathf.Max(1, characters[i].HitPoints);
				}
			}
			
			canRout = hitPoints <= startingHP * ruleset.hpThreshold;
		}
		else
		{
			int outOfActionCount = 0;
			for(int i = 0; i < characters.Count; i++)
			{
				if(characters[i].isOutOfAction())
				{
					outOfActionCount++;
				}
			}
			
			int characterCount = characters.Count;
			// This works out to half rounded up: 5 gives 2 plus (int)(0.5 * 2) = 3; 4 gives 2 plus
			// 0 = 2; 0 gives 0, which the next line treats as unable to rout.
			int routThreshold = characterCount / 2 + (int)(((float)characterCount / 2f - characterCount / 2) * 2f);
			
			canRout = routThreshold != 0 && outOfActionCount >= routThreshold;
		}
	}
	
	/// <summary>
	/// A lone, non-stunned character whose "alonetest" ability allows the test, with no friend in
	/// range, and either two or more opponents in combat or ranged damage last taken, must pass a
	/// leadership test or flee and lose its turn.
	/// </summary>
	protected void CheckAllAlone()
	{
		if(!activeCharacter.isStunned())
		{
			if(!activeCharacter.ApplyAbilities("alonetest", true))
				return;
			
			int opponentsInCombat = ruleset.GetOpponentInCombatCount(activeCharacter);
			Character friendly = ruleset.FindFriendlyInRange(activeCharacter);
			if(friendly == null)
			{

				if(opponentsInCombat >= 2 || activeCharacter.lastDamage == DamageType.Ranged) 
				{
					if(!ruleset.LeadershipTest(activeCharacter))
					{
						Flee();
						
						if(opponentsInCombat >= 2)
						{
							MessageDisplay.QueueMessage(activeCharacter.name + " is all alone!");
						}
						
						battleController.AddAction(Actions.Flee, activeCharacter, null, null);
						activeCharacter.availableActions = Actions.None;
						
						// The flee move is queued only if no break-from-combat attack took the
						// character down and no flee path error is set; it moves to the
						// destination last written by FleePathComplete.
						if(!BreakFromCombatAttacks(activeCharacter) && !fleePathError)
						{
							ActionInfo actionInfo = new ActionInfo();
							actionInfo.result = true;
							actionInfo.destination = destination;
							battleController.AddAction(Actions.Move, activeCharacter, null, actionInfo);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true when stupidity or frenzy queued an action for this turn. Frenzy applies only
	/// out of combat and forces a charge at the nearest visible opponent it can reach.
	/// </summary>
	protected bool CheckMentalEffects()
	{
		if((activeCharacter.GetMentalState() & MentalState.Stupid) != 0)
		{
			ActionInfo actionInfo = ruleset.ResolveStupidity(activeCharacter);
			if(actionInfo.result)
			{
				actionInfo.callbackName = "stupid";
				battleController.AddAction(Actions.Custom, activeCharacter, null, actionInfo);
				return true;
			}
		}
		
		if((activeCharacter.GetMentalState() & MentalState.Frenzy) != 0 && !activeCharacter.inCombat)
		{
			Vector3 pos = Vector3.zero;
			float length = 0;
			Character opponent = FindClosestChargeTarget(ref pos, ref length);
			if(opponent)
			{
				// CompulsoryCharge has to run before AddAction, because it sets target, which the
				// queued frenzy action passes on.
				CompulsoryCharge(opponent, pos, length);
				
				ActionInfo actionInfo = new ActionInfo();
				actionInfo.callbackName = "frenzy";
				battleController.AddAction(Actions.Custom, activeCharacter, target, actionInfo);
				
				StartMove();
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The ref outputs are written only when a shorter reachable charge is found; if none is found,
	/// the caller's values stay as they were and null is returned.
	/// </summary>
	private Character FindClosestChargeTarget(ref Vector3 position, ref float length)
	{
		float closest = float.MaxValue;
		Character bestTarget = null;
		Vector3 pos = Vector3.zero;
		float len = 0f;
		for(int i = 0; i < opponents.Length; i++)
		{
			if(opponents[i].hiddenState == HiddenState.Visible)
			{
				if (moveGrid.GetChargePosition(pathfinder, activeCharacter, opponents[i], ref pos, ref len))
				{
					if(len < closest)
					{
						bestTarget = opponents[i];
						length = len;
						position = pos;
						closest = len;	
					}
				}
			}
		}
		
		return bestTarget;
	}

	
	protected virtual void CompulsoryCharge(Character opponent, Vector3 pos, float length)
	{
		target = opponent;
		destination = pos;
		travelledDistance = length;
		activeCharacter.charging = true;
	}
	
	protected void ResolveStunned()
	{
		if(activeCharacter.isStunned())
		{
			ActionInfo actionInfo = ruleset.ResolveRecover(activeCharacter);
			battleController.AddAction(Actions.Recover, activeCharacter, null, actionInfo);
		}
	}
	
	/// <summary>
	/// A rout test is made only when rout is possible and it is the leader's turn; the result sets
	/// isRouted, and true means a rout action was queued.
	/// </summary>
	protected virtual bool ResolveRout()
	{
		if(canRout && activeCharacter.Leader)
		{
			ActionInfo actionInfo = ruleset.ResolveRout(activeCharacter);
			isRouted = actionInfo.result;
			battleController.AddAction(Actions.Rout, activeCharacter, null, actionInfo);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Picks the live character with the highest Leadership; on a tie the earlier index wins
	/// because the comparison is strict. If nobody is alive, no leader is set.
	/// </summary>
	public void AssignNewLeader()
	{
		int index = -1;
		int leadership = -int.MaxValue;
		for(int i = 0; i < characters.Count; i++)
		{
			if(!characters[i].isOutOfAction())
			{
				int candidateLeadership = characters[i].GetStatLine().Leadership;
				if(candidateLeadership > leadership)
				{
					leadership = candidateLeadership;
					index = i;
				}
			}
		}
		
		if(index != -1)
		{
			characters[index].SetLeader();
		}
	}
	
	public Character GetLeader()
	{
		for(int i = 0; i < characters.Count; i++)
		{
			if(characters[i].Leader)
			{
				return characters[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Checks whether the character is within any opponent's awareness range plus its own nav
	/// radius. Only this test applies the character's "distancemod" ability to the distance, and an
	/// unset opponent list gives false.
	/// </summary>
	public bool CheckCharacterAwareness(Character character)
	{
		bool expose = false;
		float charRadius = character.NavAgent.radius;

		if(opponents != null)
		{
			for(int i = 0; i < opponents.Length; i++)
			{
				float distance = Mathf.Abs(Vector3.Distance(character.position, opponents[i].position));
				distance = character.ApplyAbilities("distancemod", distance);
				float range = (opponents[i].GetAwarenessRange()) + charRadius;
				
				if(distance <= range)
				{
					return true;
				}
			}
		}
		
		return expose;
	}
	
	/// <summary>
	/// Same test as awareness, but against half of each opponent's visual range.
	/// </summary>
	public bool CheckCharacterMiddleDistance(Character character)
	{
		bool expose = false;
		float charRadius = character.NavAgent.radius;

		if(opponents != null)
		{
			for(int i = 0; i < opponents.Length; i++)
			{
				float distance = Mathf.Abs(Vector3.Distance(character.position, opponents[i].position));
				float range = ((opponents[i].GetVisualRange() / 2f)) + charRadius;
				
				if(distance <= range)
				{
					return true;
				}
			}
		}
		
		return expose;
	}

	/// <summary>
	/// Same test, but against each opponent's full visual range.
	/// </summary>
	public bool CheckCharacterVisibility(Character character)
	{
		bool expose = false;
		float charRadius = character.NavAgent.radius;

		if(opponents != null)
		{
			for(int i = 0; i < opponents.Length; i++)
			{
				float distance = Mathf.Abs(Vector3.Distance(character.position, opponents[i].position));
				float range = opponents[i].GetVisualRange() + charRadius;
				
				if(distance <= range)
				{
					return true;
				}
			}
		}
		
		return expose;
	}
	
	/// <summary>
	/// Picks the closest live, Visible opponent within both the character's visual range and the
	/// weapon's range, with line of sight. It uses the cached activeRangedItem, so both that and
	/// opponents must be set, as they are at the call in StartTurn.
	/// </summary>
	public Character FindNearestOpponent(Character character)
	{
		float lowest = float.MaxValue;
		int detectedOpponent = -1;
		float range = character.GetVisualRange();
		for(int i = 0; i < opponents.Length; i++)
		{
			Character opponent = opponents[i];
			
			float opponentDistance = Vector3.Distance(character.position, opponent.position);
			
			if(opponent.isOutOfAction())
			{
				continue;
			}
			
			if(opponent.hiddenState != HiddenState.Visible)
				continue;
			
			if(!activeRangedItem.CloseCombat() && opponent.inCombat)
			{
				continue;
			}
			
			if(opponentDistance > range)	
			{
				continue;
			}
			
			if(opponentDistance > activeRangedItem.GetRange())
			{
				continue; // out of range
			}
			
			if(!ruleset.HasLineOfSight(character, opponent))
			{
				continue;
			}
			
			// Weapons without close combat cannot target anyone nearer than 4 units.
			if(!activeRangedItem.CloseCombat() && opponentDistance < 4f)
			{
				continue; // can't bow with someone really close
			}
			
			if(opponentDistance < lowest)
			{
				lowest = opponentDistance;
				detectedOpponent = i;
			}
		}
		
		if(detectedOpponent != -1)
		{
			return opponents[detectedOpponent];
		}
		
		return null;
	}
	
	/// <summary>
	/// If no character is alive, this returns null and distance is float.MaxValue.
	/// </summary>
	public Character FindClosestCharacterToPosition(Vector3 position, out float distance)
	{
		Character character = null;
		float smallest = float.MaxValue;
		
		for(int i = 0; i < characters.Count; i++)
		{
			if(!characters[i].isOutOfAction())
			{
				float len = Mathf.Abs(Vector3.Distance(characters[i].position, position));
				if(len < smallest)
				{
					smallest = len;
					character = characters[i];
				}	
			}
		}
		
		distance = smallest;
		return character;
	}

	/// <summary>
	/// Requires RangeAttack in the character's availableActions, which is why CheckAmbush grants it
	/// briefly. With a weapon that lacks close combat, either side being in combat rules out the
	/// shot, and a negative GetRangeToHit also rules it out.
	/// </summary>
	public bool CanShootOpponent(Character character, Character opponent)
	{
		RangedItem activeRangedItem = character.GetSlotRangeItem(ItemSlot.LeftHand);
		if((character.availableActions & Actions.RangeAttack) == 0)
		{
			return false;
		}
		
		float range = character.GetVisualRange();
		float opponentDistance = Vector3.Distance(character.position, opponent.position);
		
		if(opponent.isOutOfAction())
		{
			return false;
		}
		
		if(opponent.hiddenState != HiddenState.Visible)
			return false;
		
		if(!activeRangedItem.CloseCombat())
		{
			if(opponent.inCombat || character.inCombat)
			{
				return false;
			}
		}
		
		if(opponentDistance > range)	
		{
			return false;
		}
		
		if(opponentDistance > activeRangedItem.GetRange())
		{
			return false; // out of range
		}
		
		if(!activeRangedItem.CloseCombat() && opponentDistance < 4f)
		{
			return false; // can't shoot someone really close
		}
		
		if(!ruleset.HasLineOfSight(character, opponent))
		{
			return false;
		}
		
		if(ruleset.GetRangeToHit(character, opponent) < 0)
		{
			return false;
		}
		
		return true;
	}
	
	public virtual void SetLastKnownPosition(Vector3 position)
	{
		
	}
	
	/// <summary>
	/// One Character objective is created per entry in the opponent array, with no filter on the
	/// opponent's state.
	/// </summary>
	public virtual List<AIObjective> GetObjectives(Character currentCharacter)
	{
		List<AIObjective> objectives = new List<AIObjective>();
		
		Character[] oppo = GetOpponents();
		
		for(int i = 0; i < oppo.Length; i++)
		{
			AIObjective objective = new AIObjective(AIObjectiveType.Character, oppo[i].gameObject);
			objectives.Add (objective);
		}
		return objectives;
	}

	/// <summary>
	/// The flee target comes from the move grid; the path result arrives in FleePathComplete. The
	/// callback is assigned rather than added, so it replaces any earlier pathCompleteCallback.
	/// </summary>
	private void Flee()
	{
		Vector3 pos = Vector3.zero;
		activeCharacter.fleeing = true;
		if(moveGrid.GetFleePosition(activeCharacter, opponents, ref pos))
		{
			pathfinder.pathCompleteCallback = FleePathComplete;
			pathfinder.SearchPath(activeCharacter.NavAgent, activeCharacter.position, pos, 0.5f);
		}
		else
		{
			fleePathError = true;
		}
	}
	
	/// <summary>
	/// Like PathComplete, but with no target adjustment; fleePathError always reflects the most
	/// recent search.
	/// </summary>
	protected virtual void FleePathComplete(bool error, NavMeshPath path)
	{
		int moveMax = activeCharacter.GetRun();
		float distance = moveMax;
		
		if(!error)
		{
			Vector3[] outLimitPath = moveGrid.LimitPath(path.corners, moveMax);
	
			destination = outLimitPath[outLimitPath.Length-1];
			
			distance = MoveLine.GetLength(outLimitPath);
			travelledDistance = distance;
		}
		
		fleePathError = error;
	}
	
	private bool fleePathError = false;
	
	/// <summary>
	/// Each non-stunned opponent with the "combatbreak" ability that is in combat range gets a free
	/// attack on the fleeing character. The loop stops, and true is returned, at the first attack
	/// that puts it out of action or stuns it.
	/// </summary>
	protected bool BreakFromCombatAttacks(Character character)
	{
		if(character.inCombat)
		{
			Debug.Log (character.gameObject.name + " breaking from combat!");
			for(int i = 0; i < opponents.Length; i++)
			{
				if(!opponents[i].isStunned() && opponents[i].ApplyAbilities("combatbreak", false))
				{
					if(ruleset.OpponentInCombatRange(opponents[i], character))
					{
						ActionInfo actionInfo = ruleset.ResolveAttack(opponents[i], character, false);
						battleController.AddAction(Actions.Attack, opponents[i], character, actionInfo);
						if(actionInfo.attackResult == AttackResult.OutOfAction || actionInfo.attackResult == AttackResult.Stunned)
						{
							character.availableActions = Actions.None;
							return true;
						}
					}
				}
			}
		}
	
		return false;
	}
	
	/// <summary>
	/// Only a charge can trigger this: a non-stunned target with the "reaction" ability strikes
	/// first if it would be in range of the charge destination and has strictly higher initiative,
	/// so a tie gives no reaction.
	/// </summary>
	protected bool ReactionAttack(Character character, Character target)
	{
		if(!character.charging)
			return false;
		
		if(target != null && !target.isStunned() && target.ApplyAbilities("reaction", false))
		{
			Vector3 original = character.position;
			character.position = destination;
			bool toDestination = ruleset.OpponentInCombatRange(target, character);
			character.position = original;
			
			if(toDestination && target.GetInitiative() > character.GetInitiative())
			{
				ActionInfo actionInfo = ruleset.ResolveAttack(target, character, false);
				battleController.AddAction(Actions.Attack, target, character, actionInfo);
				if(actionInfo.attackResult == AttackResult.OutOfAction || actionInfo.attackResult == AttackResult.Stunned)
				{
					character.availableActions = Actions.None;
					return true;
				}
			}
		}
	
		return false;
	}
	
	/// <summary>
	/// Hidden, non-stunned opponents with the "ambush" ability and ammo shoot at the character as
	/// if it already stood at destination. The position is restored after the loop, including when
	/// a hit breaks out of it early.
	/// </summary>
	protected bool CheckAmbush(Character character)
	{
		Vector3 original = character.position;
		character.position = destination;
		bool ambushAttackPerformed = false;
		
		for(int i = 0; i < opponents.Length; i++)
		{
			if(!opponents[i].isStunned() && opponents[i].Hidden && opponents[i].ApplyAbilities("ambush", false))
			{
				RangedItem item = opponents[i].GetSlotRangeItem(ItemSlot.LeftHand);
				if(item != null && item.Ammo != 0)
				{
					// RangeAttack is granted only so that CanShootOpponent passes its first check;
					// afterwards the ambusher's actions are left at None.
					opponents[i].availableActions = Actions.RangeAttack;
					bool ambusherCanShoot = CanShootOpponent(opponents[i], character);
					opponents[i].availableActions = Actions.None;
					
					if(ambusherCanShoot)
					{
						ActionInfo actionInfo = ruleset.ResolveRangeAttack(opponents[i], character, false);
						battleController.AddAction(Actions.RangeAttack, opponents[i], character, actionInfo);
						if(actionInfo.attackResult == AttackResult.OutOfAction || actionInfo.attackResult == AttackResult.Stunned)
						{
							character.availableActions = Actions.None;
							ambushAttackPerformed = true;
							break;
						}
					}
				}
			}
		}
	
		character.position = original;
		return ambushAttackPerformed;
	}
	
	#endregion
	
	public virtual void AlignCamera()
	{
	}
	
	public virtual void ShowMessage(Character character, string message, float duration)
	{
		characterHUD.Show(character, message, duration, 0f, null);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(destination, 1);
	}

	#region AI
	
	/// <summary>
	/// Turns the behaviour's chosen action into a Start* call. Move, Cover and Charge set
	/// destination and travelledDistance before StartMove, because StartMove reads the distance to
	/// choose the move rate; Fire and Attack only set target.
	/// </summary>
	protected virtual void Think()
	{
		WeightedAction action = activeCharacter.GetBehaviour().CalcActions();
		switch(action.action)
		{
		case BehaviourActions.None:
			EndTurn();
			break;
		case BehaviourActions.Reload:
			StartReload();
			break;
		
		case BehaviourActions.Move:
		case BehaviourActions.Cover:
			destination = action.Position;
			travelledDistance = action.length;
			StartMove();
			break;
		case BehaviourActions.Fire:
			target = action.GetOpponent();
			StartRangeAttack();
			break;
			
		case BehaviourActions.Charge:
			target = action.GetOpponent();
			destination = action.Position;
			travelledDistance = action.length;
			
			activeCharacter.charging = true;
			
			StartMove();
			break;
			
		case BehaviourActions.Attack:
			target = action.GetOpponent();
			StartAttack();
			break;
		}
	}

	#endregion
}

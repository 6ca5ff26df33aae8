/*
 * Applies the battle rules for a Unity scene. Awake loads RulesetData from the "core" asset bundle
 * in a coroutine, so data is null and DataLoaded is false until that finishes. Init collects every
 * player's characters and builds the turn order. StartGame and EndTurn then walk that order,
 * advance rounds and fire the round and turn callbacks. An attack resolves in stages: a to-hit
 * percentage, then strength turned into dice rolls by GetDamage, then GetHits splitting those
 * rolls into hits and stopped, then ApplyDamage applying critical hits, parries, hit point loss
 * and injuries. Range, line-of-sight and cover checks use distances and physics raycasts, and
 * every chance roll draws from the one shared GameRandom.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using AssetBundles;

public class Ruleset : MonoBehaviour
{
    /// <summary>
    /// This is the single generator behind every Chance and Range call in this class, and GetRNG
    /// hands the same instance to callers.
    /// </summary>
    private GameRandom rand;
    /// <summary>
    /// hpThreshold falls back to 0 while this is null, but FindFriendlyInRange, the to-hit methods
    /// and ApplyDamage read it directly and need loading to have finished.
    /// </summary>
    private RulesetData data;

    private Character currentCharacter;
    /// <summary>
    /// Holds every character of every player in Init order, out of action or not. GetTurnOrder
    /// indexes this list, not the turn order.
    /// </summary>
    private List<Character> characters = new List<Character>();
    /// <summary>
    /// Holds the turn sequence, rebuilt by UpdateOrder from the characters not out of action at
    /// that moment.
    /// </summary>
    private List<Character> activeCharacters = new List<Character>();
    public List<Player> players;
    private Player currentPlayer;
    public bool CanHide = true;

    public const int CRITICAL_CHANCE = 15;
    public const int PARRY_CHANCE = 15;
    public bool hpBasedRout = true;
    public float hpThreshold { get { return data != null ? data.hpThreshold : 0; } }
    public InjuryResolver injuryResolver;

    public Character ActiveCharacter { get { return currentCharacter; } }
    public Player ActivePlayer { get { return currentPlayer; } }
    /// <summary>
    /// Scales friendlyRange in FindFriendlyInRange. For example, a friendlyRange of 3 becomes 6
    /// world units.
    /// </summary>
    public const int MOVE_SCALE = 2;

    private BattleController battleController;

    /// <summary>
    /// These four fields record the last VisibilityCheck ray so OnDrawGizmos can draw it.
    /// </summary>
    private bool lastVisCheck;
    private bool visInRange;
    private Vector3 visStart = Vector3.zero;
    private Vector3 visEnd = Vector3.zero;

    private List<DebugRay> debugRays = new List<DebugRay>();

    /// <summary>
    /// newRoundCallback receives the round number, and newTurnCallback receives the active player's
    /// index in players.
    /// </summary>
    public UnityAction<int> newRoundCallback;
    public UnityAction<int> newTurnCallback;
    private int round;
    public int Round { get { return round; } }
    private bool loaded;
    public bool DataLoaded { get { return loaded; } }



    public void ClearDebugRays()
    {
        debugRays.Clear();
    }

    public GameRandom GetRNG()
    {
        return rand;
    }

    void Awake()
    {
        battleController = GetComponent<BattleController>();
        injuryResolver = GetComponent<InjuryResolver>();

        // Registers this instance in a static field, so the most recently awoken Ruleset is the
        // one AbilityManager sees.
        AbilityManager.ruleset = this;

        rand = new GameRandom();

        StartCoroutine(LoadData());
    }

    IEnumerator LoadData()
    {
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("core", "rulesetdata", typeof(RulesetData));
        // On a null operation the error is logged and loaded stays false for good.
        if (operation == null)
        {
            Debug.LogError("failed to load rulesetdata from core bundle");
            yield break;
        }

        // Waits one frame per check until the bundle load completes.
        while (!operation.IsDone())
            yield return null;

        data = operation.GetAsset<RulesetData>();

        loaded = true;
    }

    public RulesetData GetData()
    {
        return data;
    }

    public void Init(List<Player> playerList)
    {
        players = playerList;

        // Characters are appended, not reset, so Init is meant to run once per battle.
        for (int i = 0; i < players.Count; i++)
            characters.AddRange(players[i].characters);

        UpdateOrder();

        for (int i = 0; i < players.Count; i++)
        {
            Character lastVis = null;
            // Each player starts from a fresh null lastVis, passed by reference into its
            // hidden-state update.
            players[i].UpdateHiddenStates(ref lastVis);

	        // spoof not being detected in multiplayer
	        if (!BattleController.tutorialBattle && !players[i].IsLocal) {
		        for (int j = 0; j < players[i].characters.Count; ++j) {
			        players[i].characters[j].hiddenState = HiddenState.None;
			        players[i].characters[j].RefreshHiddenState();
				}
	        }
		}

        // This throws when no character is active, because UpdateOrder left the list empty.
        currentCharacter = activeCharacters[0];
        currentPlayer = currentCharacter.player;
    }

    public void StartGame()
    {
        // Round numbering starts at 1, and the round callback fires before the first player's
        // StartTurn.
        round = 1;
        if (newRoundCallback != null)
            newRoundCallback(Round);

        currentPlayer.StartTurn();
        if (newTurnCallback != null)
            newTurnCallback(players.IndexOf(currentPlayer));
    }

    private void UpdateOrder()
    {
        activeCharacters.Clear();

        if (BattleController.tutorialBattle) {
	        // The tutorial uses these fixed indexes into characters instead of initiative, so the
	        // tutorial needs at least four characters. Out-of-action ones are still skipped.
	        int[] tutorialOrder = new int[] {2,0,3,1};
	        for (int i = 0; i < tutorialOrder.Length; i++) {
		        if (!characters[tutorialOrder[i]].isOutOfAction())
			        activeCharacters.Add(characters[tutorialOrder[i]]);
	        }
        }
        else {
	        for (int i = 0; i < characters.Count; i++) {
		        if (!characters[i].isOutOfAction())
			        activeCharacters.Add(characters[i]);
	        }
	        // Only characters that are still able to act are sorted, using InitiativeComparer.
	        activeCharacters.Sort(new InitiativeComparer());
        }
    }

	/// <summary>
	/// Returns the Init-order index, or -1 for an unknown character, not the place in the current
	/// turn sequence.
	/// </summary>
	public int GetTurnOrder(Character character)
    {
        return characters.IndexOf(character);
    }

    /// <summary>
    /// Collects every character not out of action from every player except the given one.
    /// </summary>
    public Character[] GetOpponents(Player player)
    {
        List<Character> opponents = new List<Character>();

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != player)
            {
                for (int j = 0; j < players[i].characters.Count; j++)
                {
                    if (!players[i].characters[j].isOutOfAction())
                        opponents.Add(players[i].characters[j]);
                }
            }
        }

        return opponents.ToArray();
    }

    /// <summary>
    /// Returns the first active entry after current's index that is not out of action. For example,
    /// with order [A,B,C,D], current B and C now out of action, it returns D. A null result tells
    /// EndTurn that the round is over.
    /// </summary>
    private Character GetNext(Character current)
    {
        int index = activeCharacters.IndexOf(current);
        for (int i = 0; i < activeCharacters.Count; i++) {
	        if (!activeCharacters[i].isOutOfAction() && i > index)
		        return activeCharacters[i];
        }
        return null;
    }

    /// <summary>
    /// EndTurn picks the next character before checking the win condition. On a win it calls
    /// GameOver and returns before the round counter or any callbacks change.
    /// </summary>
    public void EndTurn()
    {
        Character next = GetNext(currentCharacter);
        int lastRound = round;

        if (next == null) {
            // At the end of a round the order is rebuilt, so characters taken out during the round
            // drop out and initiative is sorted again.
            UpdateOrder();
            next = activeCharacters[0];
            lastRound++;
        }

        currentCharacter = next;

        if (Scenario.Instance.CheckWinCondition(players))
        {
            battleController.GameOver();
            return;
        }

        // round is only committed here, after the win check, so a battle ending at a round
        // boundary keeps the old round number.
        if (round != lastRound)
        {
            round = lastRound;

            if (newRoundCallback != null)
                newRoundCallback(lastRound);
        }

        currentPlayer = currentCharacter.player;
        currentPlayer.StartTurn();

        if (newTurnCallback != null)
        {
            newTurnCallback(players.IndexOf(currentPlayer));
        }
    }

    /// <summary>
    /// This only clears inCombat. Characters not already in combat are never flagged here.
    /// </summary>
    public void UpdateCombatFlags()
    {
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];

            if (!character.isOutOfAction() && character.inCombat)
            {
                // A character stays in combat if it can reach an opponent, with no obstacle test,
                // or if at least one opponent reaches it over a clear line.
                bool reachesOpponent = FindOpponentInCombatRange(character) != null;
                bool opponentOK = 1 <= GetOpponentInCombatCount(character);
                character.inCombat = reachesOpponent || opponentOK;
                if (!character.inCombat)
                {
                    Debug.Log("character "+character.name+" is now out of combat");
                }
            }
        }
    }

    /// <summary>
    /// Returns the first teammate in Init order, not the nearest one. The teammate must not be the
    /// character itself, out of action or stunned, and must be within friendlyRange times
    /// MOVE_SCALE.
    /// </summary>
    public Character FindFriendlyInRange(Character character)
    {
        Vector3 pos = character.position;

        for (int i = 0; i < characters.Count; i++)
        {
            var other = characters[i];

            if (other.isOutOfAction() || other.isStunned())
                continue;

            if (other != character && character.player == other.player)
            {
                float dist = Vector3.Distance(pos, other.position);
                if (dist <= data.friendlyRange * MOVE_SCALE)
                {
                    return other;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the searching character's attack range plus the other's radius, with no line-of-sight
    /// test, and returns the first match in Init order.
    /// </summary>
    public Character FindOpponentInCombatRange(Character character)
    {
        Vector3 pos = character.position;

        for (int i = 0; i < characters.Count; i++)
        {
            var other = characters[i];

            if (other.isOutOfAction())
                continue;

            if (other != character && character.player != other.player)
            {
                float dist = Vector3.Distance(pos, other.position);
                if (dist <= character.GetAttackRange() + other.GetRadius())
                {
                    return other;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// This is the reverse of FindOpponentInCombatRange: it counts opponents whose own attack range
    /// plus this character's radius reaches it, and whose line to it passes AttackCheck at a height
    /// of 1.5.
    /// </summary>
    public int GetOpponentInCombatCount(Character character)
    {
        Vector3 pos = character.position;
        int count = 0;

        for (int i = 0; i < characters.Count; i++)
        {
            var other = characters[i];

            if (other.isOutOfAction())
                continue;

            if (other != character && character.player != other.player)
            {
                float dist = Vector3.Distance(pos, other.position);
                if (dist <= other.GetAttackRange() + character.GetRadius() && AttackCheck(pos, other.position, 1.5f, 1.5f))
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Uses the same test as one step of GetOpponentInCombatCount, seen from the attacker: attacker
    /// range plus defender radius, plus a clear line at a height of 1.5.
    /// </summary>
    public bool OpponentInCombatRange(Character attacker, Character defender)
    {
        float dist = Vector3.Distance(attacker.position, defender.position);
        if (dist <= attacker.GetAttackRange() + defender.GetRadius() && AttackCheck(attacker.position, defender.position, 1.5f, 1.5f))
        {
            return true;
        }

        return false;
    }

    public bool HasLineOfSight(Character character, Character opponent)
    {
        // Both ends of the sight ray are raised 3 units above the characters' positions.
        float offset = 3f;

        return VisibilityCheck(character, opponent, offset, offset);
    }

    /// <summary>
    /// Returns true if any cover plane near the opponent crosses the segment between the two raised
    /// points. The Ray constructor normalizes its direction, so dist is in world units and can be
    /// compared with the segment length.
    /// </summary>
    public bool InCover(Character character, Character opponent)
    {
        float offset = 3f;

        Plane[] planes = Map.GetCoverPlanes(opponent.position);

        Vector3 origin = character.position;
        origin.y += offset;

        Vector3 other = opponent.position;
        other.y += offset;

        Vector3 ray = other - origin;

        for (int i = 0; i < planes.Length; i++)
        {
            float dist;
            if (planes[i].Raycast(new Ray(origin, ray), out dist))
            {
                if (dist < ray.magnitude)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Characters on the Player layer other than the target do not block sight. Terrain and
    /// obstacles do, and the first hit that is not skipped must be the target's own GameObject. If
    /// the ray stops before the target's collider, the result is false. The ray is stored for the
    /// gizmo display.
    /// </summary>
    public bool VisibilityCheck(Character character, Character target, float playerOffset, float targetOffset)
    {
        RaycastHit hit = new RaycastHit();
        bool couldSee = false;

        Vector3 origin = character.position;
        origin.y += playerOffset;

        Vector3 destination = target.position;
        destination.y += targetOffset;

        Vector3 toTarget = destination - origin;

        string[] hitTest = new string[] { "Ground", "Obstacles", "Player" };
        int mask = LayerMask.GetMask(hitTest);

        // RaycastAll does not return hits in a set order, so the list is sorted with
        // DistanceComparer before the first blocking hit is looked for.
        RaycastHit[] hits = Physics.RaycastAll(origin, toTarget, toTarget.magnitude, mask);
        List<RaycastHit> list = new List<RaycastHit>(hits);
        DistanceComparer comparer = new DistanceComparer();
        list.Sort(comparer);

        if (list.Count > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].collider.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    Character c = list[i].collider.gameObject.GetComponent<Character>();
                    if (c != target)
                        continue;
                }

                hit = list[i];
                break;
            }

            if (hit.collider != null && hit.collider.gameObject == target.gameObject)
            {
                couldSee = true;
            }
        }

        lastVisCheck = true;
        visInRange = couldSee;
        visStart = origin;
        visEnd = destination;

        return couldSee;
    }

    /// <summary>
    /// Only Ground and Obstacles block this ray, so characters in between never stop a melee reach
    /// check. It returns true when nothing is hit between the two raised points.
    /// </summary>
    public bool AttackCheck(Vector3 position, Vector3 targetPosition, float playerOffset = 1.5f, float targetOffset = 1.5f)
    {
        Vector3 origin = position;
        origin.y += playerOffset;

        Vector3 destination = targetPosition;
        destination.y += targetOffset;

        Vector3 toTarget = destination - origin;

        int mask = LayerMask.GetMask("Ground", "Obstacles");
        RaycastHit hit;

        bool freeLine = !Physics.Raycast(new Ray(origin, toTarget), out hit, toTarget.magnitude, mask);
        return freeLine;
    }


    /// <summary>
    /// Restores exactly one hit point. result reports whether the character is no longer stunned
    /// afterwards.
    /// </summary>
    public ActionInfo ResolveRecover(Character character)
    {
        character.HitPoints++;

        return new ActionInfo() { result = !character.isStunned() };
    }

    /// <summary>
    /// Turns the defender's percentage modifier into a multiplier. For example, a modifier of 20
    /// gives 0.8, which GetHits applies to the to-hit value to get the wound threshold.
    /// </summary>
    public float GetDefence(Character attacker, Character defender)
    {
        int defenceMod = defender.GetDefence(attacker);
        return (100 - defenceMod) * 0.01f;
    }

    public int GetRangeToHit(Character attacker, Character defender)
    {
        StatLine line = attacker.GetStatLine();
        // The cast requires a RangedItem in the left hand; anything else throws
        // InvalidCastException.
        RangedItem weapon = (RangedItem)attacker.GetSlotItem(ItemSlot.LeftHand);
        int distanceFromTarget = attacker.GetDistanceToTarget(defender);
        // Every term added to distanceModifier is a penalty, since the total is subtracted from
        // ballistic skill below.
        int distanceModifier = weapon.GetAccuracy() * distanceFromTarget;

        bool coverChecks = InCover(attacker, defender);
        if (coverChecks)
        {
            distanceModifier += attacker.GetCoverMod(data.coverMod);
        }

        if (attacker.lastMoveRate >= MoveRate.Move)
        {
            distanceModifier += weapon.GetMoveMod(data.moveMod);
        }

        // A defender that moved contributes defMoveMod plus its last move distance. A stationary
        // one passes 0, and the weapon's GetMoveMod is still applied to that 0.
        int moveMod = defender.lastMoveRate > MoveRate.None ? data.defMoveMod + defender.lastMoveDistance : 0;
        distanceModifier += weapon.GetMoveMod(moveMod);
        distanceModifier += attacker.shotsTaken * data.multipleShotMod;

        // For example, with rangedBase 20, BallisticSkill 50 and accuracy 2 at distance 5, and
        // other terms adding nothing, the penalty is 10 and the to-hit is 60, clamped to the range
        // 0 to 100.
        int toHit = data.rangedBase + (line.BallisticSkill - distanceModifier);

        return Mathf.Clamp(toHit, 0, 100);
    }

    public int GetMeleeToHit(Character attacker, Character defender)
    {
        // For example, meleeBase 50 with weapon skills of 40 against 30 gives 60, clamped to the
        // range 0 to 100.
        int toHit = data.meleeBase + (attacker.GetWeaponSkill() - defender.GetWeaponSkill());
        return Mathf.Clamp(toHit, 0, 100);
    }

    /// <summary>
    /// A free shot spends no ammo, but it still counts toward shotsTaken and still disables
    /// RangeAttack if the weapon is already empty.
    /// </summary>
    public ActionInfo ResolveRangeAttack(Character attacker, Character defender, bool free = false)
    {
        attacker.ActiveItem = attacker.GetSlotItem(ItemSlot.LeftHand);

        attacker.CheckNoisyAction();

        RangedItem weapon = (RangedItem)attacker.ActiveItem;
        if (!free && weapon.Ammo > 0)
        {
            weapon.Ammo--;
	        // The "reload" abilities get the ammo count after the decrement and may raise it
	        // again.
	        weapon.Ammo = attacker.ApplyAbilities("reload", weapon.Ammo);
        }

        if (weapon.Ammo == 0)
        {
            attacker.availableActions &= ~Actions.RangeAttack;
        }

        int value = GetRangeToHit(attacker, defender);

        value = defender.ApplyAbilities("dodge", value);

        // A weapon strength above 0 replaces the shooter's own strength.
        int attack = weapon.GetStrength() > 0 ? weapon.GetStrength() : attacker.GetStrength();

        attack = attacker.ApplyAbilities("ranged_strength", attack);
        int rolls = GetDamage(attack);
        float defence = GetDefence(attacker, defender);
        int stopped;
        int hits = GetHits(rolls, value, defence, out stopped);

        // Parry is passed as false, so ranged attacks are never parried.
        ActionInfo info = ApplyDamage(hits, stopped, attacker, defender, false);

        string eventName = "itemActioned";
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "action", "Ranged" },
            { "itemID", attacker.ActiveItem.GetAssetName() },
            { "itemName", attacker.ActiveItem.GetName() },
            { "itemType", attacker.ActiveItem.GetItemType() },
            { "hits", hits },
	        { "userLevel", attacker.data.level },
	        { "userXP", attacker.data.xp }
        };
        Metrics.CustomEvent(eventName, eventData);
        
        if (info.attackResult == AttackResult.OutOfAction)
        {
            string killEventName = "playerKill";
            Dictionary<string, object> killEventData = new Dictionary<string, object>
            {
                { "targetID", "unused" },
                { "targetType", defender.data.template },
                { "matchID", "unused" },
                { "attackerIsPlayer", attacker.player.IsLocal },
                { "attackType", "Ranged" },
                { "injury", info.injury.ToString() }
            };
            Metrics.CustomEvent(killEventName, killEventData);
            
            AchievementManager.CheckCombatAchievements(attacker);
        }

	    if (info.attackResult == AttackResult.Hit || info.attackResult == AttackResult.Stunned)
	    {
		    defender.lastDamage = DamageType.Ranged;
	    }
	    // The count rises after this shot's to-hit was computed, so the multipleShotMod penalty
	    // applies from the next shot.
	    attacker.shotsTaken++;

        return info;
    }

    /// <summary>
    /// target is only read when the character is charging, because of short-circuit evaluation. A
    /// charge into a fear-causing target needs a LeadershipTest unless the charger is immune, and
    /// failing it clears all actions and sets result to false. The charge message is only queued
    /// for a charge that goes ahead.
    /// </summary>
    public ActionInfo ResolveMove(Character character, Character target)
    {
        ActionInfo info = new ActionInfo();

        info.result = true;
        info.destination = character.player.GetDestination();

        info.charging = character.charging;

        if (character.charging && target.FearCausing() && !character.ImmuneToFear() && !LeadershipTest(character))
        {
            character.availableActions = Actions.None;
            info.result = false;
            info.mentalState |= MentalState.Fear;
        }

        if (info.result && info.charging)
        {
            Dictionary<string, object> args = new Dictionary<string, object> { 
	            { "name", character.name }
            };
            MessageDisplay.QueueMessage(Localisation.GetString("t.battle.msg.charge", args));
        }

        return info;
    }

    public ActionInfo ResolveAttack(Character attacker, Character defender, bool force = false)
    {
        MentalState mentalState = MentalState.None;

        attacker.ActiveItem = attacker.GetSlotItem(ItemSlot.RightHand);
        attacker.CheckNoisyAction();

        // One attack is spent and both sides are flagged in combat before any roll, so a failed
        // attack still locks them together.
        attacker.availableAttacks--;
        attacker.inCombat = true;
        defender.inCombat = true;

        int value = GetMeleeToHit(attacker, defender);

        if (defender.FearCausing() && !attacker.ImmuneToFear() && !LeadershipTest(attacker))
        {
            // Fear replaces the normal to-hit with 50 minus the defender's weapon skill, with no
            // clamp. For example, a weapon skill of 30 gives 20.
            value = 50 - defender.GetWeaponSkill();
            mentalState |= MentalState.Fear;
        }

        int attack = attacker.GetStrength();
        int rolls = GetDamage(attack);
        int stopped;
        int hits = GetHits(rolls, value, GetDefence(attacker, defender), out stopped);

        if (force)
        {
            // A forced attack fixes the roll outcome at one hit, but the "hits" abilities below
            // and the critical and parry rolls in ApplyDamage still change it.
            hits = 1;
            stopped = 0;
        }

        hits = attacker.ApplyAbilities("hits", hits);

        ActionInfo info = ApplyDamage(hits, stopped, attacker, defender);
        // ApplyDamage never sets mentalState, so this carries only the attacker's fear flag.
        info.mentalState = mentalState;

        string eventName = "itemActioned";
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "action", "Melee" },
            { "itemID", attacker.ActiveItem.GetAssetName() },
            { "itemName", attacker.ActiveItem.GetName() },
            { "itemType", attacker.ActiveItem.GetItemType() },
            { "hits", hits },
	        { "userLevel", attacker.data.level },
	        { "userXP", attacker.data.xp }
        };
        Metrics.CustomEvent(eventName, eventData);

        
        if (info.attackResult == AttackResult.OutOfAction)
        {
            string killEventName = "playerKill";
            Dictionary<string, object> killEventData = new Dictionary<string, object>
            {
                { "targetID", "unused" },
                { "targetType", defender.data.template },
                { "matchID", "unused" },
                { "attackerIsPlayer", attacker.player.IsLocal },
                { "attackType", "Melee" },
                { "injury", info.injury.ToString() }
            };
            Metrics.CustomEvent(killEventName, killEventData);
            
            AchievementManager.CheckCombatAchievements(attacker);
        }

        if (attacker.player.IsLocal && info.damage >= 12)
			AchievementManager.UnlockAchievement("mightyblow");

	    if (info.attackResult == AttackResult.Hit || info.attackResult == AttackResult.Stunned)
	    {
		    defender.lastDamage = DamageType.Melee;
	    }

		return info;
    }

    /// <summary>
    /// ApplyDamage rolls for a critical once per attack and doubles the hits, then rolls for a
    /// parry, which reduces hits by parryHitsReduction with a floor of 0. For example, 2 hits with
    /// a critical become 4, and a parry reduction of 1 leaves 3. The result comes from the
    /// defender's state after the loss, even when a parry cut the hits to 0.
    /// </summary>
    private ActionInfo ApplyDamage(int hits, int stopped, Character attacker, Character defender, bool parry = true)
    {
        ActionInfo info = new ActionInfo();

        if (hits > 0)
        {
            bool critical = rand.Chance(attacker.GetCriticalHitChance());
            int parryChance = parry ? defender.GetParryChance() : 0;
            hits = critical ? hits * 2 : hits;
            info.critical = critical;

            // A stunned defender never parries, and when parryChance is 0 no random number is
            // drawn.
            if (!defender.isStunned() && parryChance > 0 && rand.Chance(parryChance))
            {
                hits = Math.Max(0, hits - data.parryHitsReduction);
                info.parried = true;
            }

            defender.HitPoints -= hits;
            info.damage = hits;

            if (defender.isOutOfAction())
            {
                info.attackResult = AttackResult.OutOfAction;
            }
            else if (defender.isStunned())
            {
                info.attackResult = AttackResult.Stunned;

                // stunning removes fear state
                MentalState state = defender.GetMentalState();
                state &= ~MentalState.Fear;
                defender.UpdateMentalState(state);
            }
            else
            {
                info.attackResult = AttackResult.Hit;
            }

            // Injuries are resolved and kills counted only when this hit took the defender out of
            // action.
            if (info.attackResult == AttackResult.OutOfAction)
            {
                attacker.kills++;

                info.injury = injuryResolver.ResolveOutOfAction(defender);
            }
        }
        else if (stopped > 0)
        {
            // Rolls that reached the to-hit value but not the wound value still count as a
            // Deflected result when nothing wounded.
            info.attackResult = AttackResult.Deflected;
        }

        return info;
    }

    /// <summary>
    /// Each full 10 points of strength gives one roll, and the last digit gives a tenfold percent
    /// chance of one more. For example, strength 34 gives 3 rolls plus a 40% chance of a fourth.
    /// Strength below 10 can give 0 rolls.
    /// </summary>
    public int GetDamage(int strength)
    {
        int rolls = strength / 10;
        int remainderChance = strength % 10 * 10;
        if (remainderChance > 0 && rand.Chance(remainderChance))
            rolls += 1;
        return rolls;
    }

    public int GetHits(int rolls, int toHit, float defence, out int stopped)
    {
        int hits = 0;
        stopped = 0;

        // The wound threshold is the to-hit value scaled by defence and truncated. For example, 60
        // times 0.8 gives 48.
        int toWound = (int)(toHit * defence);

        for (int i = 0; i < rolls; i++)
        {
            int roll = rand.Range(0, 101);

            // With toHit 60 and toWound 48, a roll of 30 is a hit, 55 is stopped and 70 is a miss
            // that counts toward neither.
            if (roll <= toHit)
            {
                if (roll <= toWound)
                {
                    hits++;
                }
                else
                {
                    stopped++;
                }
            }
        }

        return hits;
    }

    /// <summary>
    /// A stunned character always routs without drawing a random number. Otherwise it routs when a
    /// Chance on its own leadership fails, and unlike LeadershipTest no nearby leader's value is
    /// used. A result of true means it routed and lost all actions.
    /// </summary>
    public ActionInfo ResolveRout(Character character)
    {
        int leadership = character.GetLeadership();
        ActionInfo info = new ActionInfo();

        if (character.isStunned() || !rand.Chance(leadership))
        {
            character.availableActions = Actions.None;
            info.result = true;
        }

        return info;
    }

    /// <summary>
    /// A result of true means the test failed and the character loses all actions this turn.
    /// </summary>
    public ActionInfo ResolveStupidity(Character character)
    {
        ActionInfo info = new ActionInfo();

        if (!LeadershipTest(character))
        {
            info.result = true;
            character.availableActions = Actions.None;
        }

        return info;
    }

    public ActionInfo ResolveConsumable(Character character, Character target)
    {
        ActionInfo info = new ActionInfo();

        // When the last used pouch slot holds nothing or a non-consumable item, result stays at
        // its default and no event is sent.
        ConsumableItem item = character.GetPouchSlotItem(character.lastUsedItem) as ConsumableItem;
        if (item != null)
        {
            info.result = item.Activate();

            string eventName = "itemActioned";
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "action", "Item" },
                { "itemID", item.GetAssetName() },
                { "itemName", item.GetName() },
                { "itemType", item.GetItemType() },
	            { "userLevel", character.data.level },
	            { "userXP", character.data.xp }
            };
            Metrics.CustomEvent(eventName, eventData);
        }

        return info;
    }

    /// <summary>
    /// The character's own leadership is replaced by its leader's when the leader is not stunned
    /// and is within the player's leader range, whether that value is higher or lower.
    /// </summary>
    public bool LeadershipTest(Character character)
    {
        Player player = character.player;
        int leadership = character.GetLeadership();
        Character leader = player.GetLeader();

        if (!leader.isStunned() && Vector3.Distance(character.position, leader.position) <= player.GetLeaderRange())
        {
            leadership = leader.GetLeadership();
        }

        return rand.Chance(leadership);
    }

    /// <summary>
    /// Gives a rough expected melee damage using a fixed base of 50 instead of meleeBase. GetDamage
    /// draws from the shared random generator, so the estimate varies between calls. For example, a
    /// skill edge of 10 gives 60, times defence 0.8 gives 48, and with 3 rolls and 2 attacks that
    /// is 2.88, truncated to 2.
    /// </summary>
    public int GetPotentialDamage(Character attacker, Character defender)
    {
        int skill = 50 + (attacker.GetWeaponSkill() - defender.GetWeaponSkill());
        int rolls = GetDamage(attacker.GetStatLine().Strength);
        skill = (int) (skill * GetDefence(attacker, defender));

        return (int)(rolls * (skill * 0.01f) * attacker.GetStatLine().Attacks);
    }

    void OnDrawGizmos()
    {
        if (lastVisCheck)
        {
            // The last visibility ray is drawn green if the target was visible and red if not. In
            // the debug rays below, red marks a hit.
            Gizmos.color = visInRange ? Color.green : Color.red;
            Gizmos.DrawLine(visStart, visEnd);
        }

        for (int i = 0; i < debugRays.Count; i++)
        {
            Gizmos.color = debugRays[i].hit ? Color.red : Color.green;
            Gizmos.DrawRay(debugRays[i].start, debugRays[i].dir);
        }
    }
}

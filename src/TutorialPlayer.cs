/*
 * A scripted player for the tutorial battle. Init empties both hands of every character, gives the
 * second character a thrown knife and queues two steps: character 0 moves to a fixed point, then
 * character 1 shoots a fixed target. CheckActions lets the active character act only when its
 * position in the list matches the next step, and each step is removed once used. Moves resolve
 * through the ruleset, while the ranged attack always records a miss. Rout is forced for a leader
 * whenever rout is allowed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

internal class TutorialAction
{
    /// <summary>
    /// The character's position in the characters list, matched against the active character in
    /// CheckActions.
    /// </summary>
    public int index;
    public Actions type;

    public Vector3 position;
    public GameObject target;
}

public class TutorialPlayer : Player
{
    public int index;

    public Stack<ActionEvent> events;

    /// <summary>
    /// This is a stack, so steps are pushed in reverse order; the move is pushed last so it is
    /// popped first.
    /// </summary>
    private Stack<TutorialAction> actions = new Stack<TutorialAction>();

    protected override void Awake()
    {
        base.Awake();


    }

    public override void Init(BattleController battleController, WarbandData warband)
    {
        for(int i=0; i<warband.characters.Count; i++)
        {
            CharacterData data = warband.characters[i];
            // Hands are emptied before base.Init. The warband needs at least two characters,
            // because index 1 is given the knife.
            data.items.SetSlotItem(ItemSlot.LeftHand, string.Empty);
            data.items.SetSlotItem(ItemSlot.RightHand, string.Empty);
        }

        warband.characters[1].items.SetSlotItem(ItemSlot.LeftHand, "human_thrown_knife");

        base.Init(battleController, warband);

        //actions
        TutorialAction move = new TutorialAction();
        move.index = 0;
        move.type = Actions.Move;
        move.position = new Vector3(-1.0f, 0.0f, -1.0f);
        
        TutorialAction shoot = new TutorialAction();
        shoot.index = 1;
        shoot.type = Actions.RangeAttack;
        // The shoot target is fixed now, at Init, as battleController.GetCharacter(0, 0).
        shoot.target = battleController.GetCharacter(0, 0).gameObject;

        actions.Push(shoot);
        actions.Push(move);
    }

    public override void StartGame()
    {
        base.StartGame();
    }

    public override void CheckActions()
    {
        // While a scripted step belongs to another character, or none is left, the active
        // character gets no actions.
        if(actions.Count > 0)
        {
            TutorialAction action = actions.Peek();

            // HandleAction pops the step, so each step runs only once, on the matching character's
            // turn.
            if(action.index == characters.IndexOf(activeCharacter))
                HandleAction();
            else
                activeCharacter.availableActions = Actions.None;
        }
        else
            activeCharacter.availableActions = Actions.None;

        if (battleController.ActionsQueued())
            battleController.ProcessActions();
        else
            base.CheckActions();
    }

    public override void StartTurn()
    {
        base.StartTurn();

        target = null;
        // Removed again at the end of FinishStartTurnRoutine, so it fires once per turn.
        activeCharacter.readyCallback += FinishStartTurn;
    }

    protected override bool ResolveRout()
    {
        // No test is rolled: if routing is allowed and the active character is the leader, the
        // rout always succeeds and the character loses all actions.
        if (canRout && activeCharacter.Leader)
        {
            ActionInfo info = new ActionInfo();
            info.result = true;

            activeCharacter.availableActions = Actions.None;

            isRouted = info.result;
            battleController.AddAction(Actions.Rout, activeCharacter, null, info);

            return true;
        }

        return false;
    }

    protected override IEnumerator FinishStartTurnRoutine()
    {
        // Waits one frame, then resolves stun, rout or being alone, and mental effects in that
        // order, before any queued actions are processed.
        yield return null;

        ResolveStunned();

        if (!ResolveRout())
            CheckAllAlone();

        CheckMentalEffects();

        activeCharacter.readyCallback -= FinishStartTurn;

        if (battleController.ActionsQueued())
            battleController.ProcessActions();
        else
            CheckActions();
    }

    public override void EndTurn()
    {
        base.EndTurn();
    }

    private void HandleAction()
    { 
        TutorialAction action = actions.Pop();

        switch(action.type)
        {
            case Actions.Move:
                HandleMove(action);
                break;
            case Actions.RangeAttack:
                HandleRangeAttack(action);
                break;
        }
    }

    private void HandleMove(TutorialAction action)
    {
        destination = action.position;

        pathfinder.pathCompleteCallback = PathComplete;
        // The path search is given PathComplete as its callback, and StartMove is called right
        // after the search is requested.
        pathfinder.SearchPath(activeCharacter.NavAgent, activeCharacter.position, destination, 0.5f);

        StartMove();
    }

    public override void StartMove()
    {
        if (!BreakFromCombatAttacks(activeCharacter))
        {
            ActionInfo info = ruleset.ResolveMove(activeCharacter, target);
            battleController.AddAction(Actions.Move, activeCharacter, target, info);

            if (info.result)
            {
                activeCharacter.availableActions &= ~Actions.Move;
                // Distance is truncated before the comparison. With a move of 5, a distance of 5.8
                // counts as Move, while 6.2 counts as Run, which also selects the "run" footstep
                // clips.
                activeCharacter.lastMoveRate = (int)travelledDistance <= activeCharacter.GetMove() ? MoveRate.Move : MoveRate.Run;
                activeCharacter.lastMoveDistance = (int)travelledDistance;

                CheckAmbush(activeCharacter);
            }
        }
    }

    protected override void MoveFinished(GameObject sender)
    {
        base.MoveFinished(sender);
    }

    public override void StartAttack()
    {
        base.StartAttack();

        if (!ReactionAttack(activeCharacter, target))
        {
            ActionInfo info = ruleset.ResolveAttack(activeCharacter, target, false);
            battleController.AddAction(Actions.Attack, activeCharacter, target, info);
        }
    }

    private void HandleRangeAttack(TutorialAction action)
    { 
        target = action.target.GetComponent<Character>();

        StartRangeAttack();
    }

    public override void StartRangeAttack()
    {
        base.StartRangeAttack();

        ActionInfo info = new ActionInfo();
        // The scripted shot always misses, whatever the ruleset would decide.
        info.attackResult = AttackResult.Miss;
        battleController.AddAction(Actions.RangeAttack, activeCharacter, target, info);
    }

    public override void StartReload()
    {
        base.StartReload();

        battleController.AddAction(Actions.Reload, activeCharacter, null, null);
    }

    public void StartRetreat()
    {
        // Unlike ResolveRout, this routs at once, with no leader or canRout check.
        isRouted = true;

        ActionInfo info = new ActionInfo();
        info.result = true;
        battleController.AddAction(Actions.Rout, activeCharacter, null, info);
    }
}

/*
 * Plays the visible side of a battle. It animates each action, runs the camera, shows messages and
 * HUD, and opens and closes the battle. BattleController passes an ActionData to AnimateAction,
 * which sets the animating flag and dispatches on the action type. Every branch reaches
 * FinishAction, either through a character or mover "finished" event or through a fixed-delay
 * coroutine; FinishAction clears the flag and invokes finishedCallback. Init must run before
 * anything else: it subscribes to the ruleset's round and turn callbacks, looks up scene objects
 * by tag or name, and registers the custom action handlers. Warband dialogue lines come from JSON
 * resources, are cached per warband type, and are turned into equal-weight chance tables that the
 * battle RNG picks from.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;
using Object = System.Object;

/*
 * Sets up animations for the specified character actions and notifies the BattleController when it's done.
 */
public class BattleView : MonoBehaviour
{
    private Ruleset ruleset;
    private BattleController battleController;
    private CameraScript cam;
    private Image screenFade;
    /// <summary>
    /// The action being animated. Every Animate handler and every completion handler reads it, so
    /// it must stay unchanged until FinishAction has run for that action.
    /// </summary>
    private ActionData currentAction;
    private HiddenOverlayEffect hiddenEffect;
    private InfoDisplay infoDisplay;

    /// <summary>
    /// Indexed by each StatusBar's own order value rather than by scene discovery order, so index i
    /// lines up with player i in UpdateStatusBars.
    /// </summary>
    private List<StatusBar> statusBars = new List<StatusBar>();
    private List<CharacterDialog> characterHUDs = new List<CharacterDialog>();
    /// <summary>
    /// Parsed dialogue JSON keyed by warband type, so each resource file is loaded and parsed once
    /// per BattleView.
    /// </summary>
    private Dictionary<String, JSONNode> dialogCache = new Dictionary<String, JSONNode>();
    /// <summary>
    /// Maps the callbackName of a Custom action to its handler. Each handler is responsible for
    /// eventually calling FinishAction.
    /// </summary>
    private Dictionary<String, UnityAction> customActions = new Dictionary<String, UnityAction>();

    /// <summary>
    /// Invoked once per action by FinishAction, after the animating flag has been cleared.
    /// </summary>
    public ActionAnimFinished finishedCallback;

    /// <summary>
    /// True from AnimateAction until FinishAction. While it is set, UpdateStatusBars ignores calls
    /// so the bars don't change mid-animation.
    /// </summary>
    private bool animating;
    public bool Animating { get { return animating; } }

    private GameUI gameUI;
    private CanvasGroup uiCanvasGroup;
    private CanvasGroup infoCanvasGroup;
    private Text turnText;
    private GameObject enemyTurnText;

    /// <summary>
    /// Per-round counters for the "rainofblows" (10 attacks) and "rapidfire" (15 shots)
    /// achievements. NewRound resets them to zero.
    /// </summary>
    private int attacks = 0;
    private Character attackingCharacter;
    private int shots = 0;

    private CharacterDialog npcDialog;
    private CharacterDialog playerDialog;
    /// <summary>
    /// Set only when the last tutorial intro dialog is dismissed. It is public so other code can
    /// poll for the end of the intro.
    /// </summary>
    public bool introFinished = false;
    private bool endFinished = false;

    /// <summary>
    /// Counts crimson items used by local characters. Nothing shown here resets it, so it
    /// accumulates toward the seven-use achievement for the lifetime of this view.
    /// </summary>
    private int crimsonCount = 0;

	// Use this for initialization
	public void Init(BattleController battleController)
	{
		this.battleController = battleController;
		this.ruleset = battleController.GetRuleset();

		// Subscribing here means turn and round changes update the round indicator and the
		// enemy-turn banner without BattleController calling this view directly.
		ruleset.newRoundCallback += NewRound;
		ruleset.newTurnCallback += NewTurn;

		cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraScript>();
        
		screenFade = GameObject.FindGameObjectWithTag("ScreenFade").GetComponent<Image>();
		// Forces the fade image fully opaque so the scene starts black; FadeIn later fades it to
		// transparent.
		screenFade.color = new Color(screenFade.color.r, screenFade.color.g, screenFade.color.b, 1);

		gameUI = GameObject.FindGameObjectWithTag("GameUI").GetComponent<GameUI>();

		uiCanvasGroup = GameObject.FindGameObjectWithTag("UICanvas").GetComponent<CanvasGroup>();
		// The battle UI stays invisible until StartGame fades it in.
		uiCanvasGroup.alpha = 0;

		infoCanvasGroup = GameObject.FindGameObjectWithTag("MapInfo").GetComponent<CanvasGroup>();

		// These lookups must run before any round, turn or action arrives, because the handlers
		// dereference the stored objects without null checks.
		SetupTurnText();
		SetupEnemyTurnText();
		SetupStatusBars();
		FindCharacterHUDs();

		// optionals:
		GameObject hiddenEffect = GameObject.Find("HiddenEffect");
		// The hidden overlay and the info display are optional. Every later use checks these
		// fields for null.
		if (hiddenEffect != null)
		{
			this.hiddenEffect = hiddenEffect.GetComponent<HiddenOverlayEffect>();
		}

		GameObject infoDisplay = GameObject.Find("InfoDisplay");
		if (infoDisplay != null)
		{
			this.infoDisplay = infoDisplay.GetComponent<InfoDisplay>();
		}

        // These keys must match the callbackName carried by Custom actions. A name with no entry
        // runs no handler in AnimateAction.
        customActions.Add("stupid", AnimateStupidState);
        customActions.Add("frenzy", AnimateFrenzyState);
        customActions.Add("enemySpotted", AnimateEnemySpottedAction);
	}

    private JSONNode GetDialogOptions(String warbandType)
    {
        // On a cache miss, loads Resources/Dialogue/<warbandType>_dialogue as a text asset and
        // parses it. The cached node is returned by key, so the resource must exist for the type
        // requested.
        if (!dialogCache.ContainsKey(warbandType))
        {
            TextAsset dialogTextAsset = Resources.Load("Dialogue/" + warbandType + "_dialogue")
                as TextAsset;
            if (dialogTextAsset != null)
            {
                String dialogString = dialogTextAsset.text;
                JSONNode dialogOptions = JSON.Parse(dialogString);
                dialogCache.Add(warbandType, dialogOptions);
            }
        }

        return dialogCache[warbandType];
    }

	private void NewRound(int round)
	{
		// The round indicator shows the raw round number passed in by the ruleset.
		turnText.text = round.ToString();

		attacks = 0;
		shots = 0;
	}

	private void NewTurn(int player)
	{
		// Player index 0 is treated as the local side: its turn hides the enemy-turn banner, and
		// any other index shows the banner for that player.
		if (player == 0)
		{
			HideEnemyTurnText();
		}
		else
		{
			ShowEnemyTurnText(battleController.GetPlayer(player));
		}
	}

	private void SetupTurnText()
	{
		turnText = GameObject.Find("RoundIndicator").GetComponent<Text>();
	}

	private void SetupEnemyTurnText()
	{
		enemyTurnText = GameObject.Find("EnemyTurnText");
	}

	private void ShowEnemyTurnText(Player player)
	{
		Text text = enemyTurnText.GetComponentInChildren<Text>();
        String msg = String.Empty;
        // Until the enemy has been spotted, the banner uses a generic text. After that, it names
        // the warband by its custom name, or by the localised template name when the custom name
        // is null or empty.
        if (battleController.enemySpotted == false)
        {
            msg =
                Localisation.GetString("t.battle.text.enemyturn");
        }
        else
        {
            msg =
                Localisation.GetString(
                    "t.battle.text.enemyturnnamed",
                    new Dictionary<String, Object>() {
                            { "warband",
                                !String.IsNullOrEmpty(player.warbandData.name)
                                    ? player.warbandData.name
                                    : Localisation.GetString(
                                        player.warbandData.GetTemplate().name)
                                        }
                        });
        }
        text.text = msg;
        FadeAnim anim = enemyTurnText.GetComponent<FadeAnim>();
		anim.Show();
	}

	private void HideEnemyTurnText()
	{
		FadeAnim anim = enemyTurnText.GetComponent<FadeAnim>();
		anim.Hide();
	}

	private void SetupStatusBars()
	{
		GameObject[] statusBarObjects = GameObject.FindGameObjectsWithTag("StatusBar");
		for (int i = 0; i < statusBarObjects.Length; i++)
		{
			// Pads the list with nulls first so each bar can be written at index statusBar.order.
			// The orders must therefore cover 0..count-1, or the assignment is out of range.
			statusBars.Add(null);
		}
		for (int i = 0; i < statusBarObjects.Length; i++)
		{
			StatusBar statusBar = statusBarObjects[i].GetComponent<StatusBar>();
			statusBar.Init(battleController);
			statusBars[statusBar.order] = statusBar;
		}
	}

	private void FindCharacterHUDs()
	{
		// people in the UI 
		GameObject[] huds = GameObject.FindGameObjectsWithTag("CharacterHUD");

		// NPC/player cameos
		GameObject npcDialogObject = GameObject.Find("TutorialNPCDialog");
		// The tutorial cameo dialogs exist only in some scenes. Unity object truthiness leaves the
		// fields null when they are absent.
		if (npcDialogObject)
		{
			npcDialog = npcDialogObject.GetComponent<CharacterDialog>();
		}
		GameObject playerDialogObject = GameObject.Find("TutorialPlayerDialog");
		if (playerDialogObject)
		{
			playerDialog = playerDialogObject.GetComponent<CharacterDialog>();
		}

		// faux dynamic UI for people in generated missions
		for (int i = 0; i < huds.Length; ++i)
		{
			// The same null-padding as the status bars: HUDs are placed by their order value, and
			// orders 0 and 1 start deactivated.
			characterHUDs.Add(null);
		}
		for (int i = 0; i < huds.Length; ++i)
		{
			CharacterDialog hud = huds[i].GetComponent<CharacterDialog>();
			characterHUDs[hud.order] = hud;
            if (hud.order < 2)
            {
                huds[i].SetActive(false);
            }
		}
	}

    public CharacterDialog GetCharacterHUD(int index)
    {
        // Returns null for any index at or beyond the number of HUDs found, instead of throwing.
        return index < characterHUDs.Count ? characterHUDs[index] : null;
    }

	public void FadeIn()
	{
		// The load screen is removed before the 0.25-second fade from black starts.
		LevelManager.RemoveLoadScreen();
		if (screenFade != null)
		{
			StartCoroutine(Fade.FadeImage(screenFade, 0, 0.25f));
		}

		MapInfo info = infoCanvasGroup.GetComponent<MapInfo>();
		// Tutorial battles hide the map info panel and play the scripted intro; other battles
		// initialise the map info panel instead.
		if (BattleController.tutorialBattle)
		{
			info.Hide();
			StartCoroutine(StartTutorialIntro());
		}
		else
		{
			info.Init();
		}
	} 

	private IEnumerator StartTutorialIntro() 
	{ 
		// The short wait lets the scene settle before characters are fetched by (player, index).
		// Index (0,0) is the player character, (0,1) the NPC agent and (1,0) the first enemy.
		yield return new WaitForSeconds(0.1f);

		Character playerCharacter = battleController.GetCharacter(0, 0);
		Character npc = battleController.GetCharacter(0, 1);
		Character enemyOne = battleController.GetCharacter(1, 0);

		// The NPC's items stay hidden for the whole intro and are shown again only in the final
		// dialog callback.
		npc.GetAnimator().SetItemVisibility(false);

		WarbandData warband = GameController.GetActiveWarband();

		cam.SetTarget(npc.gameObject);
		cam.SetAngle(0);
		cam.SetDistance(20);
		cam.SetTime(1);

		yield return new WaitForSeconds(1.5f); 

		GameObject narrativeObj = GameObject.FindGameObjectWithTag("Narrative");
		TutorialText text = narrativeObj.GetComponent<TutorialText>();
		LocalisedText local = narrativeObj.GetComponentInChildren<LocalisedText>();
		// The narrative text is filled with the warband's localised camp name and the NPC's name
		// before its tag is set.
		local.SetParameters(
			new Dictionary<String, Object>() {
				{ "location", Localisation.GetString(warband.GetTemplate().campName) },
				{ "agent", npc.name }
            });
		local.Tag = "t.tutorial.battle.narrative";
		text.Show();
		// Dismissing the narrative starts a chain of five dialogs, suffixed a to e. Each one opens
		// from the previous one's dismissal callback, so the order is fixed and each step records
		// its own tutorial metric.
		text.action = delegate ()
		{
			text.Hide();
			Metrics.TutorialProgress("dismissBarfightNarrative1");

			npcDialog.Show(
				npc,
				Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".a"),
				0,
				0,
				delegate () {
					Metrics.TutorialProgress("dismissBarfightAgent1");

					cam.SetTarget(playerCharacter.gameObject);

					playerDialog.Show(
							playerCharacter,
							Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".b"),
						0,
						0.5f,
						delegate () {
							Metrics.TutorialProgress("dismissBarfightPlayer1");
							cam.SetTarget(npc.gameObject);

							npcDialog.Show(
									npc,
									Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".c"),
								0, 0.5f,
								delegate () {
									Metrics.TutorialProgress("dismissBarfightAgent2");
									cam.SetTarget(playerCharacter.gameObject);

									playerDialog.Show(
											playerCharacter,
											Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".d"),
										0,
										0.5f,
										delegate () {
											Metrics.TutorialProgress("dismissBarfightPlayer2");
											cam.SetTarget(enemyOne.gameObject);
											// Turning the camera 180 degrees while retargeting to
											// the enemy reveals them from the opposite side. The
											// enemy is then marked as spotted, and its faction
											// icon is activated, just as AnimateEnemySpotted does
											// in normal battles.
											cam.SetAngle(cam.angle + 180);
											EventManager.Trigger("EnemySpotted");
											battleController.enemySpotted = true;
											gameUI.SetFactionIconActive(battleController.GetPlayerTeam(enemyOne.player), true);

											npcDialog.Show(
													enemyOne,
													Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".e"),
												0,
												0.5f,
												delegate () {
													Metrics.TutorialProgress("dismissBarfightEnemy1");
													introFinished = true;
													npc.GetAnimator().SetItemVisibility(true);
												}
											);
										}
									);

								}
							);
					   }
					);
				}
			);
		};
	}
		
	public void StartGame()
	{
		// Turning off ignoreParentGroups lets the info panel fade together with its parent group
		// while the UI canvas fades in.
		infoCanvasGroup.ignoreParentGroups = false;
		StartCoroutine(Fade.FadeCanvasGroup(infoCanvasGroup, 0, 0.25f));
		StartCoroutine(Fade.FadeCanvasGroup(uiCanvasGroup, 1, 0.5f));

		gameUI.SetFactionIconActive(0, true);

		// In any playback mode other than Normal, both faction icons are shown from the start and
		// the character display panel is hidden.
		if (BattleController.playbackMode != PlaybackMode.Normal)
		{
			gameUI.SetFactionIconActive(1, true);

			CharacterDisplay display = FindObjectOfType<CharacterDisplay>();
			if (display)
			{
				display.gameObject.SetActive(false);
			}
		}
	}

	public void GameOver(Player winner, int shards, List<Player> players)
	{
		MapInfo info = infoCanvasGroup.GetComponent<MapInfo>();
		// The map info conditions are disabled and the panel is deactivated before the result
		// sequence starts.
		info.DisableConditions();
		info.gameObject.SetActive(false);

		StartCoroutine(ShowResult(winner, shards, players));
	}

	public IEnumerator EndTutorial()
	{
		// Returns a coroutine that callers can yield on. It shows the final NPC line, suffix f,
		// and completes only after that dialog is dismissed and sets endFinished.
		StartCoroutine(Fade.FadeCanvasGroup(uiCanvasGroup, 0, 0.5f));

		Character npc = battleController.GetCharacter(0, 1);
		WarbandData warband = GameController.GetActiveWarband();

		cam.SetTarget(npc.gameObject);

		npcDialog.Show(
			npc,
			Localisation.GetString("t.tutorial.battle.npctext." + warband.type + ".f"),
			0,
			0f,
			delegate () {
				Metrics.TutorialProgress("dismissBarfightAgent6");
				endFinished = true;
			}
		);

		while (!endFinished) 
		{
			yield return null;
		}
	}

	private IEnumerator ShowResult(Player winner, int shards, List<Player> players)
	{ 
		// Waits for the UI fade-out to finish and half a second more before building the result
		// screen.
		yield return Fade.FadeCanvasGroup(uiCanvasGroup, 0, 0.5f);

		yield return new WaitForSeconds(0.5f);

		String tag = String.Empty;
		String result = String.Empty;
        String enemyName = String.Empty;
		Player localPlayer = battleController.GetLocalPlayer();
        Player enemy = null;
        // The enemy is the first player in the list that is not the local player, and it may be
        // null. Its name follows the same rule as the enemy-turn banner: the custom name,
        // otherwise the localised template name.
        for (int i = 0; i < players.Count; ++i)
        {
            if (players[i] != localPlayer)
            {
                enemy = players[i];
                break;
            }
        }
        if (enemy)
        {
            enemyName =
                !String.IsNullOrEmpty(enemy.warbandData.name)
                    ? enemy.warbandData.name
                    : Localisation.GetString(
                        enemy.warbandData.GetTemplate().name);
        }
        if (localPlayer)
		{
            // The result tag depends on the outcome. A local winner gets the rout text when the
            // enemy routed, otherwise the wipe-out text when the enemy team is out of action,
            // otherwise the plain win. A loser is checked the same way against its own rout and
            // wipe-out states.
            if (localPlayer.isWinner)
            {
                if (enemy && enemy.IsRouted())
                {
                    tag = "t.battle.result.routenemy";
                }
                else
                if (enemy && enemy.TeamOutOfAction())
                {
                    tag = "t.battle.result.wipeoutenemy";
                }
                else
                {
                    tag = "t.battle.result.win";
                }
            }
            else
            if (localPlayer.IsRouted())
            {
                tag = "t.battle.result.rout";
            }
            else
            if (localPlayer.TeamOutOfAction())
            {
                tag = "t.battle.result.wipeout";
            }
            else
            {
                tag = "t.battle.result.lose";
            }

            result =
                Localisation.GetString(
                    tag,
                    new Dictionary<String, Object> {
                        {"warband", enemyName}
                    }
                );

            // Dismissing the result display starts Exit, which fades to black and returns to the
            // menu. Without a local player, no result is shown.
            Overlay overlay = GameObject.FindGameObjectWithTag("Overlay").GetComponent<Overlay>();
            GameResultDisplay resultDisplay = overlay.GetResultDisplay();
            resultDisplay.Show(localPlayer.isWinner, shards, result, delegate () {
                StartCoroutine(Exit());
            });
		}
	}

	private IEnumerator Exit() 
	{
		yield return Fade.FadeImage(screenFade, 1, 0.25f);

		battleController.ReturnToMenu();
	}

	private IEnumerator FadeCanvas(CanvasGroup canvas, float aValue, float aTime)
	{
		float alpha = canvas.alpha;
		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{
			canvas.alpha = Mathf.Lerp(alpha, aValue, t);

			yield return null;
		}
		canvas.alpha = aValue;
	}

	private void FinishAction()
	{
		// The flag is cleared before the callback runs, so code reached from the callback already
		// sees the view as idle.
		animating = false;
		if (finishedCallback != null)
		{
			finishedCallback.Invoke();
		}
	}

	public void AnimateAction(ActionData data)
	{
		animating = true;
		currentAction = data;

		// Each case must eventually reach FinishAction. Move, attack and recover wait for
		// animation events; item, reload, flee and rout use timed coroutines; any type without a
		// case finishes at once through AnimateInfoAction.
		switch (data.type)
		{
			case Actions.Move:
				AnimateMoveAction();
				break;
			case Actions.Attack:
				AnimateAttackAction();
				break;
			case Actions.RangeAttack:
				AnimateRangeAttackAction();
				break;
			case Actions.Recover:
				AnimateRecoverAction();
				break;
			case Actions.Reload:
				AnimateReloadAction();
				break;
			case Actions.Rout:
				AnimateRoutAction();
				break;
			case Actions.Flee:
				AnimateFleeAction();
				break;
			case Actions.Item:
				AnimateItemAction();
				break;
			case Actions.Custom:
                UnityAction callback;
                if (customActions.TryGetValue(currentAction.info.callbackName, out callback))
                {
                    callback();
                }
                break;
			default:
				AnimateInfoAction();
				break;
		}
	}

	public void AnimateItemAction()
	{
		Character character = currentAction.character;
		character.UpdateMarker();

		// The item used is the consumable in the pouch slot recorded in lastUsedItem. When that
		// slot holds no consumable, only the message queue and the one-second finish run.
		int itemSlot = character.lastUsedItem;
		ConsumableItem item = character.GetPouchSlotItem(itemSlot) as ConsumableItem;

		if (item != null)
		{
			// The effect comes from the item model's ItemEffect component when the item has a
			// model. It is applied only when the Unity truthiness check on it passes.
			ItemEffect effect = item.GetModel() != null ? item.GetModel().GetComponent<ItemEffect>() : new ItemEffect();
			if (effect)
			{
				effect.Consume(character);
			}

			MessageDisplay.Show(
					Localisation.GetString(
						"t.battle.msg.itemused",
						new Dictionary<String, Object> {
							{ "name", character.name },
							{ "item", item.GetName() }
						}
					)
			);

			string assetName = item.GetAssetName();
			// Achievement progress counts only for the local player's characters and matches exact
			// asset names. Crimson needs seven uses in total.
			if (character.player.IsLocal)
			{
				if (assetName == "human_healing_herb")
				{
					AchievementManager.UnlockAchievement("healer");
				}
				if (assetName == "human_mandrake")
				{
					AchievementManager.UnlockAchievement("rootmuncher");
				}
				if (assetName == "human_crimson")
				{
					crimsonCount++;
					if (crimsonCount >= 7)
					{
						AchievementManager.UnlockAchievement("reddeath");
					}
				}
			}
		}

		MessageDisplay.ShowQueue();

		// The fixed one-second delay stands in for an item animation event before the action
		// completes.
		StartCoroutine(StartItemUsedFinished());
	}

	private IEnumerator StartItemUsedFinished()
	{
		yield return new WaitForSeconds(1);
		FinishAction();
	}

	public void AnimateRecoverAction()
	{
		Character character = currentAction.character;

		// The camera follows a recovering character only when it belongs to a non-local player and
		// is not hidden.
		if (!character.player.IsLocal && !character.Hidden)
		{
			cam.SetTarget(character.gameObject);
		}
		character.UpdateMarker();

		// Characters that cannot be stunned have nothing to show and finish immediately.
		// Otherwise, info.result decides between the recover and stunned messages.
		if (character.CanStun)
		{
			bool success = currentAction.info.result;
			String msgTag = success ? "t.battle.msg.recover" : "t.battle.msg.stunned";
			if (infoDisplay != null)
			{
				infoDisplay.ShowInfo(Localisation.GetString(msgTag), character.position);
			}

			if (success)
			{
				// On success, completion is tied to the character's recover animation through
				// animFinished. A failed recovery waits one second instead.
				character.animFinished += RecoverFinished;
				character.Recover();
			}
			else
			{
				StartCoroutine(StartRecoverFinished());
			}
		}
		else
		{
			FinishAction();
		}
	}
	
	public void AnimateReloadAction()
	{
		if (infoDisplay != null)
		{
			infoDisplay.ShowInfo(
					Localisation.GetString("t.battle.msg.reload"),
					currentAction.character.position
					);
		}
		// Reload has no animation of its own, so it reuses the one-second timer that ends through
		// RecoverFinished.
		StartCoroutine(StartRecoverFinished());
	}

	private IEnumerator StartRecoverFinished()
	{
		yield return new WaitForSeconds(1);
		RecoverFinished();
	}

	private void RecoverFinished()
	{
		Character character = currentAction.character;
		// Unsubscribing is required so a later animFinished on this character doesn't finish a
		// different action. When the call arrives through the timer, the removal finds nothing to
		// remove.
		character.animFinished -= RecoverFinished;

		FinishAction();
	}

	public void AnimateMoveAction()
	{
		Character character = currentAction.character;
		ActionInfo info = currentAction.info;

		// A false result means the move was blocked, for example by a mental state. That state is
		// reported and the action ends without moving.
		if (info.result)
		{
			MessageDisplay.ShowQueue();
			SetupMove();
		}
		else
		{
            ReportMentalState(character, info.mentalState);
            FinishAction();
		}
	}

    private void AnimateFleeAction()
    {
        Player player = currentAction.character.player;
        cam.SetTarget(currentAction.character.gameObject);
        BattleController.ShowHint("allalone");

        MessageDisplay.ShowQueue();
        MessageDisplay.Show(
                Localisation.GetString(
                    "t.battle.msg.flee",
                    new Dictionary<String, Object> {
                        { "name", currentAction.character.name }
                    }));

        // The flee line is drawn from the "flee" list of the warband's dialogue. It shows for 3
        // seconds, which matches the delay in FinishFleeMessage.
        ChanceEntry[] chanceTable =
            BuildChanceTableFromDialogOptions(
                GetDialogOptions(player.GetWarbandType()),
                "flee");
        player.ShowMessage(
            currentAction.character,
            (String) battleController.GetRNG().ChanceFromTable(chanceTable),
            3.0f);

        StartCoroutine(FinishFleeMessage());
    }

    private IEnumerator FinishFleeMessage()
    {
        yield return new WaitForSeconds(3.0f);
        FinishAction();
    }

	private void SetupMove()
	{
		Character character = currentAction.character;
		Vector3 destination = currentAction.info.destination;
		Player player = character.player;

        MoveController moveController = character.GetMoveController();
        // The callback is subscribed before Move is called so the arrival can't be missed.
        // MoveFinished removes it again.
        moveController.targetReachedCallback += MoveFinished;

		HiddenState newState;
		// WillHide is evaluated before the move starts, so it sees the character's current state;
		// newState receives the hidden state after the move.
		bool hideCheck = player.WillHide(character, destination, out newState);

		character.Move(destination);

		if (!character.player.IsLocal && BattleController.playbackMode == PlaybackMode.Normal)
		{
            // For a hidden enemy in normal playback that will only leave a hint, there is a 25%
            // chance the camera looks at the midpoint of the path, the position is broadcast and
            // the footprints hint appears.
            if (character.hiddenState != HiddenState.Visible &&
                newState == HiddenState.Hint)
            {
				if (RandomUtil.Chance(25))
				{
					Vector3 lerp = Vector3.Lerp(character.position, destination, 0.5f);
					cam.SetTarget(lerp);
					battleController.BroadcastPositionToPlayers(character, player.GetDestination());

					BattleController.ShowHint("footprints");
				}
			}
            else
            if (character.hiddenState > HiddenState.None && newState > HiddenState.None)
			{
				cam.SetTarget(character.gameObject);
			}
		}
		else
		{
			cam.SetTarget(character.gameObject);
		}

		// A failed hide check clears Hidden. A passing check leaves the current Hidden value
		// unchanged.
		if (!hideCheck)
		{
			character.Hidden = hideCheck;
		}

		// Compares the stored hiddenState from before the move with newState, so it must run
		// before hiddenState is overwritten below. An enemy becoming Visible triggers the
		// first-contact announcement.
		if (!character.player.IsLocal && BattleController.playbackMode == PlaybackMode.Normal &&
			character.hiddenState != HiddenState.Visible && 
				newState == HiddenState.Visible)
		{
			AnimateEnemySpotted(player);
		}

		character.hiddenState = newState;
		character.RefreshHiddenState();
	}
		
	public void MoveFinished(GameObject sender)
	{
		MoveController mover = sender.GetComponent<MoveController>();
		// Removing the handler keeps this mover from finishing later actions that are animated
		// through other paths.
		mover.targetReachedCallback -= MoveFinished;

		Character character = sender.GetComponent<Character>();
		character.StopMove();

		FinishAction();
	}

	public void AnimateAttackAction()
	{
		Character character = currentAction.character;
		Character target = currentAction.target;
		ActionInfo info = currentAction.info;

		// Each side's enemy is set to the other before the animation. The attacker's animFinished
		// then leads to DisplayAttackResult, which drives the rest of the sequence.
		character.enemy = target;
		target.enemy = character;
        MentalState state = info.mentalState;
        if (state != MentalState.None)
        {
            ReportMentalState(character, state);
        }
        character.LookAt(target.position);
        target.LookAt(character.position);

        character.animFinished += DisplayAttackResult;
		character.Attack();

		cam.SetTarget(character.gameObject);

		if (character.player.IsLocal)
		{
			// Only attacks by the local character stored in attackingCharacter are counted, and
			// that field is set on the first local attack. Ten such attacks before NewRound resets
			// the counter unlock the achievement.
			if (attackingCharacter == null)
			{
				attackingCharacter = character;
			}
			if (attackingCharacter == character)
			{
				attacks++;
				if (attacks >= 10)
				{
					AchievementManager.UnlockAchievement("rainofblows");
				}
			}
		}
	}

	public void AnimateRangeAttackAction()
	{
		Character character = currentAction.character;
		Character target = currentAction.target;
		ActionInfo info = currentAction.info;

		character.enemy = target;
		target.enemy = character;

		// Firing a noisy left-hand ranged weapon while hidden shows a hint to the local player.
		if (character.player.IsLocal && character.GetSlotRangeItem(ItemSlot.LeftHand).IsNoisy() && character.Hidden)
		{
			BattleController.ShowHint("firewhenhidden");
		}

		// The old state is saved before the shot updates hiding, so a non-local shooter going from
		// not visible to Visible triggers the enemy-spotted announcement.
		HiddenState oldState = character.hiddenState;

		character.player.UpdateHiddenState(character);
		character.RefreshHiddenState();

		if (!character.player.IsLocal && BattleController.playbackMode == PlaybackMode.Normal
				&& oldState != HiddenState.Visible && 
					character.hiddenState == HiddenState.Visible)
		{
			AnimateEnemySpotted(character.player);
		}

		character.LookAt(target.position);

		// The camera's two points are ordered differently by side. A local shooter gets the target
		// raised 2.5 units and then the shooter; a remote shooter gets itself raised and then the
		// target.
		Vector3 first = character.player.IsLocal ? target.position + new Vector3(0, 2.5f, 0) : character.position + new Vector3(0, 2.5f, 0);
		Vector3 second = character.player.IsLocal ? character.position : target.position;

		// The fire animation and the DisplayAttackResult subscription start only once the camera
		// reports it is in place.
		cam.FocusFire(second, first, delegate () {
			character.animFinished += DisplayAttackResult;

			Vector3 destination = target.position;
			// Hits aim 2.5 units above the target's position and misses aim 3.5 units above, so a
			// miss visibly passes over the target.
			destination.y += info.attackResult != AttackResult.Miss ? 2.5f : 3.5f;

			character.Fire(destination);
		});

		// Shots by any local character count here, and 15 in one round unlock the achievement.
		if (character.player.IsLocal)
		{
			shots++;
			if (shots >= 15)
			{
				AchievementManager.UnlockAchievement("rapidfire");
			}
		}
	}

    private IEnumerator FinishAnimateEnemySpotted()
    {
        yield return new WaitForSeconds(3.0f);
        FinishAction();
    }

	public void AnimateRoutAction()
	{
		Character leader = currentAction.character;
		Player player = leader.player;

		bool routed = currentAction.info.result;

        // When more than one character is still alive, the "_multi" dialogue lists are used. Both
        // tables are built even though only one is drawn from.
        ChanceEntry[] rallyChanceTable =
            BuildChanceTableFromDialogOptions(
                GetDialogOptions(player.GetWarbandType()),
                leader.player.LiveCharacterCount() > 1 ? "rally_multi" : "rally");

        ChanceEntry[] routChanceTable =
            BuildChanceTableFromDialogOptions(
                GetDialogOptions(player.GetWarbandType()),
                leader.player.LiveCharacterCount() > 1 ? "rout_multi" : "rout");

        // A routed leader shows a line from the rout table, and one that holds shows a rally line
        // and rallies. Tutorial battles use a fixed line instead of a random one.
        if (routed)
		{
			if (BattleController.tutorialBattle)
			{
				player.ShowMessage(
					leader, 
					Localisation.GetString("t.tutorial.battle.npctext.d"),
					3.0f);
			}
			else
			{
				player.ShowMessage(
						leader,
						(String) battleController.GetRNG().ChanceFromTable(routChanceTable),
						3.0f);
			}
			// On a rout the camera moves to the leader's position; a rally leaves the camera where
			// it is.
			cam.SetTarget(leader.position);
		}
		else
		{
			player.ShowMessage(
					leader,
					(String) battleController.GetRNG().ChanceFromTable(rallyChanceTable),
					3.0f);
			leader.Rally();
		}

		// Completion always waits 3 seconds, matching the message duration.
		StartCoroutine(FinishRoutAction());
	}

	private IEnumerator FinishRoutAction()
	{
		yield return new WaitForSeconds(3.0f);
		FinishAction();
	}

	public void AnimateHint(Character character)
	{
		Player player = character.player;
        
        // Shows a random line from the warband's "hidden" list over the character. It does not
        // finish any action.
        ChanceEntry[] chanceTable =
            BuildChanceTableFromDialogOptions(
                GetDialogOptions(player.GetWarbandType()),
                "hidden");
		String msg = (String) battleController.GetRNG().ChanceFromTable(chanceTable);

        player.ShowMessage(
			character,
			msg,
			3.0f);
	}

	private void AnimateEnemySpotted(Player enemy)
	{
		// The announcement happens at most once per battle, because enemySpotted is set
		// afterwards. Tutorial battles skip it because their intro reveals the enemy. It does not
		// call FinishAction, since it runs inside a move or shot that finishes by its own path.
		if (!BattleController.tutorialBattle && !battleController.enemySpotted)
		{
			BattleController.ShowHint("firstcontact");

			EventManager.Trigger("EnemySpotted");

			String msg;
			Player local = battleController.GetLocalPlayer();
            msg =
                Localisation.GetString(
                    "t.battle.text.enemyspotted.normal",
                    new Dictionary<String, Object> {
                        {
                            "warband",
                            !String.IsNullOrEmpty(enemy.warbandData.name)
                            ? enemy.warbandData.name
                            : Localisation.GetString(
                                enemy.warbandData.GetTemplate().name)
                        }});
			local.ShowMessage(
				local.GetLeader(),
				msg,
				3.0f);
			
			battleController.enemySpotted = true;
			gameUI.SetFactionIconActive(battleController.GetPlayerTeam(enemy), true);
		}
	}

	private void AnimateEnemySpottedAction()
	{
		// The Custom "enemySpotted" handler. It announces the enemy the same way and finishes
		// after 3 seconds; when already spotted or in the tutorial, it finishes immediately.
		if (!BattleController.tutorialBattle && !battleController.enemySpotted)
		{
			BattleController.ShowHint("firstcontact");
			
			EventManager.Trigger("EnemySpotted");

            Character character = currentAction.character;
            Character enemy = currentAction.target;
            Player target = currentAction.target.player;
			if (enemy)
			{
				cam.SetTarget(enemy.gameObject);
			}
			
			String msg;
			Player local = battleController.GetLocalPlayer();
            msg =
                Localisation.GetString(
                    "t.battle.text.enemyspotted.normal",
                    new Dictionary<String, Object> {
                       {
                           "warband",
                               !String.IsNullOrEmpty(target.warbandData.name)
                               ? target.warbandData.name
                               : Localisation.GetString(
                                   target.warbandData.GetTemplate().name)
                       }});
			// The active character speaks the line when it is the spotter; otherwise the local
			// leader does.
			local.ShowMessage(
				character == ruleset.ActiveCharacter ? character : local.GetLeader(),
				msg,
				3.0f);
			
			battleController.enemySpotted = true;
			gameUI.SetFactionIconActive(battleController.GetPlayerTeam(target), true);

            StartCoroutine(FinishAnimateEnemySpotted());
        }
		else
		{
			FinishAction();
		}
	}

	public void AnimateInfoAction()
	{
		FinishAction();
	}

    public void AnimateStupidState()
    {
        BattleController.ShowHint("stupid");
        MessageDisplay.Show(
                Localisation.GetString(
                    "t.battle.msg.stupid",
                    new Dictionary<String, Object>() {
                        { "name", currentAction.character.name } }));
        // Reuses the one-second item timer so the stupidity message stays on screen before the
        // action completes.
        StartCoroutine(StartItemUsedFinished());
    }

    public void AnimateFrenzyState()
    {
        MessageDisplay.Show(
                Localisation.GetString(
                    "t.battle.msg.frenzy",
                    new Dictionary<String, Object>() {
                        { "name", currentAction.character.name } }));
        FinishAction();
    }

    private void DisplayAttackResult()
	{
		// Only attacks and ranged attacks should lead here. A mismatch is logged and processing
		// continues anyway.
		if (currentAction.type != Actions.Attack && currentAction.type != Actions.RangeAttack)
		{
			Debug.LogError("invalid action data!");
		}

		Character character = currentAction.character;
		Character target = currentAction.target;
		Player player = target.player;
		ActionInfo info = currentAction.info;

		// Removing the handler first means a later animation from the attacker cannot run this
		// result handling a second time.
		character.animFinished -= DisplayAttackResult;
		target.UpdateMarker();

		if (info.critical)
		{
			BattleController.ShowHint("critical");
		}
		if (info.parried)
		{
			BattleController.ShowHint("parry");
		}

		if (info != null)
		{
			// Hits, deflections and stuns play the target's hit reaction, and out-of-action plays
			// its death. A miss leaves the target untouched.
			switch (info.attackResult)
			{
				case AttackResult.Miss:
					break;
				case AttackResult.Hit:
					target.Attacked();
					break;
				case AttackResult.Deflected:
					target.Attacked();
					break;
				case AttackResult.Stunned:
					target.Attacked();
					BattleController.ShowHint("stun");
					break;
				case AttackResult.OutOfAction:
					target.Die();
					break;
			}
		}

		// The target's reaction animation ends the action through StartAttackFinished. This
		// subscription comes before SetOutOfAction so the event from that call is not missed.
		target.animFinished += StartAttackFinished;

		if (info.attackResult == AttackResult.OutOfAction)
		{
			target.SetOutOfAction();
		}

		if (character.player.IsLocal && info.injury == BaseResult.Dead)
		{
			AchievementManager.UnlockAchievement("killer");
		}
		if (target.player.IsLocal && info.parried)
		{
			AchievementManager.IncrementAchievement("fencer", 1);
		}

		if (infoDisplay != null)
		{
			infoDisplay.ShowAttackInfo(
					player,
					info,
					target.position);
		}

		// A miss plays no target animation, so the subscription is removed and a one-second timer
		// finishes the attack instead.
		if (info.attackResult == AttackResult.Miss)
		{
			target.animFinished -= StartAttackFinished;
			
			StartCoroutine(AttackFinishedRoutine());
		}
	}

	private IEnumerator AttackFinishedRoutine()
	{
		yield return new WaitForSeconds(1);
		AttackFinished();
	}

	private void StartAttackFinished()
	{
		Character target = currentAction.target;
		if (target == null)
		{
			Debug.LogError("target should not be null! action: " + currentAction.type);
		}

		// Plays the stunned pose after the hit reaction when the target ended up stunned.
		if (target != null && target.isStunned())
		{
			target.Stunned();
		}

		target.animFinished -= StartAttackFinished;

		AttackFinished();
	}

	private void AttackFinished()
	{
		FinishAction();
	}

	public void UpdateStatusBars(List<Player> players)
	{
		// Calls made during an action are ignored; the bars change only on a call made once the
		// animation has completed.
		if (animating)
		{
			return;
		}

		for (int i = 0; i < players.Count; i++)
		{
			if (i < statusBars.Count)
			{
				float amount = 0;
				int baseValue = players[i].GetStartingHP();
				int currentValue = 0;
				int added = 0;

				List<Character> characters = players[i].characters;
				for (int j = 0; j < characters.Count; j++)
				{
					if (characters[j].isOutOfAction())
					{
						added++;
					}
					else
					{
						// A character still in action counts at least 1 HP. With hpBasedRout, a
						// starting HP of 20 and characters at 5 HP, 0 HP and out of action, the
						// sum is 5+1=6 and the bar reads 0.3.
						currentValue += Mathf.Max(1, characters[j].HitPoints);
					}
				}

				if (ruleset.hpBasedRout)
				{
					amount = (float) currentValue / (float) baseValue;
				}
				else
				{
					// Without HP-based rout the bar is the share still in action: 3 characters
					// with 1 out of action gives 2/3.
					amount = (float) (characters.Count - added) / (float) characters.Count;
				}

				statusBars[i].amount = amount;
			}
		}
	}

	public void FocusObjective(Objective objective)
	{
		cam.SetTarget(objective.gameObject);
	}

	private void WyrdstoneCollected()
	{
		MessageDisplay.Show(Localisation.GetString("t.battle.msg.collect.shard"));
	}

	private void ContainerCollected(Pickup pickup)
	{
		List<String> contents = pickup.GetContents();

		// Gold is announced only when nonzero. Each content id is then announced, either as a
		// wyrdstone shard or by its localised item name.
		if (pickup.gold != 0)
		{
			MessageDisplay.Show(
					Localisation.GetString(
						"t.battle.msg.collect.gold",
						new Dictionary<String, Object>() {
                            { "gold", pickup.gold }}));
		}

		for (int i = 0; i < contents.Count; i++)
		{
			if (contents[i] == "wyrdstone")
			{
				MessageDisplay.Show(Localisation.GetString("t.battle.msg.collect.shard"));
			}
			else
			{
				MessageDisplay.Show(
						Localisation.GetString(
							"t.battle.msg.collect.item",
							new Dictionary<String, Object>() {
                                { "item", Localisation.GetString("t.item.name." + contents[i]) }}));
			}
		}
	}

	public void PickupCollected(Pickup pickup)
	{
		// Pickup types other than "wyrdstone" and "container" produce no message.
		switch (pickup.type)
		{
			case "wyrdstone":
				WyrdstoneCollected();
				break;
			case "container":
				ContainerCollected(pickup);
				break;
		}
	}

    private ChanceEntry[] BuildChanceTableFromDialogOptions(JSONNode node, String type)
    {
        JSONArray options = node[type].AsArray;
        // Every line gets the same weight, 100 divided by the count and truncated to an int; three
        // options give 33 each.
        float chance = 100f / (float) options.Count;
        ChanceEntry[] table = new ChanceEntry[options.Count];
        for (int i = 0; i < options.Count; ++i)
        {
            table[i] = new ChanceEntry((int) chance, options[i].Value);
        }
        return table;
    }

	public void ShowHiddenEffect(Vector3 position)
	{
		if (hiddenEffect != null)
		{
			hiddenEffect.Show(position);
		}
	}

    private void ReportMentalState(Character character, MentalState state)
    {
        // MentalState is tested as flags, so fear and frenzy can both be reported for the same
        // character, fear first.
        if ((state & MentalState.Fear) != 0)
        {
            MessageDisplay.Show(
                Localisation.GetString(
                    "t.battle.msg.scared",
                    new Dictionary<String, Object>() {
                        { "name", character.name }}));
 
            BattleController.ShowHint("fear");
        }
        if ((state & MentalState.Frenzy) != 0)
        {
            MessageDisplay.Show(
                Localisation.GetString(
                    "t.battle.msg.frenzy",
                    new Dictionary<String, Object> {
                        { "name", character.name } }));
        }
    }
}

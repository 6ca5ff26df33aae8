/*
 * Runs one battle scene from setup to results: it builds the players for the current playback
 * mode, waits for their characters to load and spawn, then moves through the Init, Intro and
 * Playing states before GameOver settles XP, gold, items and achievements. Setup is chained: Awake
 * starts Init, GameController's callback builds everything, and WaitForPlayers polls until loading
 * ends. During play, characters' actions pass through a FIFO queue that BattleView animates one at
 * a time; its finished callback re-enters FinishAction, which queues any follow-up and pulls the
 * next action. When recording is on, the seed, warbands and every animated-to-be action are saved
 * so a Historic playback can rebuild the same match from the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleController : MonoBehaviour
{
    /// <summary>
    /// Turn order of the battle, and the index every other part uses: defender lookup, faction
    /// icons, HUDs, recorded action indices and historic warbands all refer to a player by its
    /// position here.
    /// </summary>
    private List<Player> players = new List<Player>();
    /// <summary>
    /// Pending actions, drained one per finished animation by ProcessActions and FinishAction.
    /// </summary>
    private Queue<ActionData> actions = new Queue<ActionData>();
    /// <summary>
    /// Static, so these settings survive scene loads; Awake and ReturnToMenu are the only places
    /// here that change them besides the declarations.
    /// </summary>
    public static bool recordMatch;
    public static MatchRecord matchRecord;
    /// <summary>
    /// Chooses which kind of players OnGameControllerLoaded creates and whether the intro and game
    /// over advance without input.
    /// </summary>
    public static PlaybackMode playbackMode = PlaybackMode.Normal;
    public static bool tutorialBattle;

    public bool AICanMove = true;
    public bool AICanAttack = true;
    public bool AICanShoot = true;
    /// <summary>
    /// In Simulation mode one extra AI player is added on top of this count, standing in for the
    /// local side.
    /// </summary>
    public int numAIOpponents = 1;
    public bool allowHidden = true;
    public bool usePool = true;
    [TooltipAttribute("if -1, randomises. Note, does not include captain in count")]
    public int AIWarbandSize = -1;
    public bool simulate;
    public bool playback;
    /// <summary>
    /// Warbands added in creation order by CreateLocalPlayer and FetchWarband;
    /// RecordInitialMatchData saves them in this order, which CreateHistoricPlayer then reads back
    /// by player index.
    /// </summary>
    public List<WarbandData> warbands = new List<WarbandData>();
    public WarbandData aiWarband;

    TeamColourData teamColours;
    public GameObject headRendererPrefab;
    public GameObject battleMusicPrefab;
    /// <summary>
    /// Set when the Playing state begins; GameOver measures the match length from it.
    /// </summary>
    DateTime startTime;

    GameRandom rand;
    BattleView view;
    Ruleset ruleset;
    InjuryResolver injuryResolver;

    public bool enemySpotted;

    Player _localPlayer;
    /// <summary>
    /// Looks up the first object tagged Player and caches its Player component. A failed lookup
    /// caches nothing, so the search is repeated on the next access until one is found.
    /// </summary>
    Player localPlayer
    {
        get
        {
            if (_localPlayer == null)
            {
                var obj = GameObject.FindGameObjectWithTag("Player");
                if (obj)
                {
                    _localPlayer = obj.GetComponent<Player>();
                }
            }
            return _localPlayer;
        }
    }
    Map map;
    GameState state;
    string opponentName;
    /// <summary>
    /// Server match index from ReportOpponent; -1 means no match was reported and UpdateMatch sends
    /// nothing.
    /// </summary>
    int matchIndex = -1;
    /// <summary>
    /// Created only by ReportOpponentResponseCallback, so GameOver writes a result into it only
    /// after the server has answered.
    /// </summary>
    MatchData matchData;
    int enemyRating;

    public Ruleset GetRuleset()
    {
        return ruleset;
    }

    public Player GetLocalPlayer()
    {
        return localPlayer;
    }

    public GameRandom GetRNG()
    {
        return rand;
    }

    /// <summary>
    /// Simulation mode must be set here, before Init, because OnGameControllerLoaded reads
    /// playbackMode to decide which players to build.
    /// </summary>
    void Awake()
    {
        if (simulate)
        {
            playbackMode = PlaybackMode.Simulation;
            recordMatch = true;
        }

        SpawnHeadRenderer();

        StartCoroutine(Init());
    }

    /// <summary>
    /// OnGameControllerLoaded runs as GameController's init callback; WaitForPlayers starts once
    /// that init finishes and polls until character loading completes.
    /// </summary>
    IEnumerator Init()
    {
        yield return GameController.Instance.Init(OnGameControllerLoaded);
		StartCoroutine(WaitForPlayers());
	}

    /// <summary>
    /// Builds the whole battle once the game controller is ready. Order matters: the map is found
    /// before a fallback scenario is created from its test mission, the ruleset and injury resolver
    /// exist before SetSeeds seeds them, and players exist before the defender flag, icons, map
    /// setup and equipment are applied.
    /// </summary>
    void OnGameControllerLoaded(object data)
    {
        ResultsPanel.ClearMessages();
        var fogCam = GameObject.FindGameObjectWithTag("FogCamera");
        var fogProj = GameObject.FindGameObjectWithTag("FogProjector");
        if (fogCam)
        {
            fogCam.SetActive(GameController.flag_show_fog_of_war);
        }
        if (fogProj)
        {
            fogProj.SetActive(GameController.flag_show_fog_of_war);
        }

        ruleset = gameObject.AddComponent<Ruleset>();
        view = GetComponent<BattleView>();
        injuryResolver = GetComponent<InjuryResolver>();
        injuryResolver.Init();

        FindMap();

        // With no scenario set up beforehand, one is created from the map's test mission and named
        // after the current scene, so the battle scene can still run.
        if (Scenario.Instance == null)
        {
            Scenario.Init(null);
            Scenario.Create(map.testMission);
            Scenario.Instance.map = SceneManager.GetActiveScene().name;
        }

        var mission = Scenario.Instance.GetMission();

        SetSeeds();

        view.Init(this);
        view.finishedCallback = FinishAction;

        switch (playbackMode)
        {
            case PlaybackMode.Normal:
                CreateLocalPlayer();
                if (tutorialBattle)
                {
                    CreateTutorialPlayer();
                }
                else
                {
                    for (int i = 0; i < numAIOpponents; i++)
                    {
                        CreateAIPlayer();
                    }
                }
                break;
            case PlaybackMode.Simulation:
                // Adds one AI player so both sides are AI-controlled; tagging the first as Player
                // makes the localPlayer lookup resolve to it.
                ++numAIOpponents;

                for (int i = 0; i < numAIOpponents; i++)
                {
                    CreateAIPlayer();
                }
                players[0].gameObject.tag = "Player";
                break;
            case PlaybackMode.Historic:
                int count = matchRecord.warbands.Count;

                // A Stack pops in reverse of the order it was filled, so reversing first makes the
                // earliest recorded event come out first. Every historic player shares this one
                // stack.
                matchRecord.events.Reverse();
                var events = new Stack<ActionEvent>(matchRecord.events);

                for (int i = 0; i < count; i++)
                {
                    CreateHistoricPlayer(events);
                }
                players[0].gameObject.tag = "Player";
                break;
        }
        // GetDefender returns an index into players, so it depends on the creation order above.
        players[Scenario.Instance.GetDefender()].defender = true;

        var ui = GameObject.FindObjectOfType<GameUI>();
        if (ui)
        {
            for (int i = 0; i < players.Count; i++)
            {
                ui.SetFactionIcon(i, players[i].warbandData.GetTemplate().icon);
            }
        }

        Scenario.Instance.SetupMap(map);
        Scenario.Instance.EquipPlayers(players);

        // Only a normal battle saves, reports its start and sends metrics; simulations and replays
        // leave the save alone.
        if (playbackMode == PlaybackMode.Normal)
        {
            GameController.Instance.Save(true);
            GameController.Instance.StartedBattle();
            if (mission != null)
            {
                Metrics.CustomEvent("missionStarted", new Dictionary<string, object> {
                    { "enemyScore", enemyRating }, { "isTutorial", tutorialBattle }, { "missionName", mission.scenarioType.ToString() }, { "missionTime", mission.time.ToString() }, { "mapName", Scenario.Instance.map }, { "locationId", mission.locationId }
                });
            }
        }

        RecordInitialMatchData();
        StartCoroutine(LoadPlayers());
	}

    /// <summary>
    /// Loads each player's characters in turn, waiting for one player to finish before starting the
    /// next.
    /// </summary>
    IEnumerator LoadPlayers()
    {
        for (int i = 0; i < players.Count; i++)
        {
            yield return players[i].LoadCharacters();
        }
    }

    /// <summary>
    /// One base seed feeds six generators with offsets 0 to 5, so each draws a distinct sequence;
    /// for example a base of 1000 gives the battle RNG 1001 and the animation RNG 1005. A Historic
    /// replay reuses the recorded base seed, so each generator is seeded with the same value it had
    /// in the recorded match.
    /// </summary>
    void SetSeeds()
    {
        int seed = playbackMode == PlaybackMode.Historic ? matchRecord.seed : GameRandom.GetSeedFromTime();

        GameController.GetRNG().Seed = seed;
        rand = new GameRandom(seed + 1);
        ruleset.GetRNG().Seed = seed + 2;
        Scenario.Instance.GetRNG().Seed = seed + 3;
        injuryResolver.GetRNG().Seed = seed + 4;
        AnimatedCharacter.GetRNG().Seed = seed + 5;
    }

    /// <summary>
    /// The recorded seed is the base seed held by GameController's RNG; SetSeeds must already have
    /// run for it to be the one this match used.
    /// </summary>
    void RecordInitialMatchData()
    {
        if (recordMatch)
        {
            MatchRecorder.CreateNewRecord();
            MatchRecorder.SetSeed(GameController.GetRNG().Seed);
            for (int i = 0; i < warbands.Count; i++)
            {
                MatchRecorder.AddPlayerData(warbands[i]);
            }
            MatchRecorder.SetMissionData(Scenario.Instance.map, Scenario.Instance.GetMission());
            MatchRecorder.SaveRecord();
        }
    }

    public Map GetMap()
    {
        return map;
    }

    void FindMap()
    {
        var obj = GameObject.FindGameObjectWithTag("Map");
        if (obj != null)
        {
            map = obj.GetComponent<Map>();
        }
    }

    /// <summary>
    /// Picks the opponent warband in priority order: the mission's own valid opponent, then a
    /// random captain from the active warband's pool when usePool is on, and otherwise a
    /// procedurally generated warband. The chosen warband is appended to warbands and, when a local
    /// player can be found, reported to the server with the opponent id, which stays -1 for a
    /// generated warband.
    /// </summary>
    WarbandData FetchWarband()
    {
        WarbandData data = null;

        var scenario = Scenario.Instance;
        var mission = scenario.GetMission();
        MordheimApi api = MordheimApi.Create();
        int id = -1;

        if (mission.opponent != null && mission.opponent.Valid)
        {
            data = new WarbandData();
            id = mission.opponent.id;
            data.characters = mission.opponent.characters;
            data.type = mission.opponent.type;
            data.race = mission.opponent.race;
            data.name = mission.opponent.name;

            var template = WarbandTemplate.Instance.GetWarbandTemplate(data.type);
            data.SetTemplate(template);
        }
        else if (usePool)
        {
            WarbandData localData = GameController.GetActiveWarband();
            if (localData != null && localData.pool.Count > 0)
            {
                data = new WarbandData();
                int index = RandomUtil.Range(0, localData.pool.Count);
                var captain = localData.pool[index];
                id = captain.id;
                data.characters = captain.characters;
                data.type = captain.type;
                data.race = captain.race;
                data.name = captain.name;

                WarbandTemplateData template = WarbandTemplate.Instance.GetWarbandTemplate(data.type);
                data.SetTemplate(template);
            }
        }

        if (data == null)
        {
            int averageWarbandSize = 0;
            if (AIWarbandSize > -1)
            {
                averageWarbandSize = AIWarbandSize;
            }
            else
            {
                // With a default of 3 the size is drawn from RandomUtil.Range with bounds max(1,
                // 2) = 2 and 5.
                averageWarbandSize = 3;
                averageWarbandSize = RandomUtil.Range(Mathf.Max(1, averageWarbandSize - 1), averageWarbandSize + 2);
            }
            data = WarbandTemplate.Instance.CreateAIWarband(averageWarbandSize);

            Debug.Log("playing procgen warband");
        }

        if (localPlayer)
        {
            matchIndex = api.ReportOpponent(localPlayer.warbandData.GetId(), id, ReportOpponentResponseCallback);
        }

        warbands.Add(data);
        return data;
    }

    /// <summary>
    /// The warband is fetched before Init, and the movement and attack flags are copied onto the
    /// player before Init is called.
    /// </summary>
    void CreateAIPlayer()
    {
        AIPlayer player = (new GameObject("AIPlayer")).AddComponent<AIPlayer>();
        aiWarband = FetchWarband();

        opponentName = aiWarband.name;
        enemyRating = aiWarband.GetRating();
        // A warband whose name equals the localised template name carries no custom name, so the
        // opponent name is left empty.
        if (string.Compare(opponentName, Localisation.GetString(aiWarband.GetTemplate().name)) == 0)
        {
            opponentName = string.Empty;
        }

        player.canMove = AICanMove;
        player.canAttack = AICanAttack;
        player.canShoot = AICanShoot;
        players.Add(player);
        player.Init(this, aiWarband);
    }

    /// <summary>
    /// Player N takes the Nth recorded warband, because index is read before the player is added to
    /// the list.
    /// </summary>
    void CreateHistoricPlayer(Stack<ActionEvent> events)
    {
        var player = (new GameObject("HistoricPlayer")).AddComponent<HistoricPlayer>();
        player.index = players.Count;
        player.events = events;

        var data = matchRecord.warbands[players.Count];

        WarbandTemplateData template = WarbandTemplate.Instance.GetWarbandTemplate(data.type);
        data.SetTemplate(template);

        players.Add(player);
        player.Init(this, data);
    }

    void CreateTutorialPlayer()
    {
        TutorialPlayer player = (new GameObject("TutorialPlayer")).AddComponent<TutorialPlayer>();
        aiWarband = FetchWarband();

        enemyRating = aiWarband.GetRating();
        opponentName = string.Empty;

        players.Add(player);
        player.Init(this, aiWarband);
    }

    /// <summary>
    /// Loads the save when no warband is active. The local player is added first, so it takes index
    /// 0 in both players and warbands.
    /// </summary>
    void CreateLocalPlayer()
    {
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }

        LocalPlayer player = (new GameObject("LocalPlayer")).AddComponent<LocalPlayer>();
        players.Add(player);

        var data = GameController.GetActiveWarband();
        warbands.Add(data);

        player.Init(this, data);

        // A battle result entry is created only for characters that are neither dead nor injured,
        // keyed by their index in the warband's character list; later lookups use IndexOf on that
        // same list.
        for (int i = 0; i < data.characters.Count; i++)
        {
            if (data.characters[i].dead || data.characters[i].injury > 0)
            {
                continue;
            }
            ResultsPanel.CreateBattleResult(i);
        }
    }

    public GameState GetState()
    {
        return state;
    }

    public bool IsGameOver()
    {
        return state == GameState.GameOver;
    }

    /// <summary>
    /// Returns to the menu on its own only for tutorials, after the tutorial ending, and for
    /// simulations and replays after three seconds. A normal battle stays on the results view until
    /// ReturnToMenu is called.
    /// </summary>
    IEnumerator GameOverCoroutine()
    {
        if (tutorialBattle)
        {
            AchievementManager.UnlockAchievement("brawler");
            yield return view.EndTutorial();
            ReturnToMenu();
        }
        else if (playbackMode != PlaybackMode.Normal)
        {
            yield return new WaitForSeconds(3.0f);
            ReturnToMenu();
        }
    }

    /// <summary>
    /// A simulation reloads its own scene, and since playbackMode is static the next run is
    /// simulated again. Otherwise the tutorial flag is cleared and, unless the tutorial continues
    /// to another section, the results or warband screen is loaded depending on the mode.
    /// </summary>
    public void ReturnToMenu()
    {
        EventManager.Trigger("PlayMenu");
        EventManager.Trigger("RemoveBattleMusic");

        GameController.MatchFinished();
        CharacterDialog.ClearImageCache();

        if (simulate)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else
        {
            tutorialBattle = false;
            TutorialManager.CompleteSection("battle");
            if (!TutorialManager.Continue())
            {
                if (playbackMode == PlaybackMode.Normal)
                {
                    MenuSystem.LoadMenuScreen("results", true);
                }
                else
                {
                    MenuSystem.LoadMenuScreen("warband", true);
                }
            }
        }
    }

    /// <summary>
    /// Settles the match. Routed players retreat before the winner is chosen. In a normal battle
    /// the local player's outcome is then applied in a fixed order: starting XP is captured,
    /// injuries are resolved, gold is calculated, XP is awarded, and collected items are processed
    /// before the view shows the results.
    /// </summary>
    public void GameOver()
    {
        state = GameState.GameOver;
        StartCoroutine(GameOverCoroutine());
        TimeSpan diffTime = System.DateTime.Now - startTime;
        // For example, a match lasting 1 h 2 min 5 s gives 3600 + 120 + 5 = 3725 seconds.
        int missionLength = diffTime.Hours * 3600 + diffTime.Minutes * 60 + diffTime.Seconds;
        Debug.Log("gameLength: " + missionLength + " secs");

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].IsRouted())
            {
                players[i].Retreat();
            }
        }

        if (!tutorialBattle)
        {
            var winner = Scenario.Instance.GetWinningPlayer(players);
            if (matchData != null)
            {
                matchData.result = localPlayer == winner ? 1 : 0;
            }
                
            winner.Victory();


            if (playbackMode == PlaybackMode.Normal)
            {
                if (localPlayer == winner)
                {
                    AchievementManager.UnlockAchievement("onetowatch");
                    AchievementManager.IncrementAchievement("vanquisher", 1);

                    RateRequest.IncreaseWinCount();


                    // Giant slayer needs opponents averaging more than twice the winner's volatile
                    // rating: a winner at 100 qualifies against an average of 201.
                    int averageOpponentRating = GetAverageOpponentRating(winner);
                    if (averageOpponentRating > winner.warbandData.GetVolatileRating() * 2)
                    {
                        AchievementManager.UnlockAchievement("giantslayer");
                    }
                }
                else if (localPlayer.warbandData.GetVolatileRating() > winner.warbandData.GetVolatileRating())
                {
                    AchievementManager.UnlockAchievement("rockyroad");
                }

                for (int i = 0; i < localPlayer.characters.Count; i++)
                {
                    // Starting XP is stored before AwardXP adds this battle's XP, so the results
                    // can show the gain.
                    int instanceIndex = localPlayer.warbandData.characters.IndexOf(localPlayer.characters[i].data);
                    var result = ResultsPanel.GetBattleResult(instanceIndex);
                    if (result != null)
                    {
                        result.startingXP = localPlayer.characters[i].data.xp;
                    }
                }
                // Injuries are applied before AwardXP, which skips characters whose injury result
                // is Dead.
                injuryResolver.Apply(localPlayer);   //local player is always(should be) the only player with characters
                int goldReward = CalcReward(localPlayer);
                AwardXP(localPlayer);
                // The coroutine has no yield after its null check, so it runs to completion inside
                // StartCoroutine, and the gold it adds is in place before view.GameOver.
                StartCoroutine(ProcessCollectedItems(localPlayer));

                view.GameOver(winner, goldReward, players);

                MissionData mission = Scenario.Instance.GetMission();
                Metrics.CustomEvent("missionCompleted", new Dictionary<string, object> {
                    { "isTutorial", tutorialBattle }, { "isWinner", localPlayer.isWinner }, { "missionName", mission.scenarioType.ToString() }, { "missionTime", mission.time.ToString() }, { "mapName", Scenario.Instance.map }, { "locationId", mission.locationId }, { "missionLength", missionLength }
                });

                if (recordMatch)
                {
                    MatchRecorder.SaveRecord();
                }
                UpdateMatch();
            }
        }
    }

    /// <summary>
    /// Returns 0 for a null player; otherwise GameController calculates the reward.
    /// </summary>
    int CalcReward(Player player)
    {
        if (player != null)
        {
            return GameController.Instance.CalculatePlayerReward(player);
        }
        return 0;
    }

    /// <summary>
    /// For each battle character, sums the gold of its pickups and unpacks container pickups into
    /// the warband, writing that character's gold into its battle result. The total is added to the
    /// active warband, which CreateLocalPlayer also gave to the local player.
    /// </summary>
    IEnumerator ProcessCollectedItems(Player player)
    {
        if(player == null)
        {
            yield break;
        }

        int playerTotalGold = 0;
        WarbandData warband = GameController.GetActiveWarband();
        for (int i = 0; i < player.characters.Count; i++)      //match up characters and 'recreate' instances in warband
        {
            var pickups = player.characters[i].GetCollectedItems();
            int instanceCollectedGold = 0;
            int instanceIndex = player.warbandData.characters.IndexOf(player.characters[i].data);
            var result = ResultsPanel.GetBattleResult(instanceIndex);

            for (int j = 0; j < pickups.Count; j++)
            {
                instanceCollectedGold += pickups[j].gold;
                if (pickups[j].type == "container")
                {
                    AddCollectedItems(result, warband, pickups[j].GetContents());
                }
            }
            
            if (result != null)
            {
                result.gold = instanceCollectedGold;
            }
            
            playerTotalGold += instanceCollectedGold;
        }
        warband.gold += playerTotalGold;
    }

    /// <summary>
    /// Ids missing from the item manifest or marked invalid are skipped entirely; each valid item
    /// is added to the warband even when the character has no battle result entry.
    /// </summary>
    void AddCollectedItems(BattleResult result, WarbandData warband, List<string> contents)
    {
        var manifest = Equipment.GetItemManifest();
        foreach (string id in contents)
        {
            var entry = manifest.GetEntry(id);
            if (entry != null && entry.valid)
            {
                if (result != null)
                {
                    result.items.Add(entry.name);
                }
                warband.AddItem(id);
                Metrics.ItemCollected(entry.name, entry.type);
            }
        }
    }

    /// <summary>
    /// TrueForAll returns true on an empty list, so with no players this counts as loaded.
    /// </summary>
    bool PlayersLoaded()
    {
        return players.TrueForAll(delegate (Player x) {
            return x.Loaded();
        });
    }

    /// <summary>
    /// Polls once per frame until every player has loaded. The defender spawns first, and then
    /// every other player. A tutorial uses the PlayerSpawn and EnemySpawn objects, while a normal
    /// battle asks the map for a spawn on each call.
    /// </summary>
    IEnumerator WaitForPlayers()
    {
        while (!PlayersLoaded())
        {
            yield return null;
        }

        var defender = players.Find(delegate (Player x) {
            return x.defender;
        });

        if (tutorialBattle)
        {
            var pSpawn = GameObject.Find("PlayerSpawn");
            var eSpawn = GameObject.Find("EnemySpawn");
            if (defender != null)
            {
                defender.SpawnCharacters(pSpawn.GetComponent<Spawn>());
            }
            for (int i = 0; i < players.Count; i++)
            {
                if (!players[i].defender)
                {
                    players[i].SpawnCharacters(eSpawn.GetComponent<Spawn>());
                }
            }
        }
        else
        {
            if (defender != null)
            {
                defender.SpawnCharacters(map.GetSpawn());
            }
            for (int i = 0; i < players.Count; i++)
            {
                if (!players[i].defender)
                {
                    players[i].SpawnCharacters(map.GetSpawn());
                }
            }
        }

        SetState(GameState.Init);
    }

    /// <summary>
    /// Unlike PlayersLoaded, an empty player list counts as not ready, so Update never leaves Init
    /// without players.
    /// </summary>
    bool PlayersReady()
    {
        if (players.Count == 0)
            return false;

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].IsReady() == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the exit work for the current state and the entry work for the next, and only then
    /// stores the new state. Leaving Init is where the ruleset receives the player list.
    /// </summary>
    public void SetState(GameState newState)
    {
        ExitState(state);
        EnterState(newState);
        state = newState;
    }

    void ExitState(GameState oldState)
    {
        switch(oldState)
        {
            case GameState.Init:
                ruleset.Init(players);
                break;
        }
    }

    /// <summary>
    /// Intro renders head snapshots, starts the music, fades in and shows objectives, then hands
    /// off to IntroFinished. Playing starts the view, the ruleset and each player, and starts the
    /// match timer.
    /// </summary>
    void EnterState(GameState newState)
    {
        switch (newState)
        {
            case GameState.Intro:
                StartCoroutine(RenderSnapshots());

                EventManager.Trigger("StopMenu");
                Instantiate(battleMusicPrefab);
                view.FadeIn();

                var source = GetComponent<AudioSource>();
                if (source)
                {
                    source.Play();
                }

                var objective = Scenario.Instance.GetObjective(localPlayer);
                if (objective != null)
                {
                    objective.SetVisible(true);
                }

                // In Breakthrough with player 0 defending, the edge opposite the second player's
                // spawn is also marked as an objective.
                if (Scenario.Instance.type == ScenarioType.Breakthrough && Scenario.Instance.GetDefender() == 0)
                {
                    var opposite = players[1].spawn.oppositeEdge.GetComponent<Objective>();
                    if (opposite)
                    {
                        opposite.SetVisible(true);
                    }
                }

                AchievementManager.CheckLocationAchievements(Scenario.Instance.GetMission().locationId);

                if (!tutorialBattle && localPlayer != null)
                {
                    localPlayer.AlignCamera();
                }

                StartCoroutine(IntroFinished());
                break;
            case GameState.Playing:
                view.StartGame();
                ruleset.StartGame();

                startTime = System.DateTime.Now;

                for (int i = 0; i < players.Count; i++)
                {
                    players[i].StartGame();
                }
                break;
        }
    }

    /// <summary>
    /// Init advances to Intro once all players are ready and the ruleset data is loaded. Intro does
    /// nothing per frame because IntroFinished drives it.
    /// </summary>
    void Update()
    {
        switch (state)
        {
            case GameState.Init:
                if (PlayersReady() && ruleset.DataLoaded)
                {
                    SetState(GameState.Intro);
                }
                break;
            case GameState.Intro:
                break;
            case GameState.Playing:
                view.UpdateStatusBars(players);
                break;
        }
    }

    /// <summary>
    /// Renders a head texture for each character of each player in turn, waiting on every add and
    /// render step.
    /// </summary>
    IEnumerator RenderSnapshots()
    {
        GameObject obj = GameObject.FindGameObjectWithTag("HeadRenderer");
        HeadRenderer headRenderer = obj.GetComponent<HeadRenderer>();

        for (int i = 0; i < players.Count; i++)
        {
            List<Character> characters = players[i].characters;
            for (int j = 0; j < characters.Count; j++)
            {
                yield return headRenderer.AddHeadData(characters[j].data);
                yield return headRenderer.RenderToTexture();
            }
        }
    }

    /// <summary>
    /// Shows the intro: a one second pause, then three seconds on each objective found. Simulations
    /// and replays go straight to Playing. A tutorial waits for the view's intro flag. In a normal
    /// battle only the continue control is enabled here, and Playing is entered through the public
    /// SetState.
    /// </summary>
    IEnumerator IntroFinished()
    {
        yield return new WaitForSeconds(1.0f);

        Objective objective = Scenario.Instance.GetObjective(localPlayer);
        if (objective != null)
        {
            view.FocusObjective(objective);
            yield return new WaitForSeconds(3.0f);
        }

        if (Scenario.Instance.type == ScenarioType.Breakthrough && Scenario.Instance.GetDefender() == 0)
        {
            var oppositeObj = players[1].spawn.oppositeEdge.GetComponent<Objective>();
            if (oppositeObj)
            {
                view.FocusObjective(oppositeObj);
                yield return new WaitForSeconds(3.0f);
            }
        }

        if (playbackMode != PlaybackMode.Normal)
        {
            var mapInfo = FindObjectOfType<MapInfo>();
            if (mapInfo)
            {
                mapInfo.HideConditions();
            }

            SetState(GameState.Playing);
        }

        var gameui = FindObjectOfType<GameUI>();
        if (gameui)
        {
            gameui.SetContinueEnabled(true);
        }

        if (tutorialBattle)
        {
            while(!view.introFinished)
            {
                yield return null;
            }
            SetState(GameState.Playing);
        }
    }

    /// <summary>
    /// Wraps the action and its characters into ActionData and queues it. The returned object is
    /// the queued one, so callers can still change it before it is animated.
    /// </summary>
    public ActionData AddAction(Actions type, Character character, Character target, ActionInfo info)
    {
        var data = new ActionData();
        data.type = type;
        data.character = character;
        data.target = target;
        data.info = info;

        QueueAction(data);

        return data;
    }

    public void QueueAction(ActionData data)
    {
        actions.Enqueue(data);
    }

    public bool ActionsQueued()
    {
        return actions.Count > 0;
    }

    /// <summary>
    /// With an empty queue, the active player is asked to check for more actions. Otherwise one
    /// action is dequeued and animated. If the view is still animating, the action stays queued.
    /// </summary>
    public void ProcessActions()
    {
        if (actions.Count == 0)
        {
            ruleset.ActivePlayer.CheckActions();
            return;
        }

        if (!view.Animating)
        {
            var data = actions.Dequeue();
            view.AnimateAction(data);
        }
        else
        {
            Debug.LogWarning("already animating");
        }
    }

    /// <summary>
    /// Runs as the view's finished callback after each animation. For each player it updates hidden
    /// states, queues an enemySpotted action when a non-local player's hidden character is spotted
    /// in a normal battle, and checks rout. It then calls ProcessActions, which keeps the queue
    /// moving one animation at a time.
    /// </summary>
    public void FinishAction()
    {
        for (int i = 0; i < players.Count; i++)
        {
            Character character = null;
            bool spotted = players[i].UpdateHiddenStates(ref character);
            if (spotted && !players[i].IsLocal && playbackMode == PlaybackMode.Normal)
            {
                ShowHint("detecthidden");
                ActionInfo info = new ActionInfo();
                info.callbackName = "enemySpotted";
                AddAction(Actions.Custom, ruleset.ActiveCharacter, character, info);
            }
            players[i].CheckRout();
            if (players[i].CanRout)
            {
                ShowHint("rout");
                EventManager.Trigger("RoutLevel");
            }
        }

        ProcessActions();
    }

    /// <summary>
    /// Base XP starts at 1 and drops to 0 when the player's rating exceeds the average opponent
    /// rating by more than OverdogXPMod percent: an average of 100 with a mod of 20 gives 120, so a
    /// rating of 130 earns 0. It rises to 2 when opponents exceed the player by more than
    /// UnderdogXPMod percent: a rating of 100 with a mod of 25 gives 125, so an average of 130
    /// earns 2.
    /// </summary>
    void AwardXP(Player player)
    {
        if (player == null)
        {
            return;
        }

        int averageOpponentRating = GetAverageOpponentRating(player);
        int playerRating = player.GetRating();

        int baseEXP = 1;
        int underdogBonus = 1;
        int overdogPunish = -1;

        if (playerRating > averageOpponentRating)
        {
            float overrank = averageOpponentRating * ((100 + ruleset.GetData().OverdogXPMod) * 0.01f);
            if (playerRating > overrank)
            {
                baseEXP += overdogPunish;   //punish when too overdog
            }
        }
        else if (playerRating < averageOpponentRating)
        {
            float overrank = playerRating * ((100 + ruleset.GetData().UnderdogXPMod) * 0.01f);
            if (averageOpponentRating > overrank)
            {
                baseEXP += underdogBonus;
            }
        }

        // Only surviving characters earn XP: the base amount, one more for the winning side's
        // leader, one per kill and the scenario's own XP. A level rise grants one point per level
        // gained, so going from level 2 to a calculated 4 adds 2 points.
        for (int i = 0; i < player.characters.Count; i++)
        {
            int xpAwarded = 0;
            Character character = player.characters[i];
            int instanceIndex = player.warbandData.characters.IndexOf(player.characters[i].data);
            var result = ResultsPanel.GetBattleResult(instanceIndex);
            if (character.injuryResult != BaseResult.Dead)
            {
                xpAwarded += baseEXP;
                if (baseEXP > 0)
                {
                    result.xpAwards.Add("+1 xp (Survived bonus)");
                    if (baseEXP > 1)
                    {
                        result.xpAwards.Add("+1 xp (Underdog bonus)");
                    }
                }

                if (character.data.leader && player.isWinner)
                {
                    result.xpAwards.Add("+1 xp (Winning bonus)");
                    ++xpAwarded;
                }
                xpAwarded += character.kills;
                if (character.kills > 0)
                {
                    result.xpAwards.Add("+" + character.kills + " xp (" + character.kills + " kills)");
                }
                xpAwarded += Scenario.Instance.GetXP(character);
                character.data.xp += xpAwarded;
                if (result != null)
                {
                    result.xp += xpAwarded;
                }
            }

            if (xpAwarded > 0)
            {
                int currentLevel = character.data.level;
                int extendedLevel = Skills.CalculateLevel(character.data.xp);
                if (extendedLevel > currentLevel)
                {
                    character.data.level = extendedLevel;
                    character.data.points += extendedLevel - currentLevel;
                }
            }
        }
    }

    /// <summary>
    /// Every player other than the character's own learns the position.
    /// </summary>
    public void BroadcastPositionToPlayers(Character character, Vector3 position)
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != character.player)
            {
                players[i].SetLastKnownPosition(position);
            }
        }
    }

    public void AnimateHint(Character character)
    {
        view.AnimateHint(character);
    }

    /// <summary>
    /// HUDs are indexed by the player's position in players.
    /// </summary>
    public CharacterDialog GetCharacterHUD(Player player)
    {
        int index = players.IndexOf(player);
        return view.GetCharacterHUD(index);
    }

    public void PickupCollected(Pickup pickup, Character character)
    {
        if (character.player == localPlayer)
        {
            view.PickupCollected(pickup);
            ShowHint("pickup");
        }
    }

    public void ShowHiddenEffect(Vector3 position)
    {
        view.ShowHiddenEffect(position);
    }

    /// <summary>
    /// Stores characters as a player index and a character index within that player, each -1 when
    /// not found or when there is no character. The record is saved after every action.
    /// GetCharacter turns these indices back into characters.
    /// </summary>
    public void RecordAction(ActionData data)
    {
        if (recordMatch)
        {
            ActionEvent action = new ActionEvent();
            action.type = data.type;

            if (data.info != null)
            {
                action.charging = data.info.charging;
                action.destination = data.info.destination;
            }

            if (data.character)
            {
                var player = data.character.player;
                action.playerIndex = players.IndexOf(player);
                action.characterIndex = player.characters.IndexOf(data.character);
                action.selectedItem = data.character.lastUsedItem;
            }

            if (data.target)
            {
                var player = data.target.player;
                action.targetPlayerIndex = players.IndexOf(player);
                action.targetIndex = player.characters.IndexOf(data.target);
            }

            MatchRecorder.AddAction(action);
            MatchRecorder.SaveRecord();
        }
    }

    /// <summary>
    /// Returns null when either index is -1, matching what RecordAction writes when there is no
    /// character or target.
    /// </summary>
    public Character GetCharacter(int playerIndex, int index)
    {
        if (playerIndex == -1 || index == -1)
        {
            return null;
        }
        return players[playerIndex].characters[index];
    }

    public Player GetPlayer(int index)
    {
        return players[index];
    }

    public int GetPlayerTeam(Player player)
    {
        return players.IndexOf(player);
    }

    public int GetAverageOpponentRating(Player player)
    {
        int total = 0;
        int opponentCount = 0;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != player)
            {
                total += players[i].GetRating();
                ++opponentCount;
            }
        }

        // Integer division truncates. It throws if this is the only player, because opponentCount
        // would be 0.
        return total / opponentCount;
    }

    /// <summary>
    /// Uses UnderdogInjuryMod and a greater-or-equal test: a rating of 100 with a mod of 30 counts
    /// as underdog when opponents average 130 or more.
    /// </summary>
    public bool IsUnderdog(Player player)
    {
        int averageOpponentRating = GetAverageOpponentRating(player);
        int playerRating = player.GetRating();
        if (playerRating < averageOpponentRating)
        {
            float overrank = playerRating * ((100 + ruleset.GetData().UnderdogInjuryMod) * 0.01f);
            return averageOpponentRating >= overrank;
        }
        return false;
    }

    void SpawnHeadRenderer()
    {
        GameObject.Instantiate(headRendererPrefab);
    }

    /// <summary>
    /// Hints are suppressed during a tutorial battle.
    /// </summary>
    public static void ShowHint(string id)
    {
        if (!tutorialBattle)
        {
            HintManager.ShowHint(id);
        }
    }

    /// <summary>
    /// Sends the match data only when ReportOpponent returned a match index.
    /// </summary>
    void UpdateMatch()
    {
        if (matchIndex != -1)
        {
            MordheimApi api = MordheimApi.Create();
            api.UpdateMatch(matchIndex, matchData);
        }
    }

    /// <summary>
    /// On error, the error is reported and matchData stays unset. Otherwise the first extra
    /// argument must be a MatchRequest; its id is taken from the response URI, and a fresh
    /// MatchData is created for GameOver to fill in.
    /// </summary>
    private void ReportOpponentResponseCallback(ApiError err, string text, params object[] args)
    {
        if (err != null)
        {
            err.ReportError();
            return;
        }

        var matchRequest = (MatchRequest)args[0];
        var matchResponse = JsonUtility.FromJson<MatchResponse>(text);

        matchRequest.id = Api.GetIDFromURI(matchResponse.uri);
        matchData = new MatchData();
    }
}

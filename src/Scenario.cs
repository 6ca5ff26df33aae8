/*
 * Keeps a single persistent scenario object that loads ScenarioData from the core asset bundle,
 * picks missions and scenario types for a warband, and runs the battle-side rules of the chosen
 * scenario. Init must run and finish loading before Create, PickMission or GetMapLocation can
 * return real data; Create then fixes the type, mission, location and map. During a battle,
 * SetupMap places wyrdstone and location containers on tagged spawn points, and EquipPlayers hands
 * out end-time shards. CheckWinCondition marks a winner on the Player objects, which
 * GetWinningPlayer reads, while GetXP and GetShards score each character. All random rolls go
 * through the one GameRandom created in Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Scenario : MonoBehaviour {
	public ScenarioType type;
	public string map = string.Empty;
	
	/// <summary>
	/// Null until StartLoad finishes; most pickers fall back to defaults while it is null.
	/// </summary>
	ScenarioData data;
	MapLocation location;
	MissionData mission;
	GameRandom rand;

	/// <summary>
	/// Replaced by each Init call, which destroys the previous object.
	/// </summary>
	static Scenario instance;

	/// <summary>
	/// Tagged spawn points still free on this map; GetPickupSpawn removes each one it hands out.
	/// </summary>
	List<GameObject> pickupSpawns;

	public static Scenario Instance { get { return instance; } }

	bool loaded;

	public bool DataLoaded { get { return loaded; } }

	void Awake () {
		// The object survives scene loads, which is why Init has to destroy any previous instance
		// itself.
		DontDestroyOnLoad(gameObject);
	}

	public GameRandom GetRNG() {
		return rand;
	}

	/// <summary>
	/// Each call makes a new instance and a new GameRandom. The callback fires once the data asset
	/// has loaded, or never if the bundle request fails.
	/// </summary>
	public static void Init(DataLoadedDelegate finishedCallback) {
		if (instance != null) {
			Destroy(instance.gameObject);
		}
		GameObject go = new GameObject("Scenario");
		Scenario scenario = go.AddComponent<Scenario>();
		scenario.rand = new GameRandom();
		instance = scenario;
		scenario.LoadData(finishedCallback);
	}

	public static void Create(ScenarioType type) {
		instance.type = type;
	}

	/// <summary>
	/// Requires the data to be loaded and the mission's locationId to exist; otherwise
	/// GetMapLocation returns null and reading its map throws.
	/// </summary>
	public static void Create(MissionData mission) {
		instance.mission = mission;
		instance.type = mission.scenarioType;
		instance.location = instance.GetMapLocation(mission.locationId);
		instance.map = instance.location.map;
	}

	void LoadData(DataLoadedDelegate finishedCallback) {
		if (data == null) {
			StartCoroutine(StartLoad(finishedCallback));
		} else {
			if (finishedCallback != null)
				finishedCallback(data);
		}
	}

	/// <summary>
	/// The coroutine yields each frame until the bundle operation is done, then builds every pickup
	/// table once before handing the data to the callback.
	/// </summary>
	IEnumerator StartLoad(DataLoadedDelegate finishedCallback) {
		AssetBundles.AssetBundleLoadAssetOperation operation =  AssetBundles.AssetBundleManager.LoadAssetAsync("core",
			"scenariodata", typeof(ScenarioData));
		if (operation == null) {
			Debug.LogError("failed to load scenariodata from core bundle");
			yield break;
		}
		while (!operation.IsDone())
			yield return null;
		data = operation.GetAsset<ScenarioData>();
		
		loaded = true;
		for (int i = 0; i < data.pickupTables.Count; ++i) {
			data.pickupTables[i].BuildTable();
		}
		if (finishedCallback != null)
			finishedCallback(data);
	}

	/// <summary>
	/// Example: a rating of 250 gives stage 2, and a rating of 1500 is capped at stage 9, so each
	/// location's chances list needs an entry for every stage that can be reached.
	/// </summary>
	public MissionData PickMission(WarbandData warband, int rating) {
		// 0 - 99
		// 100 - 199
		// 200 - 299
		int stage = System.Math.Min(9, rating / 100);
		MissionData mission = new MissionData();
		MapLocation location = PickScenarioLocation(stage);
		// Rerolls until the location is active and not already in the warband's missions, unless
		// every active location is taken.
		while(MissionExists(warband, location) && data.locations.Exists(x => !MissionExists(warband, x))) {
			location = PickScenarioLocation(stage);
		}
		mission.locationId = location.id;
		mission.scenarioType = PickScenarioType(out mission.time);
		return mission;
	}

	/// <summary>
	/// Inactive locations count as taken, so the reroll in PickMission never keeps them.
	/// </summary>
	public bool MissionExists(WarbandData warband, MapLocation location) {
		if (!location.active)
			return true;
		return warband.missions.Find(x => x.locationId == location.id) != null;
	}

	public MissionData GetMission() {
		return Instance.mission;
	}

	public int GetDefender() {
		return Instance.mission.defender;
	}

	public MapLocation GetMapLocation(int id) {
		if (data != null) {
			for (int i = 0; i < data.locations.Count; ++i) {
				if (data.locations[i].id == id) {
					return data.locations[i];
				}
			}
		}

		return null;
	}

	public string GetMapLocationName() {
		return location != null ? location.name : string.Empty;
	}

	public ScenarioTime GetTime() {
		return mission.time;
	}

	/// <summary>
	/// Builds a chance table from active locations only, using each location's chance for the given
	/// stage; with no data loaded, a blank MapLocation is returned instead.
	/// </summary>
	MapLocation PickScenarioLocation(int stage) {
		if (data != null) {
			List<ChanceEntry> entries = new List<ChanceEntry>();
			for (int i = 0; i < data.locations.Count; ++i) {
				if (data.locations[i].active) {
					entries.Add(new ChanceEntry(data.locations[i].chances[stage], data.locations[i]));
				}
			}
			return (MapLocation)rand.ChanceFromTable(entries.ToArray());
		}
		return new MapLocation();
	}

	/// <summary>
	/// One random index chooses both the time table in scenarioTimes and the ScenarioTime value, so
	/// that list must be in the same order as the enum. The scenario type is then drawn from that
	/// table's chances. Without data it falls back to Start and Skirmish.
	/// </summary>
	ScenarioType PickScenarioType(out ScenarioTime time) {
		if (data != null) {
			int index = rand.Range(0, 3);
			ScenarioTimeChances chances = data.scenarioTimes[index];
			List<ChanceEntry> entries = new List<ChanceEntry>();
			for (int i = 0; i < chances.timeChances.Count; ++i) {
				entries.Add(new ChanceEntry(chances.timeChances[i].timeChance,chances.timeChances[i].scenarioType));
			}
			time = (ScenarioTime)index;
			return (ScenarioType)rand.ChanceFromTable(entries.ToArray());
		}
		time = ScenarioTime.Start;
		return ScenarioType.Skirmish;
	}

	/// <summary>
	/// Pickup and Spawn state is reset first, so each map starts clean. Only missions in the Middle
	/// time spawn loose wyrdstone here, and WyrdstoneHunt rolls a larger count. Location containers
	/// are placed last, on whatever spawn points the wyrdstone left free.
	/// </summary>
	public void SetupMap(Map map) {
		int spawnCount = 0;
		Pickup.Reset();
		Spawn.Reset();

		pickupSpawns = new List<GameObject>();
		pickupSpawns.AddRange(GameObject.FindGameObjectsWithTag("PickupSpawn"));

		map.ToggleStreetfightObjects(type);

		if (mission != null) {
			mission.completed = true;	// because we're playing the mission that means we've chosen it, so even if it rerolls
			// we cannot play it any more. It's also kinda symbolic because we're done with the mission at this point
		}

		if (mission != null && mission.time == ScenarioTime.Middle) {
			switch(type) {
				case ScenarioType.WyrdstoneHunt:
				spawnCount = rand.Range(2, 5);
				break;
				default:
				spawnCount = rand.Range(1, 3);
				break;
			}
		}
		// The map-wide origin and range are used only once the tagged spawn points run out; Occupy
		// narrows them to the objective's circle and DefendTheFind to its spawn's range.
		Vector3 pickupOrigin = map.pickupSpawnOrigin;
		float pickupRange = map.pickupSpawnRange;

		switch(type) {
		case ScenarioType.Occupy:
			OccupyObjective occupy = (OccupyObjective)map.GetComponentInChildren(typeof(OccupyObjective), true);
			pickupOrigin = occupy.transform.position;
			pickupRange = occupy.radius;
			break;
		case ScenarioType.DefendTheFind:
			Spawn spawn = map.GetSpawnForScenario(ScenarioType.DefendTheFind, true);
			pickupOrigin = spawn.transform.position;
			pickupRange = spawn.range;
			break;
		}

		for (int i = 0; i < spawnCount; ++i) {
			GameObject spawn = GetPickupSpawn();
			if (spawn) {
				Pickup.Spawn("wyrdstone", spawn.transform.position, spawn.transform.rotation);
			}else {
				Pickup.Spawn("wyrdstone", pickupOrigin, pickupRange);
			}
		}
		// mark any extra containers
		SpawnLocationPickups(map);
	}

	/// <summary>
	/// Draws a random free spawn point and removes it, so no two pickups share one. When the list
	/// is empty the bounds check fails, and the null result tells the caller to fall back to the
	/// origin and range.
	/// </summary>
	GameObject GetPickupSpawn() {
		int index = rand.Range(0, pickupSpawns.Count);
		if (index < pickupSpawns.Count) {
			GameObject go = pickupSpawns[index];
			pickupSpawns.Remove(go);
			return go;
		}
	
		return null;
	}

	/// <summary>
	/// Spawns each container the location lists, as many times as its count. Each container gets
	/// rolled gold, one draw per listed table, and then its fixed items. A draw of "gold" adds more
	/// gold instead of an item, and drawn names that are missing from the manifest or not valid are
	/// logged and skipped. Fixed items are added without that check.
	/// </summary>
	void SpawnLocationPickups(Map map) {
		ItemManifest im = Equipment.GetItemManifest();
		if (location != null) {
			for(int i = 0; i < location.pickups.Count; ++i) {
				LocationPickup contents = location.pickups[i];
				for (int j = 0; j < contents.count; ++j) {
					GameObject spawn = GetPickupSpawn();
					Pickup pickup = null;
					if (spawn) {
						pickup = Pickup.Spawn(contents.pickupType, spawn.transform.position, spawn.transform.rotation);
					}else {
						pickup = Pickup.Spawn(contents.pickupType, map.pickupSpawnOrigin, map.pickupSpawnRange);
					}
					pickup.gold = rand.Range(contents.goldMin, contents.goldMax + 1);
					for (int k = 0; k < contents.tables.Count; ++k) {
						string item = PickPickupItem(contents.tables[k]);
						if (item == "gold") {
							pickup.gold += rand.Range(1, 6);
						}else {
							ItemManifestEntry entry = im.GetEntry(item);
							if (entry != null && entry.valid) {
								pickup.AddToContents(item);
							}else {
								Debug.LogWarning("trying to add invalid item to container: " + item);
							}
						}
					}
					for(int k = 0; k < contents.items.Count; ++k) {
						pickup.AddToContents(contents.items[k]);
					}
				}
			}
		}
	}

	/// <summary>
	/// An unknown table name yields an empty string rather than an item.
	/// </summary>
	public string PickPickupItem(string table) {
		PickupTable pickupTable = data.pickupTables.Find(x => x.name == table);
		if (pickupTable != null) {
			return (string)rand.ChanceFromTable(pickupTable.GetTable());
		}
		return string.Empty;
	}

	/// <summary>
	/// Without a mission, as after Create(ScenarioType), an End-time mission of the current type is
	/// made, so the shard handout still runs.
	/// </summary>
	public void EquipPlayers(List<Player> players) {
		if (mission == null) {
			mission = new MissionData();
			mission.scenarioType = type;
			mission.time = ScenarioTime.End;
		}

		if (mission.time == ScenarioTime.End) {
			for(int i = 0; i < players.Count; ++i) {
				// Rolls 1 to 3 shards per player. The outer loop runs that many passes over the
				// characters, but remaining caps the total handed out at the rolled number.
				int shardCount = rand.Range(1, 4);
				int remaining = shardCount;
				for(int j = 0; j < shardCount; ++j) {
					foreach(Character character in players[i].characters) {
						if (remaining <= 0) {
							// for some reasons the numbers can differ, capping it
							break;
						}
						// Each shard is a new, inactive wyrdstone pickup from Resources that goes
						// straight to the character instead of into the world.
						GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Pickups/wyrdstone"));
						go.SetActive(false);
						character.AddCollectedItem(go.GetComponent<Pickup>());
						remaining -= 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns null for scenario types without a spatial objective, for Breakthrough defenders and
	/// for a null player where one is needed. Occupy ignores the player, which lets
	/// OccupyWinCondition pass null.
	/// </summary>
	public Objective GetObjective(Player player) {
		Objective objective = null;
		switch(type) {
			case ScenarioType.StreetFight:
			if (player != null) {
				objective = player.spawn.oppositeEdge.gameObject.GetComponent<Objective>();
			}
			break;
			case ScenarioType.Occupy:
			GameObject go = GameObject.FindGameObjectWithTag("Map");
			objective = (Objective)go.GetComponentInChildren(typeof(OccupyObjective), true);
			break;
			case ScenarioType.Breakthrough:
			if (player != null && !player.defender) {
				objective = player.spawn.oppositeEdge.gameObject.GetComponent<Objective>();
			}
			break;
		}
		return objective;
	}

	/// <summary>
	/// Every scenario first checks for a rout, and StreetFight, Occupy and Breakthrough also run
	/// their own objective check when no rout was found. A true result means some Player has had
	/// isWinner set.
	/// </summary>
	public bool CheckWinCondition(List<Player> players) {
		bool result = false;
		switch(type) {
			case ScenarioType.StreetFight:
			result = RoutCondition(players);
			if (!result) {
				result = StreetFightWinCondition(players);
			}
			break;
			case ScenarioType.HiddenTreasure:
			result = RoutCondition(players);
			break;
			case ScenarioType.WyrdstoneHunt:
			result = RoutCondition(players);
			break;
			case ScenarioType.Occupy:
			result = RoutCondition(players);
			if (!result) {
				result = OccupyWinCondition(players);
			}
			break;
			case ScenarioType.Skirmish:
			result = RoutCondition(players);
			break;
			case ScenarioType.Breakthrough:
			result = RoutCondition(players);
			if (!result) {
				result = BreakthroughWinCondition(players);
			}
			break;
			case ScenarioType.SurpriseAttack:
			result = RoutCondition(players);
			break;
			case ScenarioType.ChanceEncounter:
			result = RoutCondition(players);
			break;
			case ScenarioType.DefendTheFind:
			result = RoutCondition(players);
			break;
		}
		return result;
	}

	/// <summary>
	/// Succeeds when exactly one player is left standing. Example: with two players and one routed,
	/// outOfGame is 1, which equals Count - 1, so the first player still in action wins. If both
	/// are out, 2 differs from 1 and nobody wins.
	/// </summary>
	bool RoutCondition(List<Player> players) {
		int outOfGame = 0;
		bool routCheck = false;
		for (int i = 0; i < players.Count; ++i) {
			if (players[i].IsRouted() || players[i].TeamOutOfAction()) {
				outOfGame++;
			}
		}
		if (outOfGame == players.Count - 1) {
			// we have a player with winning condition
			routCheck = true;
			for (int i = 0; i < players.Count; ++i) {
				if (!players[i].IsRouted() && !players[i].TeamOutOfAction()) {
					players[i].isWinner = true;
					break;
				}
			}
		}
		return routCheck;
	}

	/// <summary>
	/// A player wins when every character still in action stands inside the edge opposite its
	/// spawn. found starts false for a team out of action, so a wiped team cannot win just because
	/// it has no characters to check. The first qualifying player wins.
	/// </summary>
	bool StreetFightWinCondition(List<Player> players) {
		bool winCheck = false;
		for (int i = 0; i < players.Count; ++i) {
			Player opposite = players[i];
			Spawn s = opposite.spawn;
			Edge e = s.oppositeEdge;
			bool found = !opposite.TeamOutOfAction();
			for (int j = 0; j < opposite.characters.Count; ++j) {
				Character character = opposite.characters[j];
				if (character.isOutOfAction())
					continue;

				if (!e.CharacterInEdge(character)) {
					found = false;
					break;
				}
			}
			if (found) {
				winCheck = true;
				players[i].isWinner = true;
				break;
			}
		}
		return winCheck;
	}

	/// <summary>
	/// Only attackers can break through. Two characters in the far edge are needed when the warband
	/// lists more than one character, counting those out of action; otherwise one is enough.
	/// Example: three characters, one out of action and two in the edge, gives 2 &gt;= 2.
	/// </summary>
	bool BreakthroughWinCondition(List<Player> players) {
		bool winCheck = false;
		for (int i = 0; i < players.Count; ++i) {
			Player opposite = players[i];
			if (opposite.defender)
				continue;
			Spawn s = opposite.spawn;
			Edge e = s.oppositeEdge;
			int breakRequired = opposite.characters.Count > 1 ? 2 : 1;
			int breakCount = 0;
			for (int j = 0; j < opposite.characters.Count; ++j) {
				Character character = opposite.characters[j];
				if (character.isOutOfAction())
					continue;
				if (e.CharacterInEdge(character)) {
					breakCount++;
				}
			}
			if (breakCount >= breakRequired) {
				winCheck = true;
				opposite.isWinner = true;
				break;
			}
		}
		return winCheck;
	}

	/// <summary>
	/// The check only decides from round 9 on, since Round must exceed 8. In-action characters
	/// inside the objective's radius are counted per player, only the first two players are
	/// compared, and a tie decides nothing that round.
	/// </summary>
	bool OccupyWinCondition(List<Player> players) {
		bool winCheck = false;
		BattleController battleController = GameObject.FindGameObjectWithTag("BattleController").GetComponent<BattleController>();
		OccupyObjective occupy = (OccupyObjective)GetObjective(null);
		if (battleController.GetRuleset().Round > 8) {
			int[] result = new int[players.Count];
			for (int i = 0; i < players.Count; ++i) {
				Player opposite = players[i];
				int count = 0;
				for (int j = 0; j < opposite.characters.Count; ++j) {
					Character character = opposite.characters[j];
					if (!character.isOutOfAction()) {
						count += occupy.CharacterInRadius(character) ? 1 : 0;
					}
				}
				result[i] = count;
				Debug.Log("player " + i + " has " + count + " warriors in occupy zone");
			}
			if (result[0] != result[1]) {
				int winner = result[0] > result[1] ? 0 : 1;
				players[winner].isWinner = true;
				winCheck = true;
			}
		}

		return winCheck;
	}

	/// <summary>
	/// Returns the first player marked by a win check, or null if none is marked.
	/// </summary>
	public Player GetWinningPlayer(List<Player> players) {
		for (int i = 0; i < players.Count; ++i) {
			if (players[i].isWinner) {
				return players[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The character's position in its warband's character list selects the battle result that
	/// receives the award text. WyrdstoneHunt grants at most one point however many wyrdstone
	/// pickups were collected, and Breakthrough grants one to an attacker standing in the far edge;
	/// other types give nothing here.
	/// </summary>
	public int GetXP(Character character) {
		int index = character.player.warbandData.characters.IndexOf(character.data);
		BattleResult result = ResultsPanel.GetBattleResult(index);
		int returnValue = 0;
		switch(type) {
			case ScenarioType.HiddenTreasure:
			break;
			case ScenarioType.WyrdstoneHunt:
			List<Pickup> collected = character.GetCollectedItems();
			for (int i = 0; i < collected.Count; ++i) {
				if (collected[i].Contains("wyrdstone")) {
					returnValue++;
					result.xpAwards.Add("+1 xp (Wyrdstone bonus)");
					break;
				}
			}
			break;
			case ScenarioType.Breakthrough:
			Player player = character.player;
			if (!player.defender) {
				if (player.spawn.oppositeEdge.CharacterInEdge(character)) {
					result.xpAwards.Add("+1 xp (Breakthrough bonus)");
					returnValue++;
				}
			}
			break;
		}
		return returnValue;
	}

	/// <summary>
	/// Counts wyrdstone across all collected pickups and lets the character's abilities adjust the
	/// total; the DefendTheFind bonus below is added after abilities, so they do not change it.
	/// </summary>
	public int GetShards(Character character) {
		int shards = 0;
		List<Pickup> collected = character.GetCollectedItems();
		for (int i = 0; i < collected.Count; ++i) {
			shards += collected[i].ItemCount("wyrdstone");
		}
		shards = character.ApplyAbilities("shardcount", shards);
		switch(type) {
			case ScenarioType.DefendTheFind:
			Player player = character.player;
			// A defending character inside its own side's spawn range gets one extra shard.
			if (player.defender) {
				Spawn spawn = player.spawn;
				// The sphere only hits colliders on the Player layer, and a match needs the hit to
				// be this exact character.
				Collider[] hits = Physics.OverlapSphere(spawn.transform.position, spawn.range, 
					LayerMask.GetMask(new string[]{"Player"}));
				for (int i = 0; i < hits.Length; ++i) {
					Character c = hits[i].gameObject.GetComponent<Character>();
					if (c) {
						if (c == character) {
							shards += 1;
							break;
						}
					}
				}
			}
			break;
		}

		return shards;
	}
}

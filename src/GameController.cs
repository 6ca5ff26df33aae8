/*
 * Long-lived singleton that owns the player's save data, the active warband and the game's random
 * source. It drives startup, saving, warband slots, match rewards and shop generation. Init must
 * run as a coroutine before most other calls, since it creates the random source and loads the
 * item manifest that shop generation reads. The static getters return null or false until a live
 * instance exists. Saving writes player and warband data locally, and outside pauses it also sends
 * warbands with more than one character to the remote API client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
    private static GameController instance;
    private bool initialised;

    private PlayerData playerData;
    private bool inMatch;
    public const int INVALID_INDEX = -1;

    [SerializeField]
    private WarbandData activeWarband;
    private GameRandom rand;

    public const int MAX_WARBAND_SIZE = 8;
    public const int BASE_SHARD_VALUE = 50;

    private const int SAVE_SLOT_COUNT = 3;

    public static GameController Instance
    {
        get
        {
            // Creates the GameObject and its controller on first access.
            return instance ?? (instance = new GameObject("GameController").AddComponent<GameController>());
        }
    }

    public static PlayerData GetPlayerData()
    {
        // Unlike Instance, these static accessors never create the controller; they return null or
        // false while it does not exist.
        if (instance)
        {
            return instance.playerData;
        }
        return null;
    }

    public static WarbandData GetActiveWarband()
    {
        if (instance)
        {
            return instance.activeWarband;
        }
        return null;
    }

    public static void MatchFinished()
    {
        if (instance)
        {
            instance.inMatch = false;
        }
    }

    public static bool InMatch()
    {
        if (instance)
        {
            return instance.inMatch;
        }
        return false;
    }

    public static bool flag_show_fog_of_war = false;

    public static GameRandom GetRNG()
    {
        if (instance)
        {
            return instance.rand;
        }
        return null;
    }

    /// <summary>
    /// Scheduler and the FPS display are set up on every call, before the already-initialised
    /// check. Later calls only invoke the callback. On the first call, each awaited load finishes
    /// before the next step starts, and the callback, which always receives null, runs last.
    /// </summary>
    public IEnumerator Init( DataLoadedDelegate callback )
    {
        Scheduler.Init();
        HUDFPS.ShowFPS();

        // already initialised
        if (initialised)
        {
            if (callback != null)
            {
                callback(null);
            }
            yield break;
        }

        // Set before any yield, so a call made while loading is still running takes the
        // early-return path and gets its callback before loading ends.
        initialised = true;

        rand = new GameRandom();
        // Keeps the controller and its state across scene loads.
        DontDestroyOnLoad(gameObject);

        Loader.LoadBundleData();
        Instantiate(Resources.Load<GameObject>("Prefabs/IAPManager"));
        Instantiate(Resources.Load<GameObject>("Prefabs/SoundManager"));

        AchievementManager achievementManager = AchievementManager.Init();
        if (achievementManager)
        {
            yield return achievementManager.LoadAchievements();
        }

        AnimatedCharacter.CreateRNG();

        Localisation.Init();
        yield return Localisation.Load();

        Instantiate(Resources.Load<GameObject>("Prefabs/Notify"));
        Notify.Cancel();

        yield return Equipment.LoadItemManifest();
        WarbandTemplate.Init();
        yield return WarbandTemplate.Instance.PreloadTemplates();
        Instantiate(Resources.Load<GameObject>("Prefabs/HintManager"));

        if (callback != null)
        {
            callback(null);
        }
    }

    /// <summary>
    /// With no valid saved player, creates a new player and saves it at once.
    /// </summary>
    public void LoadSave()
    {
        // Load also returns false when the player is valid but its active slot has no warband. In
        // that case the loaded player is kept and the warband stays null.
        if (!Load() && !playerData.IsValid)
        {
            playerData = PlayerData.Create();
            Save();
            return;
        }
    }

    /// <summary>
    /// Picks the first of the three slots with no saved warband. The current warband is saved to
    /// its own slot first. Then a generated starting warband of the given type, with a fresh shop
    /// and hire list, becomes active and everything is saved.
    /// </summary>
    public bool CreateNewWarband(string type)
    {
        int freeSlot = INVALID_INDEX;
        for (int i = 0; i < SAVE_SLOT_COUNT; ++i)
        {
            if (!SaveData.WarbandDataExists(i))
            {
                freeSlot = i;
                break;
            }
        }

        if (freeSlot != INVALID_INDEX)
        {
            if (activeWarband != null)
            {
                SaveData.SaveWarbandData(playerData.activeSlot, activeWarband);

                if (activeWarband.GetCharacterCount() > 1)
                {
                    MordheimApi api = MordheimApi.Create();
                    api.UpdateWarband(activeWarband);
                }
            }

            playerData.activeSlot = freeSlot;
            activeWarband = WarbandTemplate.Instance.GenerateStartingWarband(type);
            RandomiseShopContents(activeWarband);
            HirePanel.GenerateCharacters(activeWarband);
            Save();
            return true;
        }
        DialogBox.ShowDialog("Error", "No slots free", DialogType.Close, null, null, null);
        return false;
    }

    /// <summary>
    /// Rolls one die for a win plus one per character still in action, and adds the shards each of
    /// those characters collected. Character abilities may then change the dice total. Unless the
    /// scenario has reached its end or is a wyrdstone hunt, a tenth of a positive total, rounded
    /// up, adds more shards. Example: a win with two characters standing rolls three dice, and a
    /// total of 11 adds 2 shards. The sum goes to both the current and the lifetime shard counts.
    /// </summary>
    public int CalculatePlayerReward(Player player)
    {
        Character[] characters = player.GetCharacters();
        int shardRolls = player.isWinner ? 1 : 0; // winning rolls 1 dice

        int collectedShards = 0;
        // each character still in action rolls 1 dice
        for (int i = 0; i < characters.Length; ++i)
        {
            Character character = characters[i];
            if (!character.isOutOfAction())
            {
                ++shardRolls;
                collectedShards += Scenario.Instance.GetShards(character);
            }
        }

        int shardScore = GetShardScore(shardRolls);
        int shardCount = collectedShards;

        for (int i = 0; i < characters.Length; ++i)
        {
            Character character = characters[i];
            // Every character gets to adjust the score, out-of-action ones included.
            shardScore = character.ApplyAbilities("shardscore", shardScore);
        }

        if (Scenario.Instance.GetTime() != ScenarioTime.End && Scenario.Instance.type != ScenarioType.WyrdstoneHunt && shardScore > 0)
        {
            shardCount += Mathf.CeilToInt(shardScore / 10f);
        }

        activeWarband.shards += shardCount;
        activeWarband.totalShards += shardCount;

        Metrics.CustomEvent("shardsAwarded", new Dictionary<string, object> {
            {"isWinner", player.isWinner},
            {"shardDice", shardRolls},
            {"shardScore", shardScore},
            {"shardCount", shardCount},
            {"shardsCollected", collectedShards},
            
        });

        AchievementManager.IncrementShardAchievements(shardCount);

        return shardCount;
    }

    /// <summary>
    /// Sums count rolls of rand.Range(1, 7); a count of 0 gives 0.
    /// </summary>
    private int GetShardScore(int count)
    {
        int score = 0;
        for (int c = 0; c < count; ++c)
        {
            score += rand.Range(1, 7);
        }
        return score;
    }

    /// <summary>
    /// The value per shard drops as the count grows. val starts at -1, and each shard maps it to
    /// 0.33 times itself plus 0.33, tending to about 0.49. One shard gives val = 0, so 50 gold. Two
    /// shards give val = 0.33, so 2 * 50 * 0.67 = 67 gold. Zero shards give 0.
    /// </summary>
    public static int ShardsToGold(int shards)
    {
        float val = -1;
        for (int c = 0; c < shards; ++c)
        {
            val = val * 0.33f + 0.33f;
        }
        float gold = (BASE_SHARD_VALUE * (1.0f - val)) * shards;
        return Mathf.RoundToInt(gold);
    }

    public static int GetNetReward(int gross, int warriorCount)
    {
        // The tax is half for one warrior and rises 2% for each extra warrior. For example, 100
        // gold with 4 warriors keeps 100 * (1 - 0.56) = 44.
        float taxRatio = 0.50f + 0.02f * (warriorCount - 1);
        return Mathf.RoundToInt(gross * (1.0f - taxRatio));
    }

    public void Save( bool pausing = false )
    {
        // Does nothing without valid player data. A pausing save, or a warband of one character or
        // fewer, skips the remote update.
        if( playerData != null && playerData.IsValid )
        {
            SaveData.SavePlayerData(playerData);
            if (activeWarband != null)
            {
                SaveData.SaveWarbandData(playerData.activeSlot, activeWarband);
                if (!pausing)
                {
                    if (activeWarband.GetCharacterCount() > 1)
                    {
                        MordheimApi api = MordheimApi.Create();
                        api.UpdateWarband(activeWarband);
                    }
                }
            }
        }
    }

    private bool Load()
    {
        // Replaces both the player and the active warband with saved copies. Returns true only
        // when the player is valid and its active slot holds a warband.
        playerData = SaveData.LoadPlayerData();

        if( playerData.IsValid )
        {
            activeWarband = SaveData.LoadWarbandData(playerData.activeSlot);
            if (activeWarband != null)
            {
                return true;
            }
        }
        return false;
    }

	public void LoadWarband(int slot)
    {
        // Points the player at the slot and loads that slot's warband, then clears the menu's
        // selected character.
        playerData.activeSlot = slot;
        activeWarband = SaveData.LoadWarbandData(playerData.activeSlot);
        MenuSystem.SelectedCharacter = null;
    }

    public void DeleteWarband( int slot )
    {
        // Deleting the active slot leaves no active warband and sets the active slot to
        // INVALID_INDEX.
        if (playerData.activeSlot == slot)
        {
            Debug.LogWarning("is active warband!");
            playerData.activeSlot = INVALID_INDEX;
            activeWarband = null;
        }

        // Loads the stored copy so the remote API client can delete that warband before the local
        // data is removed.
        WarbandData data = SaveData.LoadWarbandData(slot);

        if (data != null)
        {
            MordheimApi api = MordheimApi.Create();
            api.DeleteWarband(data);
        }

        SaveData.DeleteWarbandData(slot);
    }

    public void LoadGame()
    {
        // Saves first, then marks the match as running so the pause and quit handlers skip local
        // saving. Matches are recorded in the editor and on the alpha and beta channels.
        Save();

        BattleController.playbackMode = PlaybackMode.Normal;
        inMatch = true;
        if (Application.isEditor || CurrentBundleVersion.channel == "alpha" || CurrentBundleVersion.channel == "beta" )
        {
            BattleController.recordMatch = true;
        }

        LevelManager.LoadMap(Scenario.Instance.map);
    }

    public void LoadMatchHistory(long timestamp)
    {
        // Replays a recorded match. When no scenario exists yet, creating the scenario and loading
        // the map wait for Scenario.Init's callback.
        BattleController.playbackMode = PlaybackMode.Historic;
        BattleController.matchRecord = MatchRecorder.LoadRecord(timestamp);
        inMatch = true;
        if ( Scenario.Instance == null )
        {
            Scenario.Init((data) =>
            {
                Scenario.Create(BattleController.matchRecord.mission);
                LevelManager.LoadMap(BattleController.matchRecord.map);
            });
        }
        else
        {
            Scenario.Create(BattleController.matchRecord.mission);
            LevelManager.LoadMap(BattleController.matchRecord.map);
        }
    }

    private void OnApplicationQuit()
    {
        // Local saving on quit happens only in the editor and outside a match, while match records
        // are saved on every quit.
        if (Application.isEditor)
        {
            if (!inMatch)
            {
                PlayerPrefs.Save();
                Save(true);
            }
        }

        MordheimApi api = MordheimApi.Create();
        api.SaveMatchRecords();
    }

    private void OnApplicationPause( bool pauseStatus )
    {
        // Match records are saved on both pause and resume. Local data is saved only when pausing
        // outside a match.
        MordheimApi api = MordheimApi.Create();
        api.SaveMatchRecords();

        if (inMatch)
        {
            return;
        }

        if (pauseStatus)
        {
            PlayerPrefs.Save();
            Save(true);
        }
    }

    private static string GetItemPrefix( string item )
    {
        // Returns the text before the first underscore, or the whole string when it has none.
        string[] parts = item.Split(new char[] { '_' });
        return parts[0];
    }

    public static bool flag_unique_shop_contents = true;

    /// <summary>
    /// Rebuilds the warband's shop from the item manifest. Abilities of living characters adjust
    /// the rarity modifier and each item's price. Items not allowed for the warband type are
    /// skipped; others appear when includeAll is set or a chance roll on their rarity succeeds.
    /// Each character then gets a chance roll against 100 minus rarity to raise the price by a
    /// truncated 10%, so 50 becomes 55, then 60. Uses the instance's random source, so Init must
    /// have run. Without a manifest the shop is left empty.
    /// </summary>
    public static void RandomiseShopContents( WarbandData warband, bool includeAll = false )
    {
        ItemManifest manifest = Equipment.GetItemManifest();
        WarbandTemplateData template = warband.GetTemplate();
        warband.shopContents.Clear();

        List<Ability> abilities = new List<Ability>();
        for (int i = 0; i < warband.characters.Count; ++i)
        {
            if (!warband.characters[i].dead)
            {
                abilities.AddRange(AbilityManager.InstantiateAbilities(warband.characters[i].abilities));
            }
        }

        int shopRarity = template.rarity;
        for (int i = 0; i < abilities.Count; ++i)
        {
            shopRarity = abilities[i].Apply("itemrarity", shopRarity);
        }

        if (manifest != null)
        {
            WarbandType warbandType = WarbandTemplate.GetWarbandTypeFromString(warband.type);
            for (int i = 0; i < manifest.entries.Count; ++i)
            {
                ItemManifestEntry itemData = manifest.entries[i];

                int rarity = itemData.rarity + shopRarity;
                int price = itemData.cost;

                // warbands is a bit mask, and the item is eligible when it shares any bit with the
                // warband's type.
                if ((itemData.warbands & warbandType) == 0)
                {
                    continue;
                }

                bool available = includeAll || instance.rand.Chance(rarity);
                if (available)
                {
                    int extra = warband.GetCharacterCount();
                    for (int e = 0; e < extra; ++e)
                    {
                        if (instance.rand.Chance(100 - rarity))
                        {
                            price += (int)(price * 0.1f);
                        }
                    }

                    for (int j = 0; j < abilities.Count; ++j)
                    {
                        price = abilities[j].Apply("itemcost", price);
                    }

                    ShopItemData shopItemData = new ShopItemData();
                    shopItemData.name = itemData.name;
                    shopItemData.cost = price;
                    warband.shopContents.Add(shopItemData);
                }
            }

            // Multiplying the comparison by -1 puts the highest cost first.
            warband.shopContents.Sort(delegate(ShopItemData a, ShopItemData b)
            {
                return a.cost.CompareTo(b.cost) * -1;
            });

            Debug.Log("RandomiseShop: Finished");

            if (warband.shopContents.Count == 0)
            {
                Debug.LogWarning("RandomiseShop: EMPTY");
            }
        }
    }

    public void StartedBattle()
    {
        // Tutorial battles do not enable selling shards.
        if( !BattleController.tutorialBattle )
            activeWarband.canSellShards = true;

        RandomiseShopContents(activeWarband);
        HirePanel.GenerateCharacters(activeWarband);

        // update injuries
        for (int i = 0; i < activeWarband.characters.Count; ++i)
        {
            CharacterData character = activeWarband.characters[i];
            if (!character.dead && character.injury > 0)
            {
                character.injury--;
                if (character.injury == 0)
                {
                    activeWarband.AddToWarband(character);
                }
            }
        }
    }

    /// <summary>
    /// Drops only the characters Char.IsPunctuation reports, so letters, digits, spaces and symbols
    /// remain.
    /// </summary>
    public static string StripPunctuation(string str)
    {
        System.Text.StringBuilder line = new System.Text.StringBuilder();
        for (int i = 0; i < str.Length; ++i)
        {
            if (!System.Char.IsPunctuation(str[i]))
            {
                line.Append(str[i]);
            }
        }
        return line.ToString();
    }


}

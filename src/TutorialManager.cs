/*
 * Runs the tutorial from state stored in PlayerData: a started flag and an ordered list of
 * completed section names. Continue takes the last completed section and finds the next one in the
 * inspector sections list. It then fades to the matching menu screen or builds a tutorial battle.
 * Both fades spawn the fade prefab and wait for its fade-in time before changing scene. The battle
 * path first loads the opponent warband JSON from the core asset bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the most recently created manager is the one that is used.
    /// </summary>
    private static TutorialManager _instance;

    public static TutorialManager Instance
    {
        get { return _instance; }
    }

    public List<string> sections;
    public GameObject fadePrefab;

    public static bool inTutorial = false;
    private bool inSkillTutorial = false;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        _instance = this;
    }

    public void StartTutorial(bool clearProgress = false)
    {
        PlayerData data = GameController.GetPlayerData();
        // Starting copies showTutorial, so a player with the tutorial turned off stays not
        // started, and Continue then returns false.
        data.tutorialStarted = data.showTutorial;

        if(clearProgress)
            data.tutorialProgress.Clear();
    }

    /// <summary>
    /// Opening the help panel starts the tutorial again from the player's saved progress.
    /// </summary>
    public void StartTutorialPanel()
    {
        StartTutorial(false);
    }

    public static bool GetSkillFlag()
    {
        if (_instance)
            return _instance.inSkillTutorial;

        return false;
    }
    
    public static void SetSkillFlag()
    {
        if (_instance)
            _instance.inSkillTutorial = true;
    }

    public static void ClearSkillFlag()
    {
        if (_instance)
            _instance.inSkillTutorial = false;
    }

    public static bool Continue()
    { 
        if(Instance)
            return Instance.ContinueTutorial();

        return false;
    }

    private bool ContinueTutorial()
    {
        if (!GameController.GetPlayerData().tutorialStarted)
            return false;

        // With no progress this is the empty string. IndexOf then gives -1, which GetNext raises
        // to 0, so the tutorial begins at the first section.
        string progress = TutorialManager.CurrentProgress();
        string next = GetNext(progress);

        // camp1 and camp2 both open the warband screen. An unknown name, or the empty string at
        // the end of the list, leaves inTutorial unchanged and returns false.
        switch (next)
        {
            case "intro":
                FadeToMenuScreen("intro");
                inTutorial = true;
                return true;
            case "faction":
                FadeToMenuScreen("faction");
                inTutorial = true;
                return true;
            case "camp1":
                FadeToMenuScreen("warband");
                inTutorial = true;
                return true;
            case "battle":
                FadeToBattle();
                inTutorial = true;
                return true;
            case "hire":
                FadeToMenuScreen("hire");
                inTutorial = true;
                return true;
            case "camp2":
                FadeToMenuScreen("warband");
                inTutorial = true;
                return true;
            case "warband":
                FadeToMenuScreen("roster");
                inTutorial = true;
                return true;
            case "cryer":
                FadeToMenuScreen("campaign");
                inTutorial = true;
                return true;
        }

        return false;
    }

    public static void CompleteSection(string section)
    {
        PlayerData data = GameController.GetPlayerData();

        // Progress is recorded only while the tutorial is started. Repeats are ignored, so the
        // list keeps the order of first completion.
        if(data.tutorialStarted && !data.tutorialProgress.Contains(section))
            data.tutorialProgress.Add(section);
    }

    /// <summary>
    /// With sections intro, faction and camp1, "faction" gives "camp1", while "camp1" gives the
    /// empty string.
    /// </summary>
    public string GetNext(string current)
    {
        int index = sections.IndexOf(current);
        index++;

        if(index < sections.Count)
            return sections[index];

        return string.Empty;
    }

    public static string CurrentProgress()
    {
        string progress = string.Empty;
        PlayerData data = GameController.GetPlayerData();

        if(data.tutorialProgress.Count > 0)
            progress = data.tutorialProgress[data.tutorialProgress.Count - 1];

        return progress;
    }

    public static bool Completed(string section)
    {
        PlayerData data = GameController.GetPlayerData();

        if (data.tutorialProgress.Contains(section))
            return true;

        return false;
    }

    public static CharacterData GetNPCData(string warband)
    {
        WarbandTemplateData template = WarbandTemplate.Instance.GetWarbandTemplate(warband);
        WarriorTemplateData agent = template.GetWarriorTemplate("agent");
        
        CharacterData data = new CharacterData();
        data.warband = WarbandTemplate.GetWarbandTypeFromString(warband);
        data.template = "agent";
        data.race = "human";
        data.name = agent.nick;
        data.hair = agent.hair;
        data.head = agent.head;
        // The head item is copied from the first equipment set of the warband's "agent" template.
        data.items.SetSlotItem(ItemSlot.Head, agent.equipment[0].GetSlotItem(ItemSlot.Head));

        return data;
    }

    public void FadeToMenuScreen(string screen)
    {
        // The menu stack is cleared before the fade starts. The fade object is kept across the
        // scene load and the screen loads after inDuration seconds.
        MenuSystem.ClearMenuStack();

        GameObject fade = Object.Instantiate(fadePrefab);
        DontDestroyOnLoad(fade);

        FadeAnim fadeAnim = fade.GetComponent<FadeAnim>();
        fadeAnim.FadeCanvas(0, 1, fadeAnim.inDuration);

        StartCoroutine(LoadMenuScreenDelayed(screen, fadeAnim.inDuration));
    }

    private IEnumerator LoadMenuScreenDelayed(string screen, float duration)
    {
        yield return new WaitForSeconds(duration);

        MenuSystem.LoadMenuScreen(screen, false);
    }

    public void FadeToBattle()
    {
        GameObject fade = Instantiate(fadePrefab);
        FadeAnim fadeAnim = fade.GetComponent<FadeAnim>();
        fadeAnim.FadeCanvas(0, 1, fadeAnim.inDuration);

        // The battle is built in Scenario.Init's callback, after the same fade-in delay.
        Scenario.Init(delegate (System.Object data)
        {
            StartCoroutine(LoadBattleDelayed(fadeAnim.inDuration));
        });
    }

    public static IEnumerator LoadOpponentData(string type, UnityEngine.Events.UnityAction<WarbandData> callback)
    {
        // Each warband type faces a fixed opponent in a cycle. A type that is not listed throws
        // KeyNotFoundException at the indexer.
        Dictionary<string, string> opponents = new Dictionary<string, string>()
        {
            {"reikland", "middenheim"},
            {"middenheim", "marienburg"},
            {"marienburg", "reikland"}
        };

        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("core", opponents[type] + "_enemy", typeof(TextAsset));

        // When no load operation is returned, an error is logged and the callback is not called.
        if (operation == null)
        {
            UnityEngine.Debug.LogError("failed to load " + opponents[type] + "_enemy from core bundle");
            yield break;
        }

        while (!operation.IsDone())
            yield return null;

        if (callback != null)
        {
            WarbandData data = JsonUtility.FromJson<WarbandData>(operation.GetAsset<TextAsset>().text);
            callback(data);
        }
    }

    private IEnumerator LoadBattleDelayed(float duration)
    {
        yield return new WaitForSeconds(duration);
        
        MissionData mission = new MissionData();
        mission.scenarioType = ScenarioType.Skirmish;

        WarbandData warband = GameController.GetActiveWarband();
        WarbandData opponent = null;

        // Unity runs the yielded enumerator as a nested coroutine, so the callback has set
        // opponent before the next line runs.
        yield return LoadOpponentData(warband.type, (WarbandData data) => { opponent = data; });

        mission.opponent = new WarbandApiData();
        mission.opponent.name = opponent.name;
        mission.opponent.race = opponent.race;
        mission.opponent.type = opponent.type;
        mission.opponent.characters = opponent.characters;

        Scenario.Create(mission);
        // The tutorial battle is a Skirmish on the "barfight" map, and the flag is set before the
        // game loads.
        Scenario.Instance.map = "barfight";
        BattleController.tutorialBattle = true;

        GameController.Instance.LoadGame();
    }
}

/*
 * Fills the pre-battle intro screen. It sets the map name and a mission flavour line, builds a
 * bulleted victory-condition list shown through ConditionsText, and shows a tutorial text whose
 * action is Continue. Init creates the conditions panel, so it must run before Continue,
 * HideConditions or DisableConditions. It also needs objects tagged BattleController, and GameUI
 * when Continue runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class MapInfo : MonoBehaviour
{
    public Text mapName;
    public Text scenarioType;
    public TutorialText tutorialText;

    private BattleController battleController;
    private ConditionsText conditions;
    private List<string> lines;

    void Start()
    {
    }

    /// <summary>
    /// The battle controller must be found before SetupConditionText, because the Breakthrough case
    /// asks it for the local player.
    /// </summary>
    public void Init()
    {
        // Update the texts.
        Scenario info = Scenario.Instance;

        if (mapName != null)
        {
            mapName.text = info.GetMapLocationName();
        }

        if (scenarioType != null)
        {
            scenarioType.text = GetFlavourText(info.GetMission());
        }

        // Find the battle controller.
        battleController = GameObject.FindGameObjectWithTag("BattleController").GetComponent<BattleController>();

        // Set up and show the condition text.
        SetupConditionText(info.type);

        // Set the tutorial text to trigger this object's continue method.
        tutorialText.action = new UnityAction(Continue);
        // The action is set before Show, so the tutorial text is wired to Continue when it
        // appears.
        tutorialText.Show();
    }

    public void Continue()
    {
        // Call the game UI to start the battle.
        GameUI gameUI = GameObject.FindGameObjectWithTag("GameUI").GetComponent<GameUI>();
        gameUI.ActionContinue();

        // Hide the screen.
        conditions.HideTextPanel();
    }

    public void HideConditions()
    {
        conditions.HideTextPanel();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void DisableConditions()
    {
        conditions.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the key "t.mission.flavourtext.&lt;side&gt;.&lt;scenario&gt;.&lt;time&gt;" from
    /// lowercased enum names. side is "attacker." when a valid opponent exists and "defender."
    /// otherwise. The key is then filled with warband, name and location parameters.
    /// </summary>
    public static string GetFlavourText(MissionData mission)
    {
        string locationName = Localisation.GetString("t.location.name." + mission.locationId);
        string scenario = mission.scenarioType.ToString().ToLower();
        string time = mission.time.ToString().ToLower();

        string side = mission.opponent != null && mission.opponent.Valid ? "attacker." : "defender.";
        string tag = "t.mission.flavourtext." + side + scenario + "." + time;
        
        // Without a valid opponent, the warband label falls back to "reikland".
        string warband = mission.opponent != null && mission.opponent.Valid ? mission.opponent.type : "reikland";

        string opponentName = string.Empty;
        if (mission.opponent != null && mission.opponent.Valid)
        {
            opponentName = mission.opponent.name;
            WarbandTemplateData data = WarbandTemplate.Instance.GetWarbandTemplate(mission.opponent.type);
            // The name is blanked when it equals the template's localised default name, so that
            // name is not repeated as if it were a custom one. A missing template skips the check.
            if (data && string.Compare(opponentName, Localisation.GetString(data.name)) == 0)
            {
                opponentName = string.Empty;
            }
        }

        return Localisation.GetString(tag, new Dictionary<string, object>()
        {
            { "warband", Localisation.GetString("t.warband.label." + warband) },
            { "name", opponentName },
            { "location", locationName }
        });
    }

    private void SetupConditionText(ScenarioType type)
    {
        // Create a list of lines.
        lines = new List<string>();

        // Add the title.
        lines.Add(Localisation.GetString("t.battle.condition.title"));

        // Every case ends with the default condition. Some scenarios add their own line before it,
        // and Breakthrough picks the defender or attacker wording from the local player's side.
        switch (type)
        {
            case ScenarioType.StreetFight:
                AddCondition(Localisation.GetString("t.battle.condition.streetfight"));
                AddDefaultConditions();
                break;

            case ScenarioType.Occupy:
                AddCondition(Localisation.GetString("t.battle.condition.occupy"));
                AddDefaultConditions();
                break;

            case ScenarioType.Breakthrough:
                Player player = battleController.GetLocalPlayer();
                AddCondition(Localisation.GetString("t.battle.condition.breakthrough." + (player.defender ? "defender" : "attacker")));
                AddDefaultConditions();
                break;

            default:
                AddDefaultConditions();
                break;
        }

        // Show the condition panel.
        conditions = ConditionsText.ShowConditions(lines.ToArray());
    }

    private void AddDefaultConditions()
    {
        AddCondition(Localisation.GetString("t.battle.condition.default"));
    }

    private void AddCondition(string text)
    {
        // Condition lines get a "- " prefix. The title added first has none.
        lines.Add("- " + text);
    }
}

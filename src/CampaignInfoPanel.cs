/*
 * Fills the mission info panel. Init resets the scroll, destroys the lines added by the previous
 * call and writes localised location text. When the mission has a valid opponent, it also adds a
 * difficulty line and a flavour text line, both cloned from the prefab, then fades the panel in
 * and shows the mission select button. Difficulty compares the active warband's rating with the
 * rating worked out from the opponent's template and characters. Awake must run before Init so the
 * fade and line list exist.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CampaignInfoPanel : MonoBehaviour 
{
    public Text descriptionLabel;
    public Text locationLabel;
    public Scrollbar scrollBar;

    public GameObject infoPrefab;
    public GameObject group;

    public GameObject missionSelectButton;

    FadeAnim fadeAnim;
    List<GameObject> lines;

    void Awake()
    {
        fadeAnim = GetComponent<FadeAnim>();
        lines = new List<GameObject>();
    }

    public void Init(MissionData mission)
    {
        // Sets the scroll bar to 1 so each mission opens at the same scroll position.
        scrollBar.value = 1.0f;
        ClearLines();

        string locationName = Localisation.GetString("t.location.name." + mission.locationId);
        string locationDescription = Localisation.GetString("t.location.description." + mission.locationId);
        locationLabel.text = Localisation.GetString("t.campaign.location.label", new Dictionary<string, object>{{ "location", locationName }});

        var activeWarband = GameController.GetActiveWarband();
        if ((mission.opponent != null) && mission.opponent.Valid)
        {
            var opponentTemplate = WarbandTemplate.Instance.GetWarbandTemplate(mission.opponent.type);
            int opponentRating = WarbandData.GetRating(opponentTemplate, mission.opponent.characters);
            int myRating = activeWarband.GetVolatileRating();

            AddText(string.Format("Difficulty: {0}", GetDifficulty(myRating, opponentRating)));
            AddText(GetMissionFlavourText(mission, locationName));
        }

        descriptionLabel.text = locationDescription;
        // Moves the description to last among its siblings, so it is laid out after them.
        descriptionLabel.transform.SetAsLastSibling();

        fadeAnim.Show();
        missionSelectButton.SetActive(true);
    }

    /// <summary>
    /// Either side more than about 20% ahead counts as "Very", and equal ratings give Medium. For
    /// example, rating 130 against 100 gives a threshold of 119.99999, so the result is Very Easy,
    /// while 115 gives Easy. Rating 100 against 120 gives Very Hard, because the factor sits just
    /// under 1.2, so exactly 20% counts as very.
    /// </summary>
    private string GetDifficulty(int rating, int opponentRating)
    {
        if (rating > opponentRating)
        {
            float threshold = opponentRating * 1.1999999f;
            if (rating > threshold)
                return "Very Easy";
            else
                return "Easy";
        }
        else if (rating < opponentRating)
        {
            float threshold = rating * 1.1999999f;
            if (opponentRating > threshold)
                return "Very Hard";
            else
                return "Hard";
        }

        return "Medium";
    }

    private string GetMissionFlavourText(MissionData mission, string locationName)
    {
        string type = mission.scenarioType.ToString().ToLower();
        string time = mission.time.ToString().ToLower();
        // The key is built from the lowercased enum names of the scenario type and the time.
        string flavourKey = $"t.campaign.flavourtext.{type}.{time}";

        string name = mission.opponent.name;
        var opponentTemplate = WarbandTemplate.Instance.GetWarbandTemplate(mission.opponent.type);
        // An opponent name equal to its template's localised name is passed as empty, so only a
        // custom name reaches the text.
        if ((opponentTemplate) && (string.Compare(name, Localisation.GetString(opponentTemplate.name)) == 0))
        {
            name = string.Empty;
        }

        return Localisation.GetString(flavourKey,
            new Dictionary<string, object>
            {
                { "warband", Localisation.GetString($"t.warband.label.{mission.opponent.type}") },
                { "name", name },
                { "location", locationName }
            });
    }

    private void ClearLines()
    {
        for (int i = 0; i < lines.Count; ++i)
        {
            Destroy(lines[i]);
        }
        lines.Clear();
    }

    private void AddText(string text)
    {
        // Each line is a prefab clone parented without keeping its world position and then
        // activated. It is tracked so ClearLines can destroy it on the next Init.
        GameObject lineObj = Instantiate(infoPrefab);
        var lineText = lineObj.GetComponent<Text>();
        lineText.text = text;
        lineObj.transform.SetParent(group.transform, false);
        lineObj.SetActive(true);
        lines.Add(lineObj);
    }
}

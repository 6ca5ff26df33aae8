using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/** Class for controlling the behaviour of the mission panel. */
public class MissionPanel : MenuPanel
{
    /** Container that holds our buttons. */
    public GameObject group;

    /** Class that holds our mission info */
    public CampaignInfoPanel infoPanel;

    /** Flag to indicate if we are running in tutorial mode and stop mission selection. */
    public bool inTutorial = false;

    /** Reference to the mission the user has currently selected. */
    [HideInInspector]
    public MissionData selectedMission;

    // Server side unique ID for the highlighted mission
    [HideInInspector]
    public string uri;

    // Reference to our currently active warband.
    private WarbandData warband;

    // A list of our available mission buttons.
    private List<GameObject> buttons = new List<GameObject>();

    // Reference to our currently selected mission button.
    private ToggleButton selectedButton;

    /** Initialiser for our mission panel. */
    public override void Init() {
        // The base initialisation runs first, and the buttons are only built once the scenario
        // data has loaded.
        base.Init();

        // Kick off the scenario load. We'll wait for that before we set-up the mission button panel..
        Scenario.Init(ScenarioDataLoaded);
    }   // Init

    private void ScenarioDataLoaded(object data) {

        // The warband is fetched again on each load, so a warband that changed since Init is still
        // the one used.
        warband = GameController.GetActiveWarband();

        // Don't serve mission that have been completed.
        ClearCompletedMissions();

        // If we don't have enough missions, generate enough
        GenerateMissions();

        // Remove any existing buttons while we build our new ones.
        for (int i = 0; i < buttons.Count; ++i) {

            // Buttons are destroyed before the list is cleared, because otherwise the old objects
            // would stay parented under the group.
            Destroy(buttons[i]);

        }   // for

        buttons.Clear();

        // Request any missions written by other users that match our warband rating.
        if (!inTutorial) {

            MordheimApi api = MordheimApi.Create();
            // The server reply arrives later and adds its own buttons through ServerSideMissions.
            // Those buttons are not removed by the loop above until the next load.
            api.FetchMissions(warband.GetVolatileRating(), warband.missions, ServerSideMissions);

        }   // if

        // Build buttons for missions the user is currently on and any remote missions
        for (int i = 0; i < warband.missions.Count; ++i) {

            // These buttons get an empty uri, which marks them as local missions rather than
            // server ones.
            AddButton(warband.missions[i]);

        }   // for

        // The stored selection is dropped because its button may just have been destroyed.
        selectedButton = null;

    }   // ScenarioDataLoaded

    /// <summary>
    /// A non-empty uri identifies a mission that was fetched from the server. It is passed back
    /// unchanged when the button is selected.
    /// </summary>
    private void AddButton(MissionData data, string uri = "") {

        // Create a button to show the mission.
        GameObject btnObj = Instantiate(Resources.Load("CampaignButton")) as GameObject;

        // Fill it with info.
        MapLocation map = Scenario.Instance.GetMapLocation(data.locationId);

        Button button = btnObj.GetComponent<Button>();
        ToggleButton toggle = btnObj.GetComponent<ToggleButton>();

        // The toggle, data and uri are captured per button, so each click reports its own mission.
        button.onClick.AddListener(() => { MissionSelected(toggle, data, uri); });

        Text lbl = btnObj.GetComponentInChildren<Text>();
        if (lbl != null) {
            lbl.text = map.name;
        }   // if

        Debug.Log(map.name + ": " + data.scenarioType + " : " + data.time);

        // Completed missions still get a button, but that button cannot be clicked.
        button.interactable = !data.completed;

        // Add it to our panel.
        btnObj.transform.SetParent(group.transform, false);

        // Cache it for unloading later.
        buttons.Add(btnObj);

    }   // AddButton

    public List<GameObject> GetButtons() {

        return buttons;

    }   // GetButtons

    // Event handler for our mission buttons.
    private void MissionSelected(ToggleButton button, MissionData data, string uri) {

        // Clicking the button that is already selected does nothing. This avoids re-running the
        // info panel and the tutorial metric.
        if (selectedButton == button) return;

        if (selectedButton != null) {

            selectedButton.SetToggle(false);

        }   // if

        // Show the info panel again.
        infoPanel.gameObject.SetActive(true);

        // Load the new info for this mission.
        infoPanel.Init(data);

        selectedMission = data;
        selectedButton = button;
        // The uri stays paired with selectedMission, so an empty value means the selected mission
        // is local.
        this.uri = uri;

        selectedButton.SetToggle(true);

        for (int i = 0; i < buttons.Count; ++i) {

            Animator anim = buttons[i].GetComponent<Animator>();

            if (anim) {

                // Every button animator is reset to Normal so that no stale highlight remains. The
                // selected toggle shows the selection instead.
                anim.SetTrigger("Normal");

            }   // if

        }   // for

        if (inTutorial) {
            Metrics.TutorialProgress("missionChosen");
        }

        InstructionText.HideAll();

    }   // MissionSelected

    /** Removes any missions that have been completed. */
    private void ClearCompletedMissions() {

        // Remove any missions that we've already completed
        List<MissionData> finished = new List<MissionData>();
        for (int i = 0; i < warband.missions.Count; ++i) {

            if (warband.missions[i].completed) {

                finished.Add(warband.missions[i]);

            }   // if

        }   // for

        // Now remove the finished missions.
        for (int i = 0; i < finished.Count; ++i) {

            // Removal happens in a second pass because removing items while indexing the first
            // loop would skip the next mission.
            warband.missions.Remove(finished[i]);

        }   // for

    }   // ClearCompletedMissions

    /** Generate enough missions for the warband to complete. */
    private void GenerateMissions() {

        // The warband always ends up holding at least two missions. If it already has two or more,
        // count is zero or negative and nothing is added.
        int target = CampaignPanel.MISSION_COUNT;
        int count = target - warband.missions.Count;
        for (int i = 0; i < count; ++i) {

            // This uses GetRating, while the server request uses GetVolatileRating.
            MissionData data = Scenario.Instance.PickMission(warband, warband.GetRating());
            MapLocation map = Scenario.Instance.GetMapLocation(data.locationId);
            Debug.Log("picked mission :" + map.name + " " + data.scenarioType + "(" + data.time + ")");

            warband.missions.Add(data);

        }   // for

    }   // GenerateMissions

    /** Check to see if we've completed our missions for this warband. */
    private bool CompletedMissions() {

        for (int i = 0; i < warband.missions.Count; ++i) {
            if (!warband.missions[i].completed) return false;
        }   // for

        return true;
    }   // CompletedMissions

    private void ServerSideMissions(FetchMissionsResponse response) {

        if (response != null) {

            // A null response is ignored, so a failed fetch leaves only the local buttons.
            for (int i = 0; i < response.missions.Count; ++i) {

                MissionRequest request = response.missions[i];
                AddButton(request.data, request.uri);

            }   // for

        }   // if

    }   // ServerSideMissions
}

/*
 * Drives the campaign menu. Init finds the diorama camera, clears the avatars, loads the save if
 * no warband is active, maps each select button to a CampaignState by its position in the list,
 * and enters Missions with the first button toggled on. EnterState and ExitState swap the mission,
 * news and leaderboard panels, showing and hiding them through SendMessage. When a FadeCanvas
 * object exists, a tutorial runs: NPC dialogs hold input back with the blocker, and LoadMission
 * loads a fixed opponent before starting. StartMission checks the warband, sends the mission to
 * the API, creates the scenario and loads the game.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CampaignPanel : MenuPanel
{
    public const int MISSION_COUNT = 2;

    public CampaignInfoPanel infoPanel;

    public GameObject selectPanel;
    public List<ToggleButton> selectButtons;
    public MissionPanel missionPanel;
    public GameObject newsPanel;
    public LeaderboardPanel leaderboardPanel;
    public GameObject missionSelectButton;
    public GameObject backButton;
    public GameObject blocker;

    public CharacterDialog npcDialog;

    int selectedIndex = 0;
    CampaignState state;
    ToggleButton selectedButton = null;
    DioramaCamera dioramaCamera = null;

    bool inTutorial = false;
    WarbandData tutorialOpponent = null;

    void Awake() 
    {
        // Keeps the info panel and mission select button hidden until something shows them.
        infoPanel.gameObject.SetActive(false);
        missionSelectButton.SetActive(false);
    }

    public override void Init()
    {
        base.Init();
        blocker.SetActive(false);

        GameObject cameraObj = GameObject.FindWithTag("DioramaCamera");
        if (cameraObj)
        {
            dioramaCamera = cameraObj.GetComponent<DioramaCamera>();
        }

        // The tutorial runs only when a FadeCanvas-tagged object exists. The canvas fades from 1
        // to 0 over its out duration, and StartTutorial waits that same time before destroying it.
        GameObject canvasObj = GameObject.FindGameObjectWithTag("FadeCanvas");
        if (canvasObj != null)
        {
            var fade = canvasObj.GetComponent<FadeAnim>();
            fade.FadeCanvas(1.0f, 0.0f, fade.outDuration);
            StartCoroutine(StartTutorial(canvasObj, fade.outDuration));
        }

        var avatars = FindObjectsOfType<Avatar>();
        for (int i = 0; i < avatars.Length; ++i)
        {
            avatars[i].Clear();
        }

        dioramaCamera.ResetTransform();

        if (GameController.GetActiveWarband() == null)
            GameController.Instance.LoadSave();

        missionPanel.gameObject.SetActive(false);
        newsPanel.gameObject.SetActive(false);
        leaderboardPanel.gameObject.SetActive(false);
        
        if (selectPanel != null)
        {
            selectPanel.SendMessage("Show");
        }

        for (int i = 0; i < selectButtons.Count; ++i)
        {
            var button = selectButtons[i].GetComponent<Button>();
            // Button i maps to CampaignState value i, so the list order must follow the enum's
            // order.
            SetupSelectButton(button, (CampaignState)i);
        }

        // EnterState runs ExitState only when the new state differs, so calling Init again while
        // already in Missions sets up the mission panel again without hiding it first.
        EnterState(CampaignState.Missions);
        selectedButton = selectButtons[0];
        selectedButton.SetToggle(true);
    }

    IEnumerator StartTutorial(GameObject canvasObj, float duration)
    {
        inTutorial = true;
        backButton.GetComponent<Button>().interactable = false;

        yield return new WaitForSeconds(duration);

        Destroy(canvasObj);
        // The blocker holds input while the NPC dialog is up. Dismissing the dialog removes the
        // blocker, shows the instruction and fires each mission button's "Flash" trigger.
        blocker.SetActive(true);

        var activeWarband = GameController.GetActiveWarband();
        npcDialog.Show(TutorialManager.GetNPCData(activeWarband.type), Localisation.GetString("t.tutorial.npctext.campaign.a"), 0.0f, 0.0f,
            delegate()
            {
                Metrics.TutorialProgress("dismissMissionAgent1");
                InstructionText.ShowInstruction("t.tutorial.text.campaign");
                blocker.SetActive(false);

                var missions = missionPanel.GetButtons();
                for (int i = 0; i < missions.Count; ++i)
                {
                    var anim = missions[i].GetComponent<Animator>();
                    anim.SetTrigger("Flash");
                }
            });
    }

    void SetupSelectButton(Button button, CampaignState state)
    {
        // Passing the values in as parameters gives each listener its own button and state. A
        // lambda written inside the loop would read the shared loop counter instead.
        button.onClick.AddListener(delegate() { SelectPanel(button, state); });
    }

    void SelectPanel(Button button, CampaignState newState)
    {
        var toggleButton = button.GetComponent<ToggleButton>();
        // Clicking the button that is already selected does nothing.
        if (selectedButton == toggleButton)
            return;

        if (selectedButton != null)
        {
            selectedButton.SetToggle(false);
        }

        selectedButton = toggleButton;
        selectedButton.SetToggle(true);

        EnterState(newState);
    }

    void EnterState(CampaignState newState)
    {
        if (newState != state)
        {
            ExitState();
        }

        switch (newState)
        {
            case CampaignState.Missions:
                {
                    missionPanel.inTutorial = inTutorial;
                    missionPanel.gameObject.SetActive(true);
                    missionPanel.Init();
                    missionPanel.gameObject.SendMessage("Show");
                    break;
                }
            case CampaignState.News:
                {
                    // News and Leaderboards hide the mission select button; Missions leaves it
                    // unchanged here.
                    missionSelectButton.SetActive(false);
                    newsPanel.gameObject.SetActive(true);
                    newsPanel.gameObject.SendMessage("Show");
                    break;
                }
            case CampaignState.Leaderboards:
                {
                    missionSelectButton.SetActive(false);
                    leaderboardPanel.gameObject.SetActive(true);
                    leaderboardPanel.Init();
                    leaderboardPanel.gameObject.SendMessage("Show");
                    break;
                }
        }

        state = newState;
    }

    void ExitState()
    {
        switch (state)
        {
            case CampaignState.Missions:
                {
                    missionPanel.gameObject.SendMessage("Hide");
                    // The info panel is hidden only if it is currently active.
                    if (infoPanel.gameObject.activeSelf)
                    {
                        infoPanel.gameObject.SendMessage("Hide");
                    }
                    break;
                }
            case CampaignState.News:
                {
                    newsPanel.gameObject.SendMessage("Hide");
                    break;
                }
            case CampaignState.Leaderboards:
                {
                    leaderboardPanel.Clear();
                    leaderboardPanel.gameObject.SendMessage("Hide");
                    break;
                }
        }
    }

    public void LoadMission()
    {
        // In the tutorial, StartMission waits until EndTutorial has loaded the opponent and the
        // second NPC dialog has been dismissed.
        if (inTutorial)
        {
            Metrics.TutorialProgress("missionConfirm");
            StartCoroutine(EndTutorial());
        }
        else
        {
            StartMission();
        }
    }

    IEnumerator EndTutorial()
    {
        TutorialManager.CompleteSection("cryer");

        blocker.SetActive(true);

        var warband = GameController.GetActiveWarband();
        InstructionText.Remove();

        // tutorialOpponent is filled by this callback and read later by StartMission.
        yield return TutorialManager.LoadOpponentData(warband.type, (WarbandData data) => { tutorialOpponent = data; });   

        npcDialog.Show(TutorialManager.GetNPCData(warband.type), Localisation.GetString("t.tutorial.npctext.campaign.b"), 0.0f, 0.0f, 
            delegate() 
            {
                Metrics.TutorialProgress("dismissMissionAgent2");
                // StartMission runs while this panel's inTutorial is still true, so it applies the
                // tutorial opponent; only the TutorialManager flag is cleared afterwards.
                StartMission();
                TutorialManager.inTutorial = false;
            });
    }

    void StartMission()
    {
        var warband = GameController.GetActiveWarband();
        var mission = missionPanel.selectedMission;
        // The game only loads when the warband has active members, so the mission is neither
        // deleted nor posted before then.
        if (!warband.IsValid())
        {
            DialogBox.ShowDialog("Warning", "Warband has no active members!", DialogType.Close, null);
            return;
        }
        var api = MordheimApi.Create();
        // A mission with a valid opponent is deleted at the mission panel's uri. Otherwise it is
        // posted, but only for a warband whose id is above zero.
        if ((mission.opponent != null) && mission.opponent.Valid)
        {
            api.DeleteMission(missionPanel.uri);
        }
        else if (warband.GetId() > 0)
        {
            api.PostMission(mission, warband);
        }

        if (inTutorial)
        {
            // The tutorial opponent overwrites the mission after the API calls, so those calls see
            // the mission as it was selected.
            mission.opponent = new WarbandApiData();
            mission.opponent.name = tutorialOpponent.name;
            mission.opponent.race = tutorialOpponent.race;
            mission.opponent.type = tutorialOpponent.type;
            mission.opponent.characters = tutorialOpponent.characters;
            mission.scenarioType = ScenarioType.Skirmish;
            mission.time = ScenarioTime.Start;
        }

        Scenario.Create(mission);

        GameController.Instance.LoadGame();
    }
}

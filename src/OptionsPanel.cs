/*
 * Cached warband and player state drive the options screen. Init loads the save when no warband is
 * active, caches both, then shows or hides each button by admin status, editor mode, social
 * platform and release channel, and copies the player's flags into the toggles. The cheat handlers
 * change the cached warband in place. SetTutorial and SetHints change the cached player, which is
 * written to storage only when Back runs. Init must run before any handler, because the handlers
 * read the cached fields it sets.
 */
using UnityEngine;
using UnityEngine.UI;

/** Class for controlling the behaviour of the options panel. */
public class OptionsPanel : MenuPanel
{
    public GameObject cheats;
    public GameObject cheatsButton;
    public SettingsPanel settings;
    public GameObject historyButton;
    public Toggle showTutorialToggle;
    public Toggle showHintsToggle;
    public GameObject resetButton;
    public GameObject signInButton;
    public GameObject signOutButton;

    // Cached reference to our warband for cheating.
    private WarbandData warband;

    // References to local player
    private PlayerData player;

    /** Initialiser for our options panel. */
    public override void Init() {

        base.Init();

        // Validate that we're actually playing a campaign.
        if (GameController.GetActiveWarband() == null) {

            GameController.Instance.LoadSave();

        }   // if

        warband = GameController.GetActiveWarband();
        player = GameController.GetPlayerData();

        // Admins, and anyone in the editor, get the cheats button; the cheats group itself starts
        // hidden on every Init and is shown or hidden only by ToggleCheats.
        cheatsButton.SetActive(player.IsAdmin() || Application.isEditor);
        cheats.SetActive(false);

        // Both conditions must hold, so non-admins never see the reset button, and neither do
        // admins on platforms other than "apple".
        resetButton.SetActive(player.IsAdmin() && Client.GetSocialPlatform() == "apple");

        SetupGooglePlayButtons();

        // In a build, the history button shows only on the alpha and beta channels.
        historyButton.SetActive(Application.isEditor || CurrentBundleVersion.channel == "alpha" || CurrentBundleVersion.channel == "beta");
        showTutorialToggle.isOn = player.showTutorial;
        showHintsToggle.isOn = player.showHints;

    }   // Init

    private void SetupGooglePlayButtons() {
        if (Client.GetSocialPlatform() == "google") {
            // On the "google" platform exactly one of the two buttons is visible, chosen by the
            // local user's authentication state; on every other platform both are hidden.
            signInButton.SetActive(!Social.localUser.authenticated);
            signOutButton.SetActive(Social.localUser.authenticated);
        }
        else {
            signInButton.SetActive(false);
            signOutButton.SetActive(false);
        }
    }

    public void Back() {

        // Save settings
        settings.UploadSettings();

        // Save player data
        SaveData.SavePlayerData(player);

        MenuSystem.PreviousScreen();

    }   // Back

    public void RandomiseShop() {

        // Ignore unviewed items in the shop.
        GameController.RandomiseShopContents(warband, true);

    }   // RandomiseShop

    public void RandomiseWarriors() {

        // Surprise!
        HirePanel.GenerateCharacters(warband);

    }   // RandomiseWarriors

    public void GiveGold() {

        // Only the in-memory warband changes; nothing is saved here.
        warband.gold += 100;

    }   // GiveGold

    public void GiveSkillPoints() {

        for (int i = 0; i < warband.characters.Count; ++i) {

            warband.characters[i].points += 100;

        }   // for

    }   // GiveSkillPoints

    public void PickMissions() {

        // Scenario data loads asynchronously, so missions are picked in the ScenarioDataLoaded
        // callback rather than in this method.
        Scenario.Init(ScenarioDataLoaded);

    }   // PickMissions

    private void ScenarioDataLoaded(object data) {

        // All current missions are discarded, completed or not, and exactly MISSION_COUNT new ones
        // are picked for the warband's rating.
        warband.missions.Clear();

        for (int i = 0; i < CampaignPanel.MISSION_COUNT; ++i) {

            MissionData missionData = Scenario.Instance.PickMission(warband, warband.GetRating());
            MapLocation map = Scenario.Instance.GetMapLocation(missionData.locationId);
            Debug.Log("picked mission :" + map.name + " " + missionData.scenarioType + "(" + missionData.time + ")");
            warband.missions.Add(missionData);
        }   // for
    }

    public void SetEnglish() {
        Localisation.SetLanguage("en");
    }

    public void SetItalian() {
        Localisation.SetLanguage("it");
    }

    public void SetFrench() {
        Localisation.SetLanguage("fr");
    }

    public void ViewMatchHistory() {

        MenuSystem.LoadMenuScreen("history", true);

    }   // ViewMatchHistory

    public void ToggleCheats() {

        cheats.SetActive(!cheats.activeSelf);

    }   // ToggleCheats

    public void SetTutorial(bool value) {
        player.showTutorial = value;
    }

    public void SetHints(bool value) {
        player.showHints = value;
    }

    public void ShowAchievements() {

        Social.ShowAchievementsUI();

    }   // ShowAchievements

    public void ResetAchievements() {

        AchievementManager.ResetAchievements();

    }   // ResetAchievements

    public void SignIn() {
        // Clear old flag to retry connection.
        Client.ClearNoAuthFlag();

        // The callback refreshes the buttons whether or not authentication succeeded, then sets
        // the no-auth flag again if the user is still signed out.
        Client client = Client.Create(delegate (bool success) {

            SetupGooglePlayButtons();

            // If we're still not authenticated then user has cancelled Google Play
            // connection.
            if (!Social.Active.localUser.authenticated) {
                Client.SetNoAuthFlag();
            }

        });

        // Authenticate is called after Create so that the callback is already attached when the
        // result arrives.
        client.Authenticate();
    }

    public void SignOut() {
        // Prevent login when leaving this screen.
        PlayerPrefs.SetInt("fate", 0);
        // The flag is set before signing out, and Back then saves settings and player data before
        // leaving the screen.
        Client.SetNoAuthFlag();
        Client.SignOut();
        Back();
    }
}

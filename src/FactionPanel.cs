/*
 * Drives the faction selection menu. Init loads the save if no warband is active and builds one
 * button per warband type, using the sprite at the same index. It then asks the server which
 * warbands the account may use. The reply enables buttons and selects Reikland. Selecting a
 * faction fills the info panel and avatar and shows either a select or a buy button, based on the
 * unlocked flags. When a tagged FadeCanvas object exists, the panel runs in tutorial mode.
 * CreateWarband and BuyWarband act on whichever faction is currently selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionPanel : MenuPanel
{
    public GameObject group;
    public Button selectButton;
    public Button buyButton;
    public GameObject infoPanel;
    public Text title;
    public Text description;
    public Avatar avatar;
    public Image icon;
    public GameObject infoTextPrefab;
    public GameObject listGroup;
    public Scrollbar scroll;
    public TutorialText tutorialText;
    public GameObject blocker;
    public Button backButton;
    public ResourcePanel resourcePanel;
    public WarbandPurchasePanel purchasePanel;
    public Sprite[] icons;
    private List<GameObject> buttons;
    private List<GameObject> lines;
    /// <summary>
    /// Used as bit flags: SetupActionButtons tests a faction with a bitwise AND against this value.
    /// </summary>
    private WarbandType unlockedWarbands;
    private WarbandType selectedWarband;
    private GameObject fade;
    /// <summary>
    /// The toggle of the current choice, kept so the next selection can switch it off and Refresh
    /// can find the current faction.
    /// </summary>
    private ToggleButton selectedButton;
    /// <summary>
    /// Set only when a FadeCanvas exists at Init; it makes enabled buttons flash.
    /// </summary>
    private bool inTutorial;

    private void Awake()
    {
        lines = new List<GameObject>();
        buttons = new List<GameObject>();
        if (infoPanel != null)
        {
            infoPanel.SetActive(false);
        }
    }

    private void ClearLines()
    {
        // Destroys every generated info line before the list is emptied, so a new selection never
        // shows lines from the previous one.
        for (int i = 0; i < lines.Count; ++i)
        {
            Destroy(lines[i]);
        }

        lines.Clear();
    }

    public override void Init()
    {
        base.Init();

        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }

        // Tutorial text starts fully transparent; its action callback is what dismisses it and
        // moves the tutorial on.
        tutorialText.SetAlpha(0);
        tutorialText.action = HideTutorialText;

        blocker.SetActive(false);
        // A FadeCanvas-tagged object marks tutorial mode. The blocker and the disabled back button
        // keep the player on this screen while the canvas fades from 1 to 0. StartTutorial waits
        // the same duration before destroying it.
        fade = GameObject.FindGameObjectWithTag("FadeCanvas");
        if (fade != null)
        {
            inTutorial = true;
            blocker.SetActive(true);
            backButton.interactable = false;
            FadeAnim fadeAnim = fade.GetComponent<FadeAnim>();
            fadeAnim.FadeCanvas(1, 0, fadeAnim.outDuration);
            StartCoroutine(StartTutorial(fade, fadeAnim.outDuration));
        }

        var types = WarbandTemplate.GetWarbands();
        // The icons array is indexed in step with the template order, so it needs at least as many
        // sprites as there are warband types.
        for (int i = 0; i < types.Length; ++i)
        {
            buttons.Add(CreateFactionButton(types[i], icons[i]));
        }
        // Buttons are created non-interactable, so nothing can be picked until the asynchronous
        // reply in UpdateWarbandStates arrives.
        UpdateWarbandStates();

        group.SendMessage("Show");

        // Both action buttons stay hidden until a faction is selected, which the server reply does
        // automatically.
        selectButton.gameObject.SetActive(false);
        buyButton.gameObject.SetActive(false);
    }

    private void UpdateWarbandStates()
    {
        MordheimApi api = MordheimApi.Create();
        // The result arrives in a callback. With status Token, the account's enabled warbands
        // become the unlocked set and all buttons are enabled. With any other status, only
        // Reikland is unlocked and only the first button is enabled.
        api.Me(delegate (AuthStatus status, ApiError err, UserInfoResponse user)
        {
            if (status == AuthStatus.Token)
            {
                unlockedWarbands = user.account.warbands_enabled;
                buttons.ForEach(x =>
                {
                    x.GetComponent<Button>().interactable = true;
                });
            }
            else
            {
                unlockedWarbands = WarbandType.Reikland;
                Button button = buttons[0].GetComponent<Button>();
                button.interactable = true;
            }
            // The first button is always selected with the Reikland type, whatever the reply was.
            SelectWarband(buttons[0].GetComponent<Button>(), WarbandType.Reikland);
            for (int i = 0; i < buttons.Count; ++i)
            {
                Button button = buttons[i].GetComponent<Button>();
                // In tutorial mode, every enabled button gets the Flash trigger to draw attention;
                // SelectWarband later resets them to Normal.
                if (inTutorial && button.interactable)
                {
                    Animator anim = button.GetComponent<Animator>();
                    if (anim)
                    {
                        anim.SetTrigger("Flash");
                    }
                }
            }
        });
    }

    /// <summary>
    /// Called through tutorialText.action. It dismisses the narrative, records progress, lifts the
    /// input blocker and shows the next instruction.
    /// </summary>
    private void HideTutorialText()
    {
        tutorialText.Hide();
        Metrics.TutorialProgress("dismissFactionNarrative1");
        blocker.SetActive(false);
        InstructionText.ShowInstruction("t.tutorial.text.faction.b");
    }

    private IEnumerator StartTutorial(GameObject obj, float duration)
    {
        // Waits for the fade to finish before destroying the fade object and revealing the
        // tutorial text.
        yield return new WaitForSeconds(duration);
        Destroy(obj);
        tutorialText.Show();
    }

    private GameObject CreateFactionButton(WarbandType type, Sprite icon)
    {
        GameObject warbandButton = (GameObject)Instantiate(Resources.Load("FactionButton"));
        FactionButton factionButton = warbandButton.GetComponent<FactionButton>();
        factionButton.Init(type, icon);
        Button button = warbandButton.GetComponent<Button>();
        button.interactable = false;
        // The lambda captures this button and its type, so a click reselects exactly this faction.
        button.onClick.AddListener(() => SelectWarband(button, type));
        warbandButton.transform.SetParent(group.transform, false);
        return warbandButton;
    }

    public void SelectWarband(Button button, WarbandType type)
    {
        // Moves the info scrollbar to value 1 so each faction's text is shown from the same end.
        scroll.value = 1;
        selectedWarband = type;
        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(type);
        WarriorTemplateData avatarTemplate = warbandTemplate.GetWarriorTemplate("avatar");
        // Sent on every selection, including the automatic one made by the server reply.
        Metrics.TutorialProgress("selectWarband");

        if (selectedButton)
        {
            selectedButton.SetToggle(false);
        }
        selectedButton = button.GetComponent<ToggleButton>();
        selectedButton.SetToggle(true);

        for (int i = 0; i < buttons.Count; ++i)
        {
            Animator anim = buttons[i].GetComponent<Animator>();
            Button b = buttons[i].GetComponent<Button>();
            // Only enabled buttons get the Normal trigger, which ends any tutorial flash once a
            // choice is made.
            if (anim && b.interactable)
            {
                anim.SetTrigger("Normal");
            }
        }

        title.text = Localisation.GetString(warbandTemplate.name);
        description.text = Localisation.GetString(warbandTemplate.description);
        InstructionText.HideAll();

        ClearLines();
        for (int i = 0; i < warbandTemplate.info.Length; i++)
        {
            GameObject line = Instantiate(infoTextPrefab);
            // Each clone is activated explicitly, so the lines appear even if the template object
            // is inactive.
            line.SetActive(true);
            Text text = line.GetComponent<Text>();
            text.text = Localisation.GetString(warbandTemplate.info[i]);
            line.transform.SetParent(listGroup.transform, false);
            lines.Add(line);
        }

        icon.sprite = warbandTemplate.icon;

        if (infoPanel != null)
        {
            infoPanel.SetActive(true);
            infoPanel.SendMessage("Show");
        }

        CharacterData avatarData = warbandTemplate.GenerateCharacter(avatarTemplate);
        // The generated colours are replaced with exactly two: entries 0 and 1 of the avatar
        // template's colours.
        avatarData.customColors.Clear();
        avatarData.customColors.Add(ColorData.FromColor((avatarTemplate.colours).Get(0)));
        avatarData.customColors.Add(ColorData.FromColor((avatarTemplate.colours).Get(1)));
        avatar.Init(avatarData);
        StartCoroutine(avatar.LoadModel());

        SetupActionButtons(button.GetComponent<FactionButton>());
    }

    private void SetupActionButtons(FactionButton factionButton)
    {
        // Example: if the Reikland flag is set in unlockedWarbands and Reikland is selected, the
        // AND is non-zero, so Select is shown and Buy is hidden. An unowned faction shows Buy
        // instead.
        if ((unlockedWarbands & factionButton.warbandType) != 0)
        {
            selectButton.gameObject.SetActive(true);
            buyButton.gameObject.SetActive(false);

            if (inTutorial)
            {
                Animator anim = selectButton.GetComponent<Animator>();
                if (anim)
                {
                    anim.SetTrigger("Flash");
                }
            }
        }
        else
        {
            selectButton.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(true);
        }
    }

    public void CreateWarband()
    {
        string warbandType = WarbandTemplate.GetWarbandStringFromType(selectedWarband);
        // Nothing else happens unless the game controller reports that the warband was created.
        if (GameController.Instance.CreateNewWarband(warbandType))
        {
            Metrics.TutorialProgress("confirmWarband");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("warbandType", selectedWarband.ToString());
            Metrics.CustomEvent("warbandCreated", parameters);

            PlayerData player = GameController.GetPlayerData();
            // The first time a warband type is created, its tutorial starts and the type is
            // recorded, so the intro runs once per type.
            if (!player.warbandTutorialCompleted.Contains(warbandType))
            {
                TutorialManager.Instance.StartTutorial(true);
                TutorialManager.CompleteSection("intro");
                player.warbandTutorialCompleted.Add(warbandType);
            }
            TutorialManager.CompleteSection("faction");
            // If the tutorial does not take over navigation, the menu history is cleared and the
            // warband screen is loaded.
            if (!TutorialManager.Continue())
            {
                MenuSystem.ClearMenuStack();
                MenuSystem.LoadMenuScreen("warband", true);
            }
        }
    }

    public void BuyWarband()
    {
        // Buy is hidden while the purchase panel is open; Refresh, passed as its callback, decides
        // what to show afterwards.
        buyButton.gameObject.SetActive(false);
        purchasePanel.Show(selectedWarband, Refresh);
    }

    private void Refresh()
    {
        resourcePanel.SendMessage("Hide");
        // Re-reads the unlocked flags from local player data rather than the server, then
        // re-evaluates the buttons for the faction still selected.
        unlockedWarbands = PlayerData.GetWarbands();
        SetupActionButtons(selectedButton.GetComponent<FactionButton>());
    }
}

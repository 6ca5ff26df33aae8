/*
 * Runs the recruitment screen: candidate characters stand on diorama avatars, the player steps
 * between them, and buys the selected one for gold or, for hired swords, for fate spent through a
 * server call. Candidates are kept in warband.hires and copied into generatedCharacters, whose
 * entry i is shown by avatars[i]. A purchase goes from AddNewCharacter to a confirm dialog, then
 * to PurchaseResult or PurchaseFateResult, then to PlayHireEffect and Refresh, which moves the
 * selection on or regenerates the pool once every candidate is hired. When a fade canvas exists on
 * Init, a two-step tutorial runs alongside, driven by the number of hires made here.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
public class HirePanel : MenuPanel
{
    /// <summary>
    /// Static screen state, reset to false by Refresh and Back; no code in this class sets it true.
    /// </summary>
    public static bool active = false;
    /// <summary>
    /// Target slot for the next hire; -1 means none, in which case the purchase handlers call
    /// AddToWarband instead of assigning character.slot.
    /// </summary>
    public static int slotIndex = -1;

    public GameObject group;
    public WarriorInfoPanel infoPanel;
    public WarriorStatsPanel statsPanel;
    public ResourcePanel resourcePanel;

    public List<Button> selectButtons = new List<Button>();
    public Button hireButton = null;
    public Button nextButton = null;
    public Button previousButton = null;

    public Vector3 cameraOffset;
    public GameObject backButton;
    public CharacterDialog npcDialog;
    public GameObject blocker;

    public AudioSource purchaseSound;
    public GameObject goldIcon;
    public GameObject fateIcon;
    public Color fateTextColour;
    public Color goldTextColour;

    WarbandData warband;
    /// <summary>
    /// Candidates in display order; entry i is shown by avatars[i]. Hired entries stay here after
    /// warband.hires drops them, so this index mapping holds until the pool is regenerated.
    /// </summary>
    List<CharacterData> generatedCharacters = new List<CharacterData>();
    List<Avatar> avatars;
    ToggleButton selectedButton = null;
    CharacterData selectedCharacter = null;
    DioramaCamera dioramaCamera = null;
    Avatar currentAvatar = null;
    /// <summary>
    /// Hires completed on this screen, counted after each PlayHireEffect; CheckHiredCount and the
    /// back-button unlock read it.
    /// </summary>
    int hiredCount = 0;
    bool inTutorial = false;
    WarbandTemplateData warbandTemplate;
    WarriorTemplateData selectedTemplate;
    /// <summary>
    /// True for the length of PlayHireEffect so Update does not switch the hire button back on
    /// during the hire animation.
    /// </summary>
    bool purchasing = false;

    /// <summary>
    /// Kept hidden until SelectCharacter first activates it with a character to show.
    /// </summary>
    void Awake()
    {
        statsPanel.gameObject.SetActive(false);
    }

    public override void Init()
    {
        base.Init();

        blocker.SetActive(false);
        // The tutorial only starts when a FadeCanvas-tagged object exists; StartTutorial destroys
        // that object once the fade-out time has passed.
        GameObject canvas = GameObject.FindGameObjectWithTag("FadeCanvas");
        if (canvas != null)
        {
            FadeAnim fadeAnim = canvas.GetComponent<FadeAnim>();
            fadeAnim.FadeCanvas(1.0f, 0.0f, fadeAnim.outDuration);
            StartCoroutine(StartTutorial(canvas, fadeAnim.outDuration));
        }

        GameObject diorama = GameObject.FindWithTag("DioramaCamera");
        if (diorama)
        {
            dioramaCamera = diorama.GetComponent<DioramaCamera>();
        }

        avatars = DioramaCamera.FindAvatars();

        // Loads the save when no warband is active yet, before warband and its template are read
        // below.
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }

        warband = GameController.GetActiveWarband();
        warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(warband.type);

        // Button i is bound to HireType value i, so the list order must follow the enum order.
        for (int i = 0; i < selectButtons.Count; i++)
        {
            SetupSelectButton(selectButtons[i], (HireType)i);
        }

        // A pool is generated only when the warband has none, so candidates already stored in
        // warband.hires are shown again.
        if (warband.hires.Count == 0)
        {
            GenerateCharacters(warband);
        }

        if (previousButton != null)
        {
            previousButton.interactable = false;
        }

        if (nextButton != null)
        {
            nextButton.interactable = (warband.hires.Count > 1);
        }

        for (int i = 0; i < warband.hires.Count; i++)
        {
            generatedCharacters.Add(warband.hires[i]);
        }

        SetupAvatars();

        // Only the first select button is usable, and SelectButton picks the first candidate
        // whatever button or type it receives.
        selectButtons[1].interactable = false;
        selectButtons[2].interactable = false;
        SelectButton(selectButtons[0], HireType.Warrior);
        statsPanel.gameObject.SendMessage("Show");

        if (resourcePanel != null)
        {
            resourcePanel.gameObject.SendMessage("Show");
        }

        if (hireButton != null)
        {
            hireButton.gameObject.SendMessage("Show");
            // Starts disabled; Update turns it on in the first frame the diorama camera is not
            // animating.
            hireButton.interactable = false;
        }

        if (generatedCharacters.Find(x => x.type == WarriorType.HiredSword) != null)
        {
            HintManager.ShowHint("hiredsword");
        }
    }

    /// <summary>
    /// Tutorial step one: locks the back button, waits out the fade, then shows the NPC dialog with
    /// the warband's gold behind the blocker, which is lifted when the dialog is dismissed. Setting
    /// inTutorial here is what lets CheckHiredCount and PlayHireEffect act on later hires.
    /// </summary>
    IEnumerator StartTutorial(GameObject obj, float duration)
    {
        backButton.GetComponent<Button>().interactable = false;
        inTutorial = true;
        yield return new WaitForSeconds(duration);
        Destroy(obj);
        blocker.SetActive(true);
        npcDialog.Show(
            TutorialManager.GetNPCData(warband.type),
            Localisation.GetString(
                "t.tutorial.npctext.hire.a", 
                new Dictionary<string, object>() { { "gold", warband.gold.ToString() } }
            ),
            0, 0, 
            () =>
            {
                Metrics.TutorialProgress("dismissHireAgent1");
                InstructionText.ShowInstruction("t.tutorial.text.hire.a");
                blocker.SetActive(false);
            }
        );
    }

    /// <summary>
    /// Tutorial step two, started after the second hire: blocks input for a second, shows the
    /// second NPC dialog, and on dismissal unlocks and flashes the back button.
    /// </summary>
    IEnumerator ContinueTutorial()
    {
        blocker.SetActive(true);
        InstructionText.Remove();
        yield return new WaitForSeconds(1.0f);
        npcDialog.Show(
            TutorialManager.GetNPCData(warband.type),
            Localisation.GetString("t.tutorial.npctext.hire.b"),
            0, 0, 
            () =>
            {
                Metrics.TutorialProgress("dismissHireAgent2");
                InstructionText.ShowInstruction("t.tutorial.text.hire.b");
                blocker.SetActive(false);
                backButton.GetComponent<Button>().interactable = true;
                Animator anim = backButton.GetComponent<Animator>();
                anim.SetTrigger("Flash");
            }
        );
    }

    void CheckHiredCount()
    {
        // A single hire logs "hiredOne"; the second logs "hiredTwo" and moves the tutorial on.
        if (inTutorial && hiredCount == 1)
        {
            Metrics.TutorialProgress("hiredOne");
        }
        else if (inTutorial && hiredCount == 2)
        {
            Metrics.TutorialProgress("hiredTwo");
        }

        // Only the second hire continues the tutorial; third and later hires log nothing and start
        // nothing.
        if (inTutorial && hiredCount == 2)
        {
            StartCoroutine(ContinueTutorial());
        }
    }

    /// <summary>
    /// Called after each hire's effect: clears the static slot state and moves the selection to
    /// another remaining candidate, or builds a fresh pool once warband.hires is empty.
    /// </summary>
    void Refresh()
    {
        active = false;
        slotIndex = -1;
        if (warband.hires.Count == 0)
        {
            generatedCharacters.Clear();
            // All candidates are hired, so a new pool is written into warband.hires, copied, and
            // bound to the avatars again, starting from the first.
            GenerateCharacters(warband);

            if (previousButton != null)
            {
                previousButton.interactable = false;
            }

            if (nextButton != null)
            {
                nextButton.interactable = true;
            }

            for (int i = 0; i < warband.hires.Count; i++)
            {
                generatedCharacters.Add(warband.hires[i]);
            }

            SetupAvatars();
            SelectCharacter(generatedCharacters[0]);
        }
        else
        {
            // The avatar and its neighbour are looked up by the hired character's data before that
            // avatar is cleared; the right-hand neighbour is preferred and the left one used when
            // the hired character was rightmost.
            Avatar avatar = avatars.Find(x => x.GetData() == selectedCharacter);
            CharacterData next = FindNext(selectedCharacter);
            if (next == null)
            {
                next = FindPrevious(selectedCharacter);
            }

            if (avatar)
            {
                avatar.Clear();
                avatar.AllowDrag = false;
            }

            SelectCharacter(next);
        }
    }

    /// <summary>
    /// Replaces data.hires with a random pool of four or more candidates, drawn with repeats
    /// possible from the hireable ordinary and hired-sword templates of the warband's type.
    /// </summary>
    public static void GenerateCharacters(WarbandData data)
    {
        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(data.type);

        // Generate the pool of warriors to randomly select from
        List<string> warriors = new List<string>();
        List<string> hired = new List<string>();
        for (int i = 0; i < warbandTemplate.templates.Count; i++)
        {
            WarriorTemplateData template = warbandTemplate.templates[i];
            if (template.canHire)
            {
                warriors.Add(template.id);
            }
        }

        // Generate the pool of hired warriors to randomly select from
        for (int i = 0; i < warbandTemplate.hiredTemplates.Count; i++)
        {
            WarriorTemplateData template = warbandTemplate.hiredTemplates[i];
            if (template.canHire)
            {
                hired.Add(template.id);
            }
        }

        // Generate which warriors to make available for hire
        data.hires.Clear();
        int maxCount = 4;
        int generatedCount = 0;
        // One hired sword per character past three: 5 characters give 2 hired swords then 2
        // ordinary warriors, 3 or fewer give 4 ordinary warriors, and 8 give 5 hired swords and no
        // ordinary ones.
        int hiredCount = Mathf.Max(0, data.GetCharacterCount() - 3);
        for (int i = 0; i < hiredCount; i++)
        {
            int index = GameController.GetRNG().Range(0, hired.Count);
            data.hires.Add(warbandTemplate.GenerateCharacter(hired[index]));
            generatedCount++;
        }

        for (int i = generatedCount; i < maxCount; i++)
        {
            int index = GameController.GetRNG().Range(0, warriors.Count);
            data.hires.Add(warbandTemplate.GenerateCharacter(warriors[index]));
        }
    }

    void SetupSelectButton(Button button, HireType type)
    {
        // The delegate captures this call's button and type, so each listener keeps its own pair.
        button.onClick.AddListener(delegate ()
        {
            SelectButton(button, type);
        });
    }

    public void SelectButton(Button button, HireType type)
    {
        SelectCharacter(generatedCharacters[0]);
    }

    /// <summary>
    /// Shows one candidate: moves the camera to its avatar, fills the stats and info panels, sets
    /// next and previous availability and writes the price on the hire button. data must be in
    /// generatedCharacters, since its index there picks the avatar.
    /// </summary>
    public void SelectCharacter(CharacterData data)
    {
        int index = generatedCharacters.IndexOf(data);

        InstructionText.HideAll();

        if (currentAvatar)
        {
            currentAvatar.AllowDrag = false;
        }

        currentAvatar = avatars[index];
        dioramaCamera.SetPositionLookAt(currentAvatar.target.position, currentAvatar.transform.position + cameraOffset, 0.0f);
        currentAvatar.AllowDrag = true;
        statsPanel.gameObject.SetActive(true);
        statsPanel.Init(data, data.items);
        infoPanel.Init(data);

        selectedCharacter = data;
        selectedTemplate = warbandTemplate.GetWarriorTemplate(data.template);

        nextButton.interactable = (FindNext(selectedCharacter) != null);
        previousButton.interactable = (FindPrevious(selectedCharacter) != null);

        if (hireButton != null)
        {
            Text hireText = hireButton.GetComponentInChildren<Text>();
            // Hired swords cost fate, growing with the living hired swords of the same template
            // already in the warband: fateCost 10 with one such gives 20. Others cost gold times
            // the current character count: cost 30 with 5 characters gives 150.
            int cost = 0;

            if (selectedTemplate.type == WarriorType.HiredSword)
            {
                List<CharacterData> hired = warband.characters.FindAll(x => !x.dead && x.type == WarriorType.HiredSword && 
                    x.template == selectedCharacter.template);

                cost = selectedTemplate.fateCost * (hired.Count + 1);
            }
            else
            {
                // Factor in currencies required to purchase a new warrior
                cost = selectedTemplate.cost * warband.GetCharacterCount();
            }

            // Icon and text colour follow the currency: fate for hired swords, gold otherwise.
            goldIcon.SetActive(selectedTemplate.type != WarriorType.HiredSword);
            fateIcon.SetActive(selectedTemplate.type == WarriorType.HiredSword);
            hireText.color = (selectedTemplate.type == WarriorType.HiredSword) ? fateTextColour : goldTextColour;
            hireText.text = Localisation.GetString("t.hire.label.hire", new Dictionary<string, object>() { { "cost", cost } });
        }

        if (resourcePanel)
        {
            // Gold is always shown; fate is added only for a hired sword.
            resourcePanel.Reset();
            resourcePanel.DisplayGold(warband.gold);
            if (selectedTemplate.type == WarriorType.HiredSword)
            {
                resourcePanel.DisplayFate(PlayerData.GetFate());
            }
        }
    }

    /// <summary>
    /// Empties and locks every avatar, then binds candidate i to avatar i, so there must be at
    /// least as many avatars as candidates. Models load afterwards in a coroutine.
    /// </summary>
    void SetupAvatars()
    {
        for (int i = 0; i < avatars.Count; i++)
        {
            avatars[i].Clear();
            avatars[i].AllowDrag = false;
        }

        for (int i = 0; i < generatedCharacters.Count; i++)
        {
            avatars[i].Init(generatedCharacters[i]);
        }

        StartCoroutine(LoadAvatarModels());
    }

    /// <summary>
    /// Loads one model at a time in candidate order, waiting for each LoadModel before starting the
    /// next.
    /// </summary>
    IEnumerator LoadAvatarModels()
    {
        for (int i = 0; i < generatedCharacters.Count; i++)
        {
            yield return avatars[i].LoadModel();
        }
    }

    /// <summary>
    /// Asks to confirm the selected candidate's price, or reports no space once the warband has
    /// reached its template's warrior limit; with no selection nothing happens. The result handlers
    /// compute the price again rather than receiving it.
    /// </summary>
    public void AddNewCharacter()
    {
        if (selectedCharacter != null)
        {
            int count = warband.GetCharacterCount();
            if (count < warbandTemplate.warriorLimit)
            {
                if (selectedTemplate.type == WarriorType.HiredSword)
                {
                    List<CharacterData> hired = warband.characters.FindAll(x => !x.dead && x.type == WarriorType.HiredSword &&
                        x.template == selectedCharacter.template);
                    int cost = selectedTemplate.fateCost * (hired.Count + 1);

                    DialogBox.ShowDialog(
                        Localisation.GetString("t.dialog.title.info"),
                        Localisation.GetString(
                            "t.hire.dialog.hirefate",
                            new Dictionary<string, object>() { { "character", selectedCharacter.name },
                                                               { "cost", cost } }),
                        DialogType.OkCancel,
                        PurchaseFateResult);
                }
                else
                {
                    int cost = selectedTemplate.cost * count;

                    DialogBox.ShowDialog(
                        Localisation.GetString("t.dialog.title.info"),
                        Localisation.GetString(
                            "t.hire.dialog.hire",
                            new Dictionary<string, object>() { { "character", selectedCharacter.name },
                                                               { "cost", cost } }),
                        DialogType.OkCancel,
                        PurchaseResult);
                }
            }
            else
            {
                DialogBox.ShowDialog(
                    Localisation.GetString("t.dialog.title.error"),
                    Localisation.GetString("t.hire.dialog.nospace"), 
                    DialogType.Close, 
                    null);
            }
        }
    }

    /// <summary>
    /// On Ok, recomputes the fate price and spends it through the server; the character is added
    /// only in the success callback, so a failed or refused spend changes nothing here.
    /// </summary>
    void PurchaseFateResult(DialogResult result)
    {
        if (result == DialogResult.Ok)
        {
            List<CharacterData> hired = warband.characters.FindAll(x => !x.dead && x.type == WarriorType.HiredSword &&
                x.template == selectedCharacter.template);
            int cost = selectedTemplate.fateCost * (hired.Count + 1);

            SpendFate(cost, 
                delegate (bool success)
                {
                    purchaseSound.Play();
                    CharacterData character = warband.AddCharacter(selectedCharacter);
                    // With a target slot set, the new character takes that slot; otherwise
                    // AddToWarband places it.
                    if (slotIndex != -1)
                    {
                        character.slot = slotIndex;
                    }
                    else
                    {
                        warband.AddToWarband(character);
                    }

                    // Dropped from hires so Refresh can tell when the pool is used up;
                    // generatedCharacters still holds it to keep avatar indices aligned.
                    warband.hires.Remove(selectedCharacter);

                    StartCoroutine(PlayHireEffect());
                });
        }
    }

    /// <summary>
    /// On Ok, charges gold at the price for the current character count and adds the character, or
    /// shows a not-enough-gold dialog and leaves the warband unchanged.
    /// </summary>
    void PurchaseResult(DialogResult result)
    {
        if (result == DialogResult.Ok)
        {
            int cost = selectedTemplate.cost * warband.GetCharacterCount();

            if (warband.gold >= cost)
            {
                warband.gold -= cost;
                purchaseSound.Play();

                Metrics.GoldSpent(cost, GoldType.Warrior);

                CharacterData character = warband.AddCharacter(selectedCharacter);
                if (slotIndex != -1)
                {
                    character.slot = slotIndex;
                }
                else
                {
                    warband.AddToWarband(character);
                }

                warband.hires.Remove(selectedCharacter);

                StartCoroutine(PlayHireEffect());
            }
            else
            {
                DialogBox.ShowDialog(
                    Localisation.GetString("t.dialog.title.error"),
                    Localisation.GetString("t.hire.dialog.nogold"), 
                    DialogType.Close, 
                    null);
            }
        }
    }

    /// <summary>
    /// Plays the hire: victory animation, achievements, and a three-second pause with stats hidden
    /// and navigation, hire and back buttons locked, then Refresh, tutorial and hint checks.
    /// </summary>
    IEnumerator PlayHireEffect()
    {
        purchasing = true;
        Avatar currentAvatar = avatars.Find(x => x.GetData() == selectedCharacter);
        // The type is read now because Refresh below replaces selectedCharacter.
        WarriorType type = selectedCharacter.type;
        if (currentAvatar)
        {
            currentAvatar.Victory();
        }

        AchievementManager.IncrementAchievement("recruiter");
        AchievementManager.CheckWarbandAchievements();

        statsPanel.gameObject.SendMessage("Hide");
        hireButton.interactable = false;
        backButton.GetComponent<Button>().interactable = false;
        nextButton.interactable = false;
        previousButton.interactable = false;

        yield return new WaitForSeconds(3.0f);
        statsPanel.gameObject.SendMessage("Show");

        Refresh();

        // Counted after Refresh so CheckHiredCount sees the total including this hire.
        hiredCount++;
        CheckHiredCount();

        // Hints key off the new warband size: 4 characters show the recruit cost hint, 5 the
        // warband limit hint.
        int newCount = warband.GetCharacterCount();
        if (newCount == 4)
        {
            HintManager.ShowHint("recruitcost");
        }
        else if (newCount == 5)
        {
            HintManager.ShowHint("warbandlimit");
        }

        if (type == WarriorType.HiredSword)
        {
            HintManager.ShowHint("hiredswordfunction");
        }

        purchasing = false;

        // During the tutorial the back button stays locked until ContinueTutorial releases it
        // after the second hire.
        if (!inTutorial || hiredCount > 2)
        {
            backButton.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Returns the data of the nearest avatar to the right of current's avatar that holds data,
    /// skipping empty ones, or null when none does.
    /// </summary>
    CharacterData FindNext(CharacterData current)
    {
        Avatar avatar = avatars.Find(x => x.GetData() == current);
        int startIndex = avatars.IndexOf(avatar);
        for (int i = startIndex; i < avatars.Count; i++)
        {
            if (avatars[i].GetData() != null && i > startIndex)
            {
                return avatars[i].GetData();    // return the next one we found
            }
        }

        return null;    // couldn't find anything to the right
    }

    /// <summary>
    /// Mirror of FindNext, scanning left from current's avatar.
    /// </summary>
    CharacterData FindPrevious(CharacterData current)
    {
        Avatar avatar = avatars.Find(x => x.GetData() == current);
        int startIndex = avatars.IndexOf(avatar);
        for (int i = startIndex; i >= 0; i--)
        {
            if (avatars[i].GetData() != null && i < startIndex)
            {
                return avatars[i].GetData();    // return the next one we found
            }
        }

        return null;    // couldn't find anything to the left
    }

    public void NextCharacter()
    {
        // Ignored while the camera is still moving, so a new selection does not begin
        // mid-transition.
        if (dioramaCamera.Animating)
        {
            return;
        }

        CharacterData next = FindNext(selectedCharacter);
        if (next != null)
        {
            SelectCharacter(next);
        }
    }

    public void PreviousCharacter()
    {
        if (dioramaCamera.Animating)
        {
            return;
        }

        CharacterData previous = FindPrevious(selectedCharacter);
        if (previous != null)
        {
            SelectCharacter(previous);
        }
    }

    /// <summary>
    /// Leaves the screen: clears the static slot state, resets the camera, marks the hire tutorial
    /// section complete, and goes to the previous screen unless TutorialManager.Continue returns
    /// true.
    /// </summary>
    public void Back()
    {
        active = false;
        slotIndex = -1;
        dioramaCamera.ResetTransform();
        InstructionText.Remove();
        TutorialManager.CompleteSection("hire");
        if (inTutorial)
        {
            Metrics.TutorialProgress("hireExit");
        }

        if (!TutorialManager.Continue())
        {
            MenuSystem.PreviousScreen();
        }
    }

    /// <summary>
    /// Keeps the hire button off while the diorama camera animates and on otherwise, except during
    /// a purchase, when PlayHireEffect controls it; with no diorama camera the button is left as it
    /// is.
    /// </summary>
    void Update()
    {
        if (!purchasing)
        {
            if (dioramaCamera && dioramaCamera.Animating && hireButton.interactable)
            {
                hireButton.interactable = false;
            }

            if (dioramaCamera && !dioramaCamera.Animating && !hireButton.interactable)
            {
                hireButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Shows a wait overlay while the server spends amount fate; the callback runs, with true, only
    /// on success, after a fateSpent metric is logged.
    /// </summary>
    void SpendFate(int amount, UnityAction<bool> callback)
    {
        MordheimApi api = MordheimApi.Create();
        WaitCanvas.Show();
        api.SpendFate(amount,
            delegate (ApiError err)
            {
                WaitCanvas.Hide();

                // On failure the callback is not called: a 400 opens the fate purchase panel and
                // other errors go to ReportError.
                if (err != null)
                {
                    if (err.code == 400)  // HTTP Status Code 'Bad Request' (basically 'not enough fate')
                    {
                        IAPPanel.ShowDialog(GameProductType.Fate);
                    }
                    else
                    {
                        ReportError(err);
                    }
                }
                else
                {
                    Metrics.CustomEvent("fateSpent", new Dictionary<string, object>()
                        {
                            { "spendType", "HiredSword" },
                            { "fatePayload", selectedTemplate.type },
                            { "fateAmount", amount }
                        });

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
            });
    }

    /// <summary>
    /// Maps an API error code to a localised message and shows it in a close-only error dialog.
    /// </summary>
    void ReportError(ApiError err)
    {
        string message;
        switch (err.code)
        {
            case 401:   // HTTP Status Code 'Unauthorized' (error during OAuth)
                message = Localisation.GetString("t.fate.dialog.auth");
                break;

            case -1001:  // timeout
                message = Localisation.GetString("t.fate.dialog.noconnection");
                break;

            // Any other code gets the generic server error message.
            default:
                message = Localisation.GetString("t.fate.dialog.servererror");
                break;
        }

        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), message, DialogType.Close, null);
    }
}

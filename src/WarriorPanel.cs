/*
 * Drives the warrior detail screen: one living warrior of the active warband is shown at a time
 * over the diorama, with at most one sub-panel (loadout, customise, skills or injury) open
 * according to the current state. EnterState runs ExitState for the old state first, so panels
 * close and open in pairs. RefreshState reloads the open panel when the warrior is switched. When
 * a fade canvas exists at Init, an equip tutorial runs whose steps 0 to 6 advance through opening
 * the loadout, arming everyone and switching warrior.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

public class WarriorPanel : MenuPanel
{
    public Avatar CurrentAvatar
    {
        get
        {
            return this.currentAvatar;
        }
    }

    /// <summary>
    /// The warrior currently on screen; every sub-panel Init and Refresh receives this value, and
    /// OnDialogResult dismisses it.
    /// </summary>
    [ReadOnly]
    public CharacterData character;

    public GameObject optionsPanel;
    public WarriorInfoPanel infoPanel;
    public WarriorStatsPanel statsPanel;
    public LoadoutPanel loadoutPanel;
    public CustomisePanel customisePanel;
    public SkillsPanel skillsPanel;
    public InjuryPanel injuryPanel;
    public ResourcePanel resourcePanel;
    public ItemInfoPanel itemInfoPanel;
    public SkillInfoPanel skillInfoPanel;
    public MenuButton backButton;
    public Button nextButton;
    public Button previousButton;
    /// <summary>
    /// Added to the avatar's position to place the diorama camera in SetupCharacter, together with
    /// zoom.
    /// </summary>
    public Vector3 cameraOffset;
    public float zoom;

    public GameObject equipButton;
    public GameObject skillsButton;

    public CharacterDialog npcDialog;
    public GameObject blocker;

    /// <summary>
    /// Set by StartTutorial. While it is true, Back in the base state acts only at step 6, and
    /// CheckEquip and the warrior switches advance the sequence.
    /// </summary>
    public bool inTutorial;

    public int TutorialSeqence
    {
        get { return this.sequence; }
    }

    /// <summary>
    /// Living warriors in roster order. Next and previous move through this list, so dead warriors
    /// are never shown.
    /// </summary>
    private List<CharacterData> availableCharacters = new List<CharacterData>();
    /// <summary>
    /// Read by ExitState, RefreshState and Back; changed only at the end of EnterState.
    /// </summary>
    private InfoState state;
    private WarbandData warband;
    private DioramaCamera dioramaCamera;
    private List<Avatar> avatars;
    private Avatar currentAvatar;
    /// <summary>
    /// Tutorial step, from 0 to 6, capped by AdvanceTutorialSequence.
    /// </summary>
    private int sequence;

    public override void Init()
    {
        // The blocker stays off until EndTutorial raises it while the NPC dialog is open.
        this.blocker.SetActive(false);

        GameObject dioramaCameraObj = GameObject.FindWithTag("DioramaCamera");
        if (dioramaCameraObj)
        {
            this.dioramaCamera = dioramaCameraObj.GetComponent<DioramaCamera>();
        }

        avatars = DioramaCamera.FindAvatars();
        for (int i = 0; i < avatars.Count; ++i)
        {
            Avatar avatar = avatars[i];
            // All avatars start non-draggable; SetupCharacter enables dragging only on the shown
            // warrior's avatar.
            avatar.AllowDrag = false;
        }

        // When there is no active warband, the save is loaded first, because everything below
        // reads the warband.
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }
        warband = GameController.GetActiveWarband();
        // Entering Base runs ExitState for whatever state was held before, then shows the options
        // panel.
        EnterState(InfoState.Base);
        this.optionsPanel.gameObject.SetActive(true);

        // Sub-panels start inactive and are activated by EnterState when needed; in the base state
        // only the stats panel is shown.
        this.loadoutPanel.gameObject.SetActive(false);
        this.customisePanel.gameObject.SetActive(false);
        this.skillsPanel.gameObject.SetActive(false);
        this.injuryPanel.gameObject.SetActive(false);
        this.itemInfoPanel.gameObject.SetActive(false);
        this.skillInfoPanel.gameObject.SetActive(false);
        this.resourcePanel.gameObject.SetActive(false);
        this.statsPanel.gameObject.SetActive(true);
        this.statsPanel.gameObject.SendMessage("Show");

        for (int i = 0; i < warband.characters.Count; i++)
        {
            if (!warband.characters[i].dead)
            {
                availableCharacters.Add(warband.characters[i]);
            }
        }

        // A warrior chosen elsewhere in the menu is shown first; otherwise the first living
        // warrior is shown.
        character = MenuSystem.SelectedCharacter;
        if(character == null)
        {
            character = availableCharacters[0];
        }

        // With three living warriors and the second one shown, index 1 enables both buttons; with
        // the first shown, only next is enabled.
        int charIndex = availableCharacters.IndexOf(character);

        if (this.nextButton != null)
        {
            this.nextButton.interactable = charIndex < this.availableCharacters.Count - 1;
        }

        if (this.previousButton != null)
        {
            this.previousButton.interactable = charIndex > 0;
        }

        SetupCharacter();

        // The fade canvas starts the equip tutorial: the screen fades out over the canvas's out
        // duration, and StartTutorial continues once that time has passed.
        GameObject fadeCanvas = GameObject.FindGameObjectWithTag("FadeCanvas");
        if (fadeCanvas != null)
        {
            FadeAnim fade = fadeCanvas.GetComponent<FadeAnim>();
            fade.FadeCanvas(1.0f, 0.0f, fade.outDuration);
            StartCoroutine(StartTutorial(fadeCanvas, fade.outDuration));
        }

        // Runs whether or not the equip tutorial started, and acts only when the skill tutorial
        // flag is set.
        StartSkillTutorial();
    }

    /// <summary>
    /// Locks the screen for the tutorial by disabling Back and every options button. After the
    /// fade, only the equip button is re-enabled and flashed. Back returns at step 3.
    /// </summary>
    IEnumerator StartTutorial(GameObject fadeCanvas, float duration)
    {
        this.inTutorial = true;
        this.backButton.gameObject.SetActive(false);

        Button[] buttons = this.optionsPanel.GetComponentsInChildren<Button>();
        for(int i=0;i<buttons.Length;++i)
        {
            buttons[i].interactable = false;
        }

        // Add some daggers to the inventory so the player can equip them
        for (int i = 0; i < 3; i++)
        {
            warband.AddItem("human_dagger_4");
        }

        yield return new WaitForSeconds(duration);
        // The fade canvas is destroyed only after its fade duration has passed, so it is not
        // removed mid-fade.
        Destroy(fadeCanvas);

        Button button = this.equipButton.GetComponent<Button>();
        button.interactable = true;
        Animator buttonAnimator = this.equipButton.GetComponent<Animator>();
        buttonAnimator.SetTrigger("Flash");

        InstructionText.ShowInstruction("t.tutorial.text.equip.a");
    }

    public void AdvanceTutorialSequence()
    {
        // Each call moves one step forward and swaps the instruction text. The step stops at 6, so
        // later calls re-show the last instruction. Step 3 also brings back the back button, so
        // the player can leave the loadout again.
        this.sequence = Mathf.Min(this.sequence + 1, 6);

        switch (this.sequence)
        {
            case 1:
                InstructionText.Remove();
                InstructionText.ShowInstruction("t.tutorial.text.equip.b");
                break;
            case 2:
                InstructionText.Remove();
                InstructionText.ShowInstruction("t.tutorial.text.equip.c");
                break;
            case 3:
                InstructionText.Remove();
                this.backButton.gameObject.SetActive(true);
                InstructionText.ShowInstruction("t.tutorial.text.equip.d");
                break;
            case 4:
                InstructionText.Remove();
                InstructionText.ShowInstruction("t.tutorial.text.equip.e");
                break;
            case 5:
                InstructionText.Remove();
                InstructionText.ShowInstruction("t.tutorial.text.equip.f");
                break;
            case 6:
                InstructionText.Remove();
                InstructionText.ShowInstruction("t.tutorial.text.equip.g");
                break;
        }
    }

    /// <summary>
    /// The blocker stops further input while the NPC dialog is open. Closing the dialog records the
    /// metric, marks the warband section complete and hands control back to the tutorial manager.
    /// </summary>
    private void EndTutorial()
    {
        this.blocker.SetActive(true);
        InstructionText.Remove();

        this.npcDialog.Show(TutorialManager.GetNPCData(warband.type), Localisation.GetString("t.tutorial.npctext.equip"), 0, 0, () =>
        {
            Metrics.TutorialProgress("dismissEquipAgent2");
            TutorialManager.CompleteSection("warband");
            TutorialManager.Continue();
        });
    }

    /// <summary>
    /// A warrior counts as armed with an item in either hand. Only when every warrior in the
    /// warband, dead ones included, is armed does the tutorial advance, and each such call advances
    /// one step. Outside the tutorial nothing happens.
    /// </summary>
    public void CheckEquip()
    {
        if (this.inTutorial)
        {
            bool allArmed = true;
            for(int i=0; i<warband.characters.Count; ++i)
            {
                CharacterData data = warband.characters[i];

                string left = data.items.GetSlotItem(ItemSlot.LeftHand);
                string right = data.items.GetSlotItem(ItemSlot.RightHand);

                if(string.IsNullOrEmpty(left) && string.IsNullOrEmpty(right))
                {
                    allArmed = false;
                }
            }

            if(allArmed)
            {
                AdvanceTutorialSequence();
            }
        }
    }

    /// <summary>
    /// Highlights the skills button and shows its instruction; the next skill instruction follows
    /// in EnterState when the skills panel opens.
    /// </summary>
    private void StartSkillTutorial()
    {
        if (TutorialManager.GetSkillFlag())
        {
            Button button = this.skillsButton.GetComponent<Button>();
            button.interactable = true;
            Animator buttonAnimator = this.skillsButton.GetComponent<Animator>();
            buttonAnimator.SetTrigger("Flash");

            InstructionText.ShowInstruction("t.tutorial.text.skill.c");
        }
    }

    private void EnterState(InfoState newState)
    {
        // The old state's panels close before the new ones open, and state is assigned last so
        // that ExitState still sees the previous state.
        ExitState();

        switch (newState)
        {
            case InfoState.Base:
                this.optionsPanel.SendMessage("Show");
                break;
            case InfoState.Loadout:
                // Tutorial instructions are hidden while the loadout is open.
                InstructionText.HideAll();

                if(this.inTutorial)
                {
                    Metrics.TutorialProgress("equipSelected");
                }

                this.loadoutPanel.gameObject.SetActive(true);
                this.loadoutPanel.gameObject.SendMessage("Show");
                this.resourcePanel.gameObject.SetActive(true);
                this.resourcePanel.gameObject.SendMessage("Show");
                this.loadoutPanel.Init(this, this.character);
                this.optionsPanel.SendMessage("Hide");
                break;
            case InfoState.Customise:
                // Customise does not use the resource panel; it hides the stats panel instead, and
                // ExitState shows the stats panel again.
                this.customisePanel.gameObject.SetActive(true);
                this.customisePanel.gameObject.SendMessage("Show");
                this.customisePanel.Init(this, this.character);
                this.optionsPanel.SendMessage("Hide");
                this.statsPanel.gameObject.SendMessage("Hide");
                break;
            case InfoState.Skills:
                this.skillsPanel.gameObject.SetActive(true);
                this.skillsPanel.gameObject.SendMessage("Show");
                this.resourcePanel.gameObject.SetActive(true);
                this.resourcePanel.gameObject.SendMessage("Show");
                this.skillsPanel.Init(this, this.character);
                this.optionsPanel.SendMessage("Hide");

                if (TutorialManager.GetSkillFlag())
                {
                    InstructionText.Remove();
                    InstructionText.ShowInstruction("t.tutorial.text.skill.d");
                }
                break;
            case InfoState.Injury:
                this.resourcePanel.gameObject.SetActive(true);
                this.resourcePanel.gameObject.SendMessage("Show");
                this.injuryPanel.gameObject.SetActive(true);
                this.injuryPanel.gameObject.SendMessage("Show");
                this.injuryPanel.Init(this, this.character);
                this.optionsPanel.SendMessage("Hide");
                break;
        }

        this.state = newState;
    }

    /// <summary>
    /// Mirrors EnterState: each state hides what it opened. Loadout and skills also close their
    /// item or skill info popups.
    /// </summary>
    private void ExitState()
    {
        switch (this.state)
        {
            case InfoState.Base:
                break;
            case InfoState.Loadout:
                this.loadoutPanel.gameObject.SendMessage("Hide");
                this.resourcePanel.gameObject.SendMessage("Hide");
                this.itemInfoPanel.Hide();
                break;
            case InfoState.Customise:
                this.customisePanel.gameObject.SendMessage("Hide");
                this.statsPanel.gameObject.SendMessage("Show");
                break;
            case InfoState.Skills:
                this.skillsPanel.gameObject.SendMessage("Hide");
                this.resourcePanel.gameObject.SendMessage("Hide");
                this.skillInfoPanel.Hide();
                break;
            case InfoState.Injury:
                this.injuryPanel.gameObject.SendMessage("Hide");
                this.resourcePanel.gameObject.SendMessage("Hide");
                break;
        }
    }

    /// <summary>
    /// Reloads the open sub-panel with the new character after a warrior switch; the base state has
    /// nothing to reload.
    /// </summary>
    private void RefreshState()
    {
        switch (this.state)
        {
            case InfoState.Base:
                break;
            case InfoState.Loadout:
                loadoutPanel.Refresh(this.character);
                break;
            case InfoState.Customise:
                customisePanel.Refresh(this.character);
                break;
            case InfoState.Skills:
                skillsPanel.Refresh(this.character);
                break;
            case InfoState.Injury:
                injuryPanel.Refresh(this.character);
                break;
        }
    }

    /// <summary>
    /// Points the info and stats panels at character, moves dragging from the previous avatar to
    /// the avatar holding this warrior, and aims the diorama camera at it. If no avatar holds the
    /// warrior, the camera stays put and no avatar can be dragged.
    /// </summary>
    private void SetupCharacter()
    {
        if (this.infoPanel != null)
        {
            this.infoPanel.Init(this.character);
        }

        if(this.statsPanel != null)
        {
            this.statsPanel.Init(this.character, this.character.items);
        }

        // The previous avatar must lose dragging before currentAvatar is replaced, because it
        // cannot be reached afterwards.
        if(currentAvatar)
        {
            currentAvatar.AllowDrag = false;
        }

        this.currentAvatar = avatars.Find(x => x.Contains(this.character));
        if (this.currentAvatar)
        {
            dioramaCamera.SetPositionLookAt(this.currentAvatar.target.position, this.currentAvatar.transform.position + this.cameraOffset, this.zoom);

            this.currentAvatar.AllowDrag = true;
            this.currentAvatar.Default();
        }
    }

    public void Refresh()
    {
        this.infoPanel.Refresh(this.character);
    }

    public void Back()
    {
        // In the base state, the tutorial can be left only at step 6, through EndTutorial. Outside
        // the tutorial, a colour change made in the customise panel is reported before leaving the
        // screen.
        if (this.state == InfoState.Base)
        {
            if (inTutorial)
            {
                if (this.sequence == 6)
                {
                    Metrics.TutorialProgress("equipExit");
                    EndTutorial();
                }
            }
            else
            {
                if(this.customisePanel.colourChanged)
                {
                    Metrics.CustomEvent("warbandUpdated", new Dictionary<string, object>
                        { 
                            {"changeType", "Colour"}
                        });
                }

                this.backButton.Back();
            }
        }
        else if (this.state == InfoState.Loadout && this.loadoutPanel.CanGoBack())
        {
            this.loadoutPanel.Back();
        }
        else
        {
            // Any other state returns to Base. The stats panel is rebuilt because loadout or
            // customise may have changed the warrior's items.
            EnterState(InfoState.Base);

            if (this.statsPanel != null)
            {
                this.statsPanel.Init(character, character.items);
            }
        }
    }

    public void NextCharacter()
    {
        // Moves one place forward in availableCharacters and stays put at the end. At tutorial
        // step 3, any press records the metric and advances the tutorial, whether or not the
        // warrior changed.
        int charIndex = this.availableCharacters.IndexOf(this.character);
        if (charIndex < this.availableCharacters.Count - 1)
        {
            charIndex++;
            this.character = this.availableCharacters[charIndex];
            SetupCharacter();
            RefreshState();
            this.nextButton.interactable = charIndex < this.availableCharacters.Count - 1;
        }

        this.previousButton.interactable = true;

        if(this.inTutorial && TutorialSeqence == 3)
        {
            Metrics.TutorialProgress("nextWarrior");
            AdvanceTutorialSequence();
        }
    }

    public void PreviousCharacter()
    {
        // Mirror of NextCharacter: moves one place back and stays put at the start, then
        // re-enables next.
        int charIndex = this.availableCharacters.IndexOf(this.character);
        if (charIndex > 0)
        {
            charIndex--;
            this.character = this.availableCharacters[charIndex];
            SetupCharacter();
            RefreshState();
            this.previousButton.interactable = charIndex > 0;
        }

        this.nextButton.interactable = true;

        if (this.inTutorial && TutorialSeqence == 3)
        {
            Metrics.TutorialProgress("nextWarrior");
            AdvanceTutorialSequence();
        }
    }

    public void OpenLoadout()
    {
        // Opening the loadout at step 0 is the tutorial's first step.
        if(this.inTutorial && this.sequence == 0)
        {
            AdvanceTutorialSequence();
        }

        EnterState(InfoState.Loadout);
    }

    public void OpenSkills()
    {
        EnterState(InfoState.Skills);
    }

    public void OpenCustomise()
    {
        EnterState(InfoState.Customise);
    }

    public void OpenInjury()
    {
        EnterState(InfoState.Injury);
    }

    /// <summary>
    /// Only asks for confirmation; the removal happens in OnDialogResult when Ok is chosen.
    /// </summary>
    public void FireWarrior()
    {
        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.warn"), Localisation.GetString("t.loadout.dialog.dismiss", new Dictionary<string, object>
            {{"name", character.GetName()}}), DialogType.OkCancel,
            OnDialogResult);
    }

    public void OnDialogResult(DialogResult result)
    {
        // The warrior is removed, the hire pool regenerated and its avatar cleared before the
        // leader check. character still holds the dismissed warrior, so its leader flag can be
        // read after removal.
        if (result == DialogResult.Ok)
        {
            warband.RemoveCharacter(character);

            // Refresh the warriors available for recruitment
            HirePanel.GenerateCharacters(warband);

            // Update the diorama
            if (this.currentAvatar)
            {
                this.currentAvatar.Clear();
            }

            // Promote a new leader if needed
            if (character.leader)
            {
                // When GetNextLeader returns null, no promotion message is shown and the screen
                // goes back at once. Otherwise it goes back after the message is closed.
                CharacterData nextLeader = InjuryResolver.GetNextLeader(warband);
                InjuryResolver.PromoteCharacter(nextLeader);

                if (nextLeader != null)
                {
                    DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.info"), Localisation.GetString("t.results.msg.promotion", new Dictionary<string, object>
                        { { "name", nextLeader.GetName() }}), DialogType.Close, 
                        (x) => {this.backButton.Back();});
                }
                else
                {
                    this.backButton.Back();
                }
            }
            else
            {
                this.backButton.Back();
            }
        }
    }
}

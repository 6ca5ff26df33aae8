/*
 * Lists a fixed number of save slots as instantiated buttons, each labelled with its warband name
 * or an empty label. Load and Delete are enabled only when the selected slot holds data, and New
 * is enabled only when it does not. Selecting calls Toggle on the previously selected button and
 * then on the new one. Delete asks for confirmation, then destroys and rebuilds every slot button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SaveSlotPanel : MenuPanel {

    public GameObject group;    
    public Button loadButton;
    public Button deleteButton;
    public Button newButton;
    public Text statusText;
    public ToggleButton selectedSlotButton = null;
    
    /// <summary>
    /// Stays INVALID_INDEX until a slot with data is selected; LoadSlot and DeleteSlot do nothing
    /// while it is.
    /// </summary>
    private int selectedSlot = GameController.INVALID_INDEX;
    List<GameObject> slotButtons = new List<GameObject>();

    public override void Init()
    {
        base.Init();

        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }
        PlayerData playerData = GameController.GetPlayerData();
        for (int i = 0; i < SaveData.MAX_SAVE_SLOTS; i++)
        {
            slotButtons.Add(AddSaveSlotButton(group, i));
        }
        ShowButtons(false);
        if (newButton != null)
        {
            newButton.interactable = false;
        }
        if (playerData.activeSlot != GameController.INVALID_INDEX)
        {
            // Preselects the save slot the player last used.
            SlotSelected(playerData.activeSlot);
        }
        if(statusText != null)
        {
            statusText.gameObject.SetActive(false);
        }
    }

    void ShowButtons(bool value)
    {
        if (loadButton != null)
        {
            loadButton.interactable = value;
        }
        if (deleteButton != null)
        {
            deleteButton.interactable = value;
        }
        if (newButton != null)
        {
            // New is always the inverse of Load and Delete.
            newButton.interactable = !value;
        }
    }

    GameObject AddSaveSlotButton(GameObject parent, int slot)
    {
        GameObject buttonObject = (GameObject)Instantiate(Resources.Load("SaveSlotButton"));
        Button button = buttonObject.GetComponent<Button>();

        // The delegate captures this call's slot parameter, so each button selects its own index.
        button.onClick.AddListener(delegate {
            SlotSelected(slot);
        });
        
        Text text = buttonObject.GetComponentInChildren<Text>();
        // A slot whose file exists but fails to load is deleted and shown with the empty label.
        bool exists = SaveData.WarbandDataExists(slot);
        string label = Localisation.GetString("t.load.label.empty");
        if (exists)
        {
            WarbandData data = SaveData.LoadWarbandData(slot);
            if (data != null)
            {
                label = data.name;
            }
            else
            {
                SaveData.DeleteWarbandData(slot);
            }
        }
        if (text != null)
        {
            text.text = label;
        }
        buttonObject.transform.SetParent(parent.transform, false);
        
        return buttonObject;
    }

    void SlotSelected(int slot)
    {
        if (SaveData.WarbandDataExists(slot))
        {
            // Only slots that hold data become selectedSlot.
            selectedSlot = slot;
            ShowButtons(true);
        }
        else
        {
            ShowButtons(false);
        }

        if (selectedSlotButton != null)
        {
            selectedSlotButton.Toggle();
        }
        selectedSlotButton = slotButtons[slot].GetComponent<ToggleButton>();
        selectedSlotButton.Toggle();
    }

    public void LoadSlot()
    {
        if (selectedSlot != GameController.INVALID_INDEX)
        {
            GameController.Instance.LoadWarband(selectedSlot);
            // The stack is cleared so Back cannot return to this panel.
            MenuSystem.ClearMenuStack();
            MenuSystem.LoadMenuScreen("warband", true);
        }
    }

    public void DeleteSlot()
    {
        if (selectedSlot != GameController.INVALID_INDEX)
        {
            DialogBox.ShowDialog(
                Localisation.GetString("t.dialog.title.warn"),
                Localisation.GetString("t.load.dialog.delete", new Dictionary<string, object>() {{ "slot", selectedSlot }}),
                DialogType.OkCancel, DeleteConfirm);
        }
    }

    public void DeleteConfirm(DialogResult result)
    {
        if (result == DialogResult.Ok)
        {
            GameController.Instance.DeleteWarband(selectedSlot);
            Metrics.CustomEvent("warbandDeleted", null);

            // Destroy is deferred to the end of the frame, so the loop sees a steady childCount;
            // the old buttons are still present while the new ones are added.
            for (int i = 0; i < group.transform.childCount; i++)
            {
                Destroy(group.transform.GetChild(i).gameObject);
            }
            slotButtons.Clear();
            for (int i = 0; i < SaveData.MAX_SAVE_SLOTS; i++)
            {
                slotButtons.Add(AddSaveSlotButton(group, i));
            }
            // The old selection's button has just been destroyed.
            selectedSlotButton = null;
            ShowButtons(false);
        }
    }
    
    public void NewWarband()
    {
        // The faction screen opens only when TutorialManager.Continue returns false.
        TutorialManager.Instance.StartTutorial(false);
        if (!TutorialManager.Continue())
        {
            MenuSystem.LoadMenuScreen("faction", true);
        }
    }
}

/*
 * Lists the active warband in a fixed row of slot buttons and lets a slot be replaced with a
 * warrior picked from a WarriorSelectPanel. OpenWarriorSelect opens that picker with this object
 * as its parent, and the picker forwards each button press back to Select here.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarbandSelectPanel : MenuPanel
{
    public WarriorSelectPanel selectPanel;
    public GameObject warbandGroup;

    [HideInInspector]
    public WarriorButton selectedButton;

    private List<WarriorButton> buttons = new List<WarriorButton>();

    void Start()
    {

    }

    public override void Init()
    {
        // Create warrior buttons
        base.Init();
        // One button is made for every one of the MAX_WARBAND_SIZE slots first. The first slots
        // are then filled in roster order, and slots past the roster size stay uninitialised.
        for (int i = 0; i < GameController.MAX_WARBAND_SIZE; i++)
        {
            WarriorButton button = AddCharacterButton(warbandGroup);
            buttons.Add(button);
        }

        // Initialise
        WarbandData warband = GameController.GetActiveWarband();
        int count = 0;
        for (int j = 0; j < warband.characters.Count; j++)
        {
            buttons[count].Init(warband.characters[j]);
            count++;
        }
    }

    WarriorButton AddCharacterButton(GameObject parent)
    {
        // The prefab is loaded from Resources by name on each call and must carry a WarriorButton
        // component.
        GameObject buttonObject = Instantiate((GameObject)Resources.Load("WarriorSelectButton"));
        WarriorButton button = buttonObject.GetComponent<WarriorButton>();
        button.SetMenuPanel(this);
        buttonObject.transform.SetParent(parent.transform, false);
        return button;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void Select(GameObject sender)
    {
        // A pick applies only when the menu system has a selected character, a slot is selected
        // and the picked warrior has no injury. The slot then takes that warrior's data and the
        // picker closes. Pressing an injured warrior is ignored and the picker stays open.
        if (MenuSystem.SelectedCharacter != null)
        {
            CharacterButton button = sender.GetComponent<CharacterButton>();
            if (this.selectedButton != null && button.data.injury <= 0)
            {
                selectedButton.Init(button.data);
                selectPanel.Back();
            }
        }
    }

    public void OpenWarriorSelect()
    {
        if(this.selectPanel != null)
        {
            this.selectPanel.Open(this.gameObject);
        }
    }

    public void WarriorCustomise()
    {
        MenuSystem.LoadMenuScreen("equip", true);
    }
}

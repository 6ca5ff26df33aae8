/*
 * Temporary picker that lists the active warband's living warriors as buttons. Open builds the
 * buttons and remembers the opening panel, Select passes each press on to that panel, and Back
 * hides the picker and destroys the buttons through Cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WarriorSelectPanel : MenuPanel
{
    public GameObject group;

    private GameObject parent;
    private List<GameObject> buttons = new List<GameObject>();

    public override void Select(GameObject sender)
    {
        // Presses are forwarded to the MenuPanel on the opener. Before the first Open, parent is
        // null and presses are ignored.
        if (this.parent != null)
        {
            MenuPanel panel = this.parent.GetComponent<MenuPanel>();
            panel.Select(sender);
        }
    }

    public void Back()
    {
        this.gameObject.SetActive(false);
        Cleanup();
    }

    /// <summary>
    /// Buttons are added on every Open and removed only by Back through Cleanup.
    /// </summary>
    public void Open(GameObject parent)
    {
        this.gameObject.SetActive(true);

        WarbandData warband = GameController.GetActiveWarband();
        for (int i = 0; i < warband.characters.Count; i++)
        {
            AddCharacterButton(warband.characters[i], group);
        }

        this.parent = parent;
    }

    void AddCharacterButton(CharacterData data, GameObject parent)
    {
        // Dead warriors get no button, so they can never be picked.
        if (data.dead)
        {
            return;
        }

        // The prefab is loaded from Resources by name and must carry a CharacterButton component.
        GameObject buttonObject = Instantiate((GameObject)Resources.Load("WarriorButton"));
        CharacterButton button = buttonObject.GetComponent<CharacterButton>();
        button.Init(data);
        button.SetMenuPanel(this);
        buttonObject.transform.SetParent(parent.transform, false);

        this.buttons.Add(buttonObject);
    }

    void Cleanup()
    {
        // Destroy runs at frame end; the list is cleared so a later Cleanup does not visit them
        // again.
        for (int i = 0; i < this.buttons.Count; i++)
        {
            Destroy(this.buttons[i]);
        }
        this.buttons.Clear();
    }
}

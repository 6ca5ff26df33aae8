/*
 * A UI slot for one warband member. Init either shows a character, with its name and the edit and
 * clear buttons, or shows the slot as empty with the add text. Select and Edit act only when the
 * panel given to SetMenuPanel is a WarbandSelectPanel. Select hands an empty slot to that panel so
 * a warrior can be picked. Edit passes a filled slot's character on for customisation.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarriorButton : MonoBehaviour
{
    public Button AddButton;
    public Image Icon;
    public Text AddText;
    public Button EditButton;
    public Button ClearButton;
    public Text nameLabel;
    /// <summary>
    /// Null means the slot is empty; Select acts only then, and Edit only when it is set.
    /// </summary>
    CharacterData data;
    MenuPanel menuPanel;
    

    public void SetMenuPanel(MenuPanel panel)
    {
        menuPanel = panel;
    }

    public void Init(CharacterData data)
    {
        this.data = data;
        if (data != null)
        {
            Icon.enabled = false;
            nameLabel.text = data.GetName();
            nameLabel.gameObject.SetActive(true);
            EditButton.gameObject.SetActive(true);
            ClearButton.gameObject.SetActive(true);
            AddText.gameObject.SetActive(false);
        }
        else
        {
            nameLabel.gameObject.SetActive(false);
            EditButton.gameObject.SetActive(false);
            ClearButton.gameObject.SetActive(false);
            Icon.enabled = false;
            AddText.gameObject.SetActive(true);
        }
    }

    public void Select()
    {
        if(menuPanel != null)
        {
            WarbandSelectPanel pane = menuPanel as WarbandSelectPanel;
            if (pane != null)
            {
                if(data == null)
                {
                    pane.selectedButton = this;
                    pane.OpenWarriorSelect();
                }
            }
        }
    }


    public void Edit()
    {
        if (menuPanel != null)
        {
            WarbandSelectPanel pane = menuPanel as WarbandSelectPanel;
            if (pane != null)
            {
                if (data != null)
                {
                    // The character goes into the static MenuSystem field before WarriorCustomise
                    // is called.
                    MenuSystem.SelectedCharacter = data;
                    pane.WarriorCustomise();
                }
            }
        }
    }

    public void Clear()
    {
        // This resets only this slot's stored data and display; the panel is not told.
        Init(null);
    }

   
}

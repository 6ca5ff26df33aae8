// System Namespaces
using System.Collections.Generic;
using System.Linq;

using Crosstales.BWF;
using Crosstales.BWF.Model;

using UnityEngine;
using UnityEngine.UI;

public class CustomisePanel : MonoBehaviour 
{
    WarriorPanel parent = null;
	CharacterData character;
    
	public InputField nameInput;
	public Text headLabel;
    public ToggleButton colourOneButton;
    public ToggleButton colourTwoButton;

    ToggleButton currentColourButton;
    int currentColourIndex = 0;

    public bool colourChanged = false; 
    
    public List<Button> colourButtons = new List<Button>();

    /// <summary>
    /// Stores the parent and character, resets colourChanged, rewires the two colour slot toggles
    /// and selects slot one.
    /// </summary>
    public void Init(WarriorPanel parent, CharacterData data)
    {
        this.parent = parent;
        character = data;

        colourChanged = false;

		nameInput.text = data.nick;

        SetupColourSelect(colourOneButton);
        SetupColourSelect(colourTwoButton);

        Select(colourOneButton);

        for (int i = 0; i < colourButtons.Count; ++i)
        {
            // Each swatch sends the colour of its own Image to UpdateColor.
            SetColourButton(colourButtons[i]);
        }
    }

    void SetColourButton(Button button)
    {
        Image img = button.GetComponent<Image>();
        button.onClick.AddListener(delegate() { UpdateColor(img.color); });
    }

    void SetupColourSelect(ToggleButton toggleButton)
    {
        Button button = toggleButton.GetComponent<Button>();
        // Old listeners are removed first, so each Init leaves a toggle with a single Select
        // listener.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(delegate() { Select(toggleButton); });
    }

    public void Select(ToggleButton button)
    {
        if (currentColourButton)
        {
            currentColourButton.SetToggle(false);
        }

        button.SetToggle(true);
        currentColourButton = button;
        // colourOneButton gives slot 0 and any other button gives slot 1. The slot indexes
        // customColors and picks the avatar's material colour property.
        currentColourIndex = (button == colourOneButton) ? 0 : 1;
    }

	// This is a band-aid for the avatar being selected on the customise page
    public void Refresh(CharacterData data)
    {
        character = data;
        nameInput.text = character.nick;
    }

	public void UpdateName()
	{
        // The name is checked against all BWF filters. A match clears the field and shows a
        // warning. Otherwise punctuation is stripped, the result is stored as the nick, and the
        // parent refreshes.
        if (BWFManager.Contains(nameInput.text, ManagerMask.All))
        {
            nameInput.text = string.Empty;
            DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.warn"),
                                    Localisation.GetString("t.dialog.offensive"),
                                    DialogType.Close, null);
        }
        else
        {
            nameInput.text = GameController.StripPunctuation(nameInput.text);
            character.nick = nameInput.text;
            parent.Refresh();
        }
	}

	public void UpdateColor(Color color)
	{
		// Writes the colour into the character's data for the current slot and tints the parent's
		// current avatar straight away. colourChanged is left set for callers to read.
		character.customColors[currentColourIndex] = ColorData.FromColor(color);
		parent.CurrentAvatar.UpdateColour(currentColourIndex, color);
        colourChanged = true;
	}
}

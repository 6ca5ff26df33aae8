/*
 * Sets up main menu buttons from save state: it loads the save when no warband is active, shows
 * continue only when a warband is then active, and shows new or load depending on whether any save
 * slot holds warband data. NewGame starts the tutorial flow or falls back to the faction screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuPanel : MenuPanel
{
	public Button continueButton;
	public Button newButton;
	public Button loadButton;
	public Button storeButton;
    public GameObject buttonPanel;

    public GameObject gwStoreButton;

    public override void Init()
    {
        base.Init();
        
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }

        // Continue if a campaign exists
        if (continueButton != null)
        {
            WarbandData warband = GameController.GetActiveWarband();
            continueButton.gameObject.SetActive(warband != null);
        }
        
		bool exists = false;
		
		// Stops at the first slot with data; exists stays false only if every slot is empty.
		for (int i = 0; i < SaveData.MAX_SAVE_SLOTS; i++)
		{
			if (SaveData.WarbandDataExists(i))
			{
				exists = true;
				break;
			}
		}

        // New game if no campaign exists
        if (newButton != null)
        {
            newButton.gameObject.SetActive(!exists);
        }

        // Load game if campaign does exist 
        if (loadButton != null)
        {
            loadButton.gameObject.SetActive(exists);
        }

        if (buttonPanel != null)
        {
            buttonPanel.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
        }

        // This button is shown only on iPhone player builds.
        gwStoreButton.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
    }

    public void NewGame()
    {
        PlayerData playerData = GameController.GetPlayerData();
        playerData.tutorialStarted = true;
        
        // When the tutorial does not continue, faction selection opens instead.
        if (!TutorialManager.Continue())
        {
            MenuSystem.LoadMenuScreen("faction");
        }
    }

    public void OpenGWStore()
    {
        Application.OpenURL("http://www.itunes.com/telneza/");
    }
}

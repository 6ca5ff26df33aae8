/*
 * Button handlers for menu navigation: loading a named screen, starting a game only with a valid
 * warband, saving before returning to the warband or main menu, and going back.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour {

	public string Screen;

	public void OnClick()
	{
		if (!string.IsNullOrEmpty(Screen))
		{
			MenuSystem.LoadMenuScreen(Screen);
		}
	}

    public void StartGame()
    {
        WarbandData warband = GameController.GetActiveWarband();

        if (!warband.IsValid())
        {
            DialogBox.ShowDialog("Warning", "Warband has no active members!", DialogType.Close, null, null);
            return;
        }

        GameController.Instance.LoadGame();
    }

    public void Continue()
    {
        GameController.Instance.Save();
        // Clearing the stack first means Back cannot return past this screen.
        MenuSystem.ClearMenuStack();
        MenuSystem.LoadMenuScreen("warband");
    }

    public void MainMenu()
    {
        GameController.Instance.Save();
        MenuSystem.ClearMenuStack();
        MenuSystem.LoadMenuScreen("menu");
    }

    public void Back()
    {
        MenuSystem.PreviousScreen();
    }
}

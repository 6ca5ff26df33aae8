/*
 * Starts the tutorial panel and resets the player's help-page flags to ten false entries. It then
 * shows the content and loads the save if no warband is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HelpPanel : MenuPanel
{
    public GameObject contentPanel;

    public override void Init()
    {
        TutorialManager.Instance.StartTutorialPanel();
        PlayerData player = GameController.GetPlayerData();
        player.helpPages = new List<bool>(new bool[] { false, false, false, false, false, false, false, false, false, false });
        contentPanel.SendMessage("Show");
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }
    }

}

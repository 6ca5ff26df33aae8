/*
 * Initialises the menu system, waits for the game controller, then inits the panel and triggers
 * PlayMenu.
 */
using UnityEngine;
using System.Collections;

public partial class MenuScreen : MonoBehaviour {

	public MenuPanel panel;

	IEnumerator Start()
	{
        MenuSystem.Instance.Init();
        yield return GameController.Instance.Init(OnGameControllerLoad);
    }

    void OnGameControllerLoad(object data)
    {
        if (panel != null)
        {
            panel.Init();
        }

        EventManager.Trigger("PlayMenu");
    }	
}

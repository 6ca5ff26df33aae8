/*
 * Start screen: Init logs progress and shows the start text. Continue validates and loads the save
 * data, starts the tutorial when no slot holds warband data, and then authenticates a client whose
 * success callback opens the main menu unless the tutorial takes over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StartPanel : MenuPanel
{
	public GameObject startText;
	bool saveExists;

	public override void Init()
	{
		base.Init();
		Metrics.Progress("startScreen");
		startText.SendMessage("Show");
	}
	
	public void Continue()
	{
		Metrics.Progress("playerStarts");

		StartCoroutine(StartContinue());
	}

	IEnumerator StartContinue()
	{
		// LoadSave runs only after validation has finished.
		yield return SaveData.ValidateSaveData();

		GameController.Instance.LoadSave();

		for (int i = 0; i < SaveData.MAX_SAVE_SLOTS; i++)
		{
			if (SaveData.WarbandDataExists(i))
			{
				saveExists = true;
				break;
			}
		}

		if (!saveExists)
		{
			TutorialManager.Instance.StartTutorial(true);
		}

		Client client = Client.Create(success => 
		{
		    // A failed authentication does nothing in this callback.
		    if (success)
            {
				if (!TutorialManager.Continue())
				{
					MenuSystem.LoadMenuScreen("menu", true);
				}
			}
		});

		client.Authenticate();
	}
}

/*
 * Holds a player's profile as a serializable object: settings, tutorial and hint progress, and a
 * save version. Parse builds an instance from JSON and Create builds a blank one, and both stamp
 * the current SaveData.VERSION and set IsValid. The static helpers read the values stored under
 * "fate" and "warbands" in PlayerPrefs and use no instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class PlayerData
{
	public string id = string.Empty;
	public int activeSlot = 0;
	public bool showTutorial = true;
	public bool showHints = true;
	public int version = 0;
	public bool tutorialStarted = false;
	public List<string> tutorialProgress = new List<string>();
	public List<string> tutorialCompleted = new List<string>();
	public List<string> warbandTutorialCompleted = new List<string>();
	public List<string> hints = new List<string>();
	public List<bool> helpPages = new List<bool>();
	public bool seenReleaseNotes = false;

	/// <summary>
	/// The private setter keeps IsValid out of JSON. A plain new PlayerData() leaves it false, so
	/// only instances from Parse or Create report true.
	/// </summary>
	public bool IsValid { get; private set; }
	private int permissions;
	public int Permissions {
		get { return permissions; }
		set { permissions = value; }
	}

	public bool IsAdmin()
	{
		// This is an exact equality test, so any permissions value other than API_ACCESS itself
		// returns false.
		return permissions == (int)Permission.API_ACCESS;
	}

	public void CompleteTutorial(string tutorial)
	{
		// The Contains check keeps each tutorial name in the list at most once.
		if (!tutorialCompleted.Contains(tutorial))
			tutorialCompleted.Add(tutorial);
	}

	public bool TutorialCompleted(string tutorial)
	{
		return tutorialCompleted.Contains(tutorial);
	}

	public bool HintSeen(string id)
	{
		return hints.Contains(id);
	}

	public void MarkHintSeen(string id)
	{
		if (!HintSeen(id))
			hints.Add(id);
	}

	public static int GetFate()
	{
		return PlayerPrefs.GetInt("fate", 0);
	}

	public static WarbandType GetWarbands()
	{
		return (WarbandType)PlayerPrefs.GetInt("warbands", (int)WarbandType.DEFAULT);
	}

	public static PlayerData Parse(string json)
	{
		PlayerData data = new PlayerData();
		// FromJson returns a new object, so the instance from the line above is discarded.
		data = JsonUtility.FromJson<PlayerData>(json);
		// Any version stored in the JSON is overwritten with the current one.
		data.version = SaveData.VERSION;
		data.IsValid = true;
		return data;
	}

	public static PlayerData Create()
	{
		return new PlayerData { version = SaveData.VERSION, IsValid = true };
	}
}

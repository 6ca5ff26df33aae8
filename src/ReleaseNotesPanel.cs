/*
 * Marks the release notes as seen, then adds one MenuButton, labelled with the note's title, to
 * the group for each release note.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReleaseNotesPanel : MenuPanel
{
    public GameObject group;
    public int yOffset;

    public override void Init()
    {
        PlayerData player = GameController.GetPlayerData();
        player.seenReleaseNotes = true;

        List<ReleaseNote> notesList = ReleaseNote.GetReleaseList();
        foreach (ReleaseNote note in notesList)
        {
            GameObject button = (GameObject) Instantiate(Resources.Load("MenuButton"));
            Text text = button.GetComponentInChildren<Text>();
            text.text = note.title;
            // SetParent is called without the worldPositionStays argument, so each button keeps
            // its world position.
            button.transform.SetParent(group.transform);
        }
    }
}

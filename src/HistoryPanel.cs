/*
 * Lists saved match records as HistoryItem rows under group, tracks the one the player picks, and
 * replays or deletes it by its timestamp. SetupEntries rebuilds the whole list, so Init and each
 * delete start from the recorder's current records with nothing selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HistoryPanel : MenuPanel
{
    public GameObject group;
    public GameObject prefab;
    public Button selectButton;
    public Button deleteButton;

    public ToggleButton currentToggle = null;

    MatchRecord currentRecord = null;

    List<GameObject> historyItems = new List<GameObject>();

    public override void Init()
    {
        base.Init();

        SetupEntries();
    }

    void SetupEntries()
    {
        for (int i = 0; i < historyItems.Count; i++)
        {
            Destroy(historyItems[i]);
        }

        historyItems.Clear();
        currentRecord = null;
        // Both action buttons stay off until a row's Click calls Select.
        selectButton.interactable = false;
        deleteButton.interactable = false;

        List<MatchRecord> records = MatchRecorder.GetRecords();
        foreach (MatchRecord record in records)
        {
            SetupEntry(record);
        }
    }

    void SetupEntry(MatchRecord record)
    {
        GameObject entry = Instantiate(prefab);
        HistoryItem item = entry.GetComponent<HistoryItem>();
        item.Init(this, record);
        entry.transform.SetParent(group.transform, false);

        historyItems.Add(entry);
    }

    public void Select(MatchRecord record)
    {
        currentRecord = record;
        selectButton.interactable = true;
        deleteButton.interactable = true;
    }

    public void PlayMatchHistory()
    {
        if (currentRecord != null)
        {
            GameController.Instance.LoadMatchHistory(currentRecord.timestamp);
        }
    }

    public void DeleteMatchHistory()
    {
        if (currentRecord != null)
        {
            MatchRecorder.DeleteRecord(currentRecord.timestamp);
            // Rebuilding drops the deleted row and clears the selection, turning both buttons off
            // again.
            SetupEntries();
        }
    }
}

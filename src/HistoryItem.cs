/*
 * Shows one recorded match as a selectable row: Init fills its labels from the record's timestamp,
 * read as DateTime ticks, and Click makes it the panel's highlighted row before passing the record
 * to HistoryPanel.Select.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryItem : MonoBehaviour
{
    public Text idLabel;
    public Text uriLabel;
    public Text timestampLabel;

    ToggleButton toggleButton;
    HistoryPanel parent;
    MatchRecord record;

    void Awake()
    {
        toggleButton = GetComponent<ToggleButton>();
    }

    public void Init(HistoryPanel parent, MatchRecord record)
    {
        this.parent = parent;
        this.record = record;

        System.DateTime time = new System.DateTime(record.timestamp);
        idLabel.text = record.timestamp.ToString();
        uriLabel.text = string.Empty;
        timestampLabel.text = time.ToShortTimeString() + " " + time.ToShortDateString();
    }

    public void Click()
    {
        // The highlighted toggle is kept on the panel, so switching it off here leaves one row
        // highlighted at a time.
        if (parent.currentToggle != null)
        {
            parent.currentToggle.SetToggle(false);
        }

        toggleButton.SetToggle(true);
        parent.currentToggle = toggleButton;
        parent.Select(record);
    }
}

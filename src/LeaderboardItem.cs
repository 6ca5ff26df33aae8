/*
 * Fills one leaderboard row from a JSON entry and turns its toggle on when the entry has highlight
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class LeaderboardItem : MonoBehaviour
{
    public Text positionLabel;
    public Text ratingLabel;
    public Text nameLabel;

    ToggleButton toggleButton;

    void Awake()
    {
        toggleButton = GetComponent<ToggleButton>();
    }

    public void Init(string type, string position, JSONNode node){
        
        positionLabel.text = "#" + position;
        // The rating is read from the field named by type, e.g. type shards reads node["shards"]
        // as an int.
        ratingLabel.text = node[type].AsInt.ToString();
        nameLabel.text = node["name"].Value;

        bool selected = node["highlight"].AsBool;
        if (selected)
        {
            toggleButton.SetToggle(true);
        }
    }

}

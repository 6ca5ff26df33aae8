/*
 * Requests a leaderboard page for the active warband and builds one LeaderboardItem row per
 * returned entry. Init clears old rows, labels the value column and calls the API with type,
 * warband id, offset and count. ApiResponse either shows the error text or parses the JSON and
 * adds rows through AddItem.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine.UI;

public class LeaderboardPanel : MenuPanel
{
    public GameObject group;
    public GameObject prefab;
    public GameObject errText;
    public Text ValueLabel;

    int offset;
    List<GameObject> items = new List<GameObject>();
    int count = 15;
    string type = "shards";

    public override void Init()
    {
        base.Init();

        Clear();
        ValueLabel.text = Localisation.GetString("t.campaign.label." + type);

        WarbandData warband = GameController.GetActiveWarband();
        // A warband with no uri is sent as id 0.
        int warbandId = 0;

        if (!string.IsNullOrEmpty(warband.uri))
        {
            warbandId = Api.GetIDFromURI(warband.uri);
        }

        MordheimApi api = MordheimApi.Create();
        // Requests up to count entries, 15, starting at offset, for the shards ranking.
        api.GetLeaderboard(type, warbandId, offset, count, ApiResponse);
    }

    void ApiResponse(ApiError err, string text)
    {
        if (err != null)
        {
            errText.SetActive(true);
            return;
        }

        JSONNode node = JSON.Parse(text);

        JSONClass leaderboard = node["leaderboard"].AsObject;

        if (leaderboard != null)
        {
            // Each string from Properties is both the rank shown and the key whose array is read,
            // so all entries in one array share that rank.
            foreach (JSONNode item in leaderboard.Properties)
            {
                string rank = item.Value;

                JSONArray arr = leaderboard[rank].AsArray;
                for(int i = 0; i < arr.Count; i++)
                {
                    AddItem(rank, arr[i]);
                }
            }
        }
    }

    void AddItem(string rank, JSONNode node)
    {
        // Spawn the campaign item entry into the list
        GameObject row = Instantiate(prefab);
        LeaderboardItem itemComp = row.GetComponent<LeaderboardItem>();

        itemComp.Init(type, rank, node);

        row.transform.SetParent(group.transform, false);
        row.SetActive(true);
        items.Add(row);
    }

    public void Clear()
    {
        // The error text is hidden again so a new request starts without a stale error.
        errText.SetActive(false);

        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i]);
        }

        items.Clear();
    }

    public void ValueChanged(Vector2 value)
    {

    }
}

/*
 * Lets the player choose how many shards to sell, from 0 up to the warband's count. Each change
 * recomputes gross gold with ShardsToGold and net gold with GetNetReward for the current warrior
 * count. Sell adds the net gold, removes the chosen shards, logs a metric and returns to the info
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ShardPanel : MonoBehaviour
{
    public CounterText goldLabel;
    public Text shardCountLabel;
    public Button previousButton;
    public Button nextButton;
    public Button sellButton;
    public WarbandInfoPanel infoPanel;

    private WarbandData warband;
    private int shards;
    private int grossGold;
    private int gold;
    private FadeAnim anim;

    private void Awake()
    {
        anim = GetComponent<FadeAnim>();
    }

    public void Open(WarbandData warband)
    {
        this.warband = warband;
        // Cleared as soon as the panel opens, whether the player then sells or cancels.
        warband.canSellShards = false;
        shards = warband.shards;
        // Starts at all shards, so next is disabled and previous is enabled unless there are none.
        Calculate();
        shardCountLabel.text = shards.ToString();
        nextButton.interactable = false;
        previousButton.interactable = shards > 0;
        sellButton.interactable = shards > 0;

        anim.Show();
    }

    void Calculate()
    {
        grossGold = GameController.ShardsToGold(shards);
        gold = GameController.GetNetReward(grossGold, warband.GetCharacterCount());
        goldLabel.UpdateText(0, gold);
    }

    public void Decrease()
    {
        // Clamped at 0; previous and sell are disabled on reaching it.
        shards = Mathf.Max(shards - 1, 0);
        shardCountLabel.text = shards.ToString();
        Calculate();
        nextButton.interactable = true;
        previousButton.interactable = shards != 0;
        sellButton.interactable = shards != 0;
    }

    public void Increase()
    {
        // Clamped to the shards owned; next is disabled on reaching that count.
        shards = Mathf.Min(shards + 1, warband.shards);
        shardCountLabel.text = shards.ToString();
        Calculate();
        nextButton.interactable = shards != warband.shards;
        previousButton.interactable = true;
        sellButton.interactable = shards != 0;
    }

    public void Sell()
    {
        string action = "shardsToGold";
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("shardCount", shards);
        parms.Add("warriorCount", warband.GetCharacterCount());
        parms.Add("grossGold", grossGold);
        parms.Add("netGold", gold);
        Metrics.CustomEvent(action, parms);

        // Uses the gold from the latest Calculate; sell cannot be pressed while the count is 0.
        warband.gold += gold;
        warband.shards -= shards;
        anim.Hide();
        infoPanel.ShowPanels();
        infoPanel.UpdateInfoPanel();
    }

    public void Cancel()
    {
        // Leaves gold and shards unchanged.
        infoPanel.ShowPanels();
        anim.Hide();
    }
}

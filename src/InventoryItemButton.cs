/*
 * Extends ItemButton with count and price labels for the active warband, updated after each Init
 * and Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemButton : ItemButton
{
    public Text amountLabel;
    public Text valueLabel;

    public bool inShop;

    public override void Init(MenuPanel panel, string itemName)
    {
        base.Init(panel, itemName);
        UpdateValueLabel();
    }

    public override void Refresh(string item = null)
    {
        base.Refresh(item);
        UpdateValueLabel();
    }

    public void SetLabels(string label, string valueLabel)
    {
        this.valueLabel.text = valueLabel;
        this.label.text = label;
    }

    void UpdateValueLabel()
    {
        WarbandData warband = GameController.GetActiveWarband();

        int count = warband.GetItemCount(item);
        int cost = warband.GetShopContentsCost(item);

        if (amountLabel != null)
        {
            // Outside the shop an unowned item shows no count; in the shop the count always shows,
            // even 0.
            amountLabel.text = (!inShop && count <= 0 ? string.Empty : count.ToString());
        }

        if (valueLabel != null)
        {
            // Check if the warband owns this item
            valueLabel.text = (!inShop && count > 0 ? string.Empty : ((string.Empty + cost) + "G"));
        }
    }
}

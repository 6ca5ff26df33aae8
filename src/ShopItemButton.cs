/*
 * Item button whose value label shows the count owned, such as "x3", or the shop cost, such as
 * "120G", when none is owned. It is refreshed after the base Init and Refresh.
 */
using UnityEngine;
using UnityEngine.UI;


public class ShopItemButton : ItemButton
{
    public Text valueLabel;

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

    void UpdateValueLabel()
    {
        string label = string.Empty;
        WarbandData warband = GameController.GetActiveWarband();
        int count = warband.GetItemCount(item);
        int cost = warband.GetShopContentsCost(item);
        if (count > 0)
        {
            label = "x" + count;
        }
        else
        {
            label = string.Empty + cost + "G";
        }
        if (valueLabel != null)
        {
            valueLabel.text = label;
        }
    }

}

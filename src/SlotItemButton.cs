/*
 * Item button tied to an equipment slot: Init stores the slot and shows its sprite, and both Init
 * and Refresh replace the label with the localised "empty" text when the base class reports no
 * valid item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SlotItemButton : ItemButton
{
    private ItemSlot slot;
    public Image slotIcon;
    public Sprite[] slotSprites;
    private static Dictionary<ItemSlot, string> labels;

    public ItemSlot GetSlot()
    {
        return this.slot;
    }

    public void Init(LoadoutPanel panel, ItemSlot slot, string item)
    {
        base.Init(panel, item);
        this.slot = slot;
        // slotSprites is indexed by (int)slot, so it needs one sprite per slot value.
        slotIcon.sprite = slotSprites[(int)slot];
        SetupLabels();

        if (!valid)
        {
            label.text = Localisation.GetString("t.loadout.label.empty");
        }
    }

    public override void Refresh(string item = null)
    {
        base.Refresh(item);
        if (!valid)
        {
            label.text = Localisation.GetString("t.loadout.label.empty");
        }
    }

    private static void SetupLabels()
    {
        // The dictionary is static, so it is built once and shared by every instance.
        if (labels == null)
        {
            labels = new Dictionary<ItemSlot, string>();
            labels.Add(ItemSlot.Head, "Head");
            labels.Add(ItemSlot.Armour, "Armour");
            labels.Add(ItemSlot.RightHand, "Right Hand");
            labels.Add(ItemSlot.LeftHand, "Left Hand");
            labels.Add(ItemSlot.Pouch, "Pouch");
        }
    }
}

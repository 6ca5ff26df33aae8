/*
 * Writes a plain-text report on every item in the item manifest to item_info.txt under the
 * persistent data path. Start waits on GameController.Instance.Init, whose callback starts
 * LoadItems; that coroutine requests each entry in turn, waits frame by frame until it is done,
 * collects the loaded ItemData, then formats all of them into one StringBuilder and writes the
 * file once. Names and info lines pass through Localisation.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Used to export data about all game items to a txt file
/// so we can save data to a spreadsheet and check game balance
/// </summary>
public class ItemInfoExporter : MonoBehaviour
{
    private List<ItemData> items;

    private IEnumerator Start()
    {
        // Wait for game data to load
        yield return GameController.Instance.Init(OnGameControllerLoad);
    }

    /// <summary>
    /// Runs as the GameController.Init callback; the items list is created here, before LoadItems
    /// starts adding to it.
    /// </summary>
    private void OnGameControllerLoad(object data)
    {
        items = new List<ItemData>();
        ItemManifest manifest = Equipment.GetItemManifest();
        StartCoroutine(LoadItems(manifest));
    }

    IEnumerator LoadItems(ItemManifest manifest)
    {
        foreach (var entry in manifest.entries)
        {
            Debug.Log(entry.name);
            // Entries whose request comes back null are skipped and leave nothing in the report.
            ItemRequest request = Equipment.GetItemDataAsync(entry.name);
            // Wait for item loading to finish
            if (request != null)
            {
                // Items load one at a time: the next request is made only after this one reports
                // isDone, polled once per frame.
                while (!request.isDone)
                {
                    yield return null;
                }
                items.Add(request.asset);
            }
        }

        var sb = new StringBuilder();
        foreach (var item in items)
        {
            // Each block is a localised name line, tab-indented fields, optional Stats and Info
            // sections, and a blank separator line.
            sb.AppendLine("Name: " + Localisation.GetString("t.item.name." + item.name));
            sb.AppendLine("\tItemType: " + item.type);
            sb.AppendLine("\tSlot: " + item.slot.ToString());
            sb.AppendLine("\tCost: " + item.cost + " GC");
            sb.AppendLine("\tRarity: " + item.rarity + "%");
            sb.AppendLine("\tWeight: " + item.weight);
            // The ranged test comes first, so an item passing it gets only the ranged fields,
            // never the close-combat ones.
            if (ItemData.CompareBaseItemType(item, typeof(RangedItemData)))
            {
                RangedItemData r = (RangedItemData)item;
                sb.AppendLine("\tNoisy: " + r.noisy);
                sb.AppendLine("\tStrength: " + r.strength);
                sb.AppendLine("\tMoveRate: " + r.moveRate.ToString());
                sb.AppendLine("\tAccuracy:");
                sb.AppendLine("\t\tBase: " + r.baseAccuracy);
                sb.AppendLine("\t\tMaster: " + r.masterAccuracy);
                sb.AppendLine("\tRequires Reload: " + r.reload);
                sb.AppendLine("\tAmmo: " + r.ammo);
                sb.AppendLine("\tShots:");
                sb.AppendLine("\t\tBase: " + r.shots);
                sb.AppendLine("\t\tMaster: " + r.masterShots);
                sb.AppendLine("\tCloseCombat: " + r.closeCombat);
            }
            else if (ItemData.CompareBaseItemType(item, typeof(CombatItemData)))
            {
                CombatItemData c = (CombatItemData)item;
                sb.AppendLine("\tTwoHanded: " + c.twoHanded);
                sb.AppendLine("\tReach: " + c.reach);
            }

            if (item.stats.Count > 0)
            {
                sb.AppendLine("\tStats:");
                foreach (ItemStat stat in item.stats)
                {
                    // Defence is labelled plainly for armour but as Enemy Defence for any other
                    // item type.
                    if (stat.stat == Characteristic.Defence)
                    {
                        if (ItemData.CompareBaseItemType(item, typeof(ArmourItemData)))
                        {
                            sb.AppendLine("\t\t" + stat.stat.ToString() + ":");
                        }
                        else
                        {
                            sb.AppendLine("\t\tEnemy " + stat.stat.ToString() + ":");
                        }
                    }
                    else
                    {
                        sb.AppendLine("\t\t" + stat.stat.ToString() + ":");
                    }
                    sb.AppendLine("\t\t\tBase: " + stat.baseValue);
                    sb.AppendLine("\t\t\tMaster: " + stat.masterValue);
                }
            }

            if (item.info.Length > 0)
            {
                sb.AppendLine("\tInfo:");
                foreach (string i in item.info)
                {
                    sb.AppendLine("\t\t" + Localisation.GetString(i));
                }
            }

            sb.AppendLine();
        }

        string dataFile = Application.persistentDataPath + "/item_info.txt";
        // StreamWriter opened on a path replaces any earlier report file.
        using (StreamWriter wr = new StreamWriter(dataFile)) 
        {
            wr.Write(sb.ToString());
        }
    }
}

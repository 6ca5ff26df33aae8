/*
 * Spawns the dialog from the ItemInfoDialog prefab in Resources and passes the character and item
 * to the dialog component found in its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemInfoDialog : DialogBox
{
    public Text titleLabel;
    public Image icon;
    public Text descLabel;
    public Text attributes;

    public static void ShowDialog(CharacterData character, string item)
    {
        GameObject d = Instantiate((GameObject)Resources.Load("ItemInfoDialog"));
        ItemInfoDialog dialog = d.GetComponentInChildren<ItemInfoDialog>();
         
        dialog.Open(character, item);
    }

    public void Open(CharacterData character, string itemName)
    {
     
    }

}

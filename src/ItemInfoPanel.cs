/*
 * Shows an item's name, description, icon and attribute lines for a character, fading the panel in
 * and out. Show activates the panel, starts the fade and loads the item data asynchronously. Once
 * the data is loaded it fills the labels, logs a view metric, shows handedness hints and rebuilds
 * the attribute rows. Hide fades out only while the panel is visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemInfoPanel : MonoBehaviour
{
    public Text itemLabel;
    public Text description;
    public Image icon;
    public GameObject infoTextPrefab;
    public GameObject listGroup;
    public Scrollbar scroll;

    FadeAnim fadeAnim;
    CanvasGroup canvasGroup;
    /// <summary>
    /// Attribute rows from the last show, destroyed before the next set is built.
    /// </summary>
    List<GameObject> lines;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        fadeAnim = GetComponent<FadeAnim>();

        lines = new List<GameObject>();
    }

    void ClearLines()
    {
        for (int i = 0; i < lines.Count; i++)
        {
            Destroy(lines[i]);
        }

        lines.Clear();
    }

    /// <summary>
    /// Show this info panel
    /// </summary>
    public void Show(CharacterData character, string itemName)
    {
        // Activating first runs Awake on a first show, so fadeAnim is set, and lets the coroutine
        // start.
        gameObject.SetActive(true);
        fadeAnim.Show();

        StartCoroutine(StartShow(character, itemName));
    }

    /// <summary>
    /// Starts the show.
    /// </summary>
    /// <returns>The show.</returns>
    IEnumerator StartShow(CharacterData character, string itemName)
    {
        ItemRequest request = Equipment.GetItemDataAsync(itemName);
        // Without a request the panel stays open with its previous content.
        if (request == null)
            yield break;

        while (!request.isDone)
        {
            yield return null;
        }

        ItemData itemData = request.asset;

        if (itemLabel != null)
        {
            itemLabel.text = Localisation.GetString("t.item.name." + itemData.name);
        }

        if (description != null)
        {
            description.text = Localisation.GetString("t.item.desc." + itemData.name);
        }

        if (icon != null)
        {
            icon.sprite = itemData.icon;
        }

        // Logs the item name and its localised name as the viewed product.
        Metrics.CustomEvent("itemViewed", new Dictionary<string, object>(){{"viewedProductID", itemData.name}, {"viewedProductName", Localisation.GetString("t.item.name." + itemData.name)}});

        ClearLines();

        // Check for a 2 handed weapon
        if (ItemData.CompareBaseItemType(itemData, typeof(CombatItemData)))
        {
            // Two-handed combat items trigger the twohanded hint, and ranged items, checked inside
            // this combat branch, trigger the lefthanded hint.
            CombatItemData combatData = (CombatItemData)itemData;
            if (combatData.twoHanded)
            {
                HintManager.ShowHint("twohanded");
            }

            if (ItemData.CompareBaseItemType(itemData, typeof(RangedItemData)))
            {
                HintManager.ShowHint("lefthanded");
            }
        }

        // Armour whose type is "shield" also triggers the lefthanded hint.
        if (ItemData.CompareBaseItemType(itemData, typeof(ArmourItemData)) && itemData.type == "shield")
        {
            HintManager.ShowHint("lefthanded");
        }


        // Get attributes for info lines
        string[] infoLines = Equipment.GetItemAttributes(character, itemData);
        // Each string from GetItemAttributes becomes one row under listGroup, in the order
        // returned; the prefab needs a Text component.
        for (int i = 0; i < infoLines.Length; i++)
        {
            GameObject line = Instantiate(infoTextPrefab);
            line.SetActive(true);

            Text text = line.GetComponent<Text>();
            text.text = infoLines[i];

            line.transform.SetParent(listGroup.transform, false);

            lines.Add(line);
        }

        scroll.value = 1;
    }

    /// <summary>
    /// Hide this info panel
    /// </summary>
    public void Hide()
    {
        // Skips the fade when the canvas group is already fully transparent.
        if (canvasGroup.alpha != 0)
            fadeAnim.Hide();
    }
}

/*
 * Shows one roster slot as a draggable button. Given a character, it shortens the name, shows the
 * injury count and starts DisplayStats, which loads the four equipped items one after another and
 * then fills in melee, ranged, wounds and defence. Given null, it hides everything. While
 * dragging, the button follows the pointer and sits in the static movingButton, which a drop
 * target reads to swap characters. The loading flag stops a drag from revealing stats before
 * DisplayStats has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;

public class RosterButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Non-null only between OnBeginDrag and OnEndDrag; drop handlers read it to find the button
    /// being carried.
    /// </summary>
    public static RosterButton movingButton = null;
    public Button button;
    public Image Icon;
    public Text AddText;
    public Text nameLabel;
    public GameObject injuryDisplay;
    public Text injuryLabel;
    public GameObject statDisplay;
    public Text meleeDamageLabel;
    public Text rangeDamageLabel;
    public Text woundsLabel;
    public Text defenceLabel;
    
    private CharacterData character;
    private RosterButtonType buttonType;
    private int slotIndex;
    private Vector3 startPos;
    /// <summary>
    /// True from the point SetupCharacter starts DisplayStats until DisplayStats finishes;
    /// OnEndDrag checks it before showing the stat panel again.
    /// </summary>
    private bool loading;

    /// <summary>
    /// Items per slot for the current character, rebuilt by LoadItems. The stat getters index it
    /// directly, so all four keys must exist before they run.
    /// </summary>
    private Dictionary<ItemSlot, Item> slots = new Dictionary<ItemSlot, Item>();

    public CharacterData Data
    {
        get { return character;  }
    }

    /// <summary>
    /// Every part starts hidden until SetupCharacter receives a character.
    /// </summary>
    private void Awake()
    {
        nameLabel.gameObject.SetActive(false);
        AddText.gameObject.SetActive(false);
        injuryDisplay.SetActive(false);
        statDisplay.SetActive(false);
        button.image.enabled = false;
    }

    public Button GetButton()
    {
        return button;
    }

    public void Init(RosterButtonType type, int index)
    {
        buttonType = type;
        slotIndex = index;
    }

    /// <summary>
    /// Hides the icon, loads the GameObject named name from the bundle named race, polls once per
    /// frame until it is done, then shows the HeadVisual sprite. If no operation is returned, it
    /// logs an error and the icon stays disabled.
    /// </summary>
    IEnumerator LoadIcon(string name, string race)
    {
        Icon.enabled = false;
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(race, name, typeof(GameObject));
        if (operation == null)
        {
            Debug.LogError("failed to load " + name + " icon from " + race + " bundle");
            yield break;
        }
        while (!operation.IsDone())
        {
            yield return null;
        }

        GameObject go = operation.GetAsset<GameObject>();
        Icon.sprite = go.GetComponent<HeadVisual>().icon;
        Icon.enabled = true;
    }

    public void SetupCharacter(CharacterData data)
    {
        // Cancels a DisplayStats still running for the previous character, so its labels cannot
        // overwrite the new one's.
        StopAllCoroutines();
        character = data;
        if (character != null)
        {
            LoadItems(data);

            string name = data.GetName();
            // Only the first two words are used. "John Smith" becomes "J. Smith", a three-word
            // name keeps just its first initial and second word, and a single word stays
            // unchanged.
            string[] names = name.Split(' ');
            if (names.Length > 1)
            {
                name = names[0].Substring(0,1) + ". " + names[1];
            }
            nameLabel.text = name;
            nameLabel.gameObject.SetActive(true);
            Icon.gameObject.SetActive(true);
            AddText.gameObject.SetActive(false);

            injuryDisplay.SetActive(character.injury > 0);
            injuryLabel.text = character.injury.ToString();
            loading = true;
            StartCoroutine(DisplayStats());
            // Writes this button's index into the data, so a character swapped onto another button
            // takes that button's slot.
            data.slot = slotIndex;
            button.image.enabled = true;
        }
        else
        {
            nameLabel.gameObject.SetActive(false);
            Icon.gameObject.SetActive(false);
            injuryDisplay.SetActive(false);
            statDisplay.SetActive(false);
            button.image.enabled = false;
        }

    }

    IEnumerator DisplayStats()
    {
        // Yielding the iterator runs LoadItems as a nested coroutine, so the labels below are
        // filled only after every slot has loaded.
        yield return LoadItems(character);

        meleeDamageLabel.text = GetMeleeDamage().ToString();
        rangeDamageLabel.text = GetRangedDamage().ToString();
        woundsLabel.text = GetWounds().ToString();
        defenceLabel.text = GetDefence().ToString();

        statDisplay.SetActive(true);
        loading = false;
    }

    IEnumerator LoadItems(CharacterData data)
    {
        // Re-adds all four keys as null each time, so empty slots still have entries for the
        // getters.
        slots.Clear();
        slots.Add(ItemSlot.Head, null);
        slots.Add(ItemSlot.Armour, null);
        slots.Add(ItemSlot.RightHand, null);
        slots.Add(ItemSlot.LeftHand, null);

        yield return LoadSlot(ItemSlot.Head);
        yield return LoadSlot(ItemSlot.Armour);
        yield return LoadSlot(ItemSlot.RightHand);
        yield return LoadSlot(ItemSlot.LeftHand);

        // An empty right hand becomes a Fist, so melee damage always includes a right-hand bonus.
        if (slots[ItemSlot.RightHand] == null)
        {
            slots[ItemSlot.RightHand] = new Fist(null);
        }
        foreach (Item item in slots.Values)
        {
            if (item != null)
            {
                // Levels are applied after all slots have loaded, using the character's level for
                // each item type.
                item.Level = data.GetItemLevel(item.GetItemType());
            }
        }
    }

    IEnumerator LoadSlot(ItemSlot slot)
    {
        // Reads the character field rather than the method's parameter; SetupCharacter assigns
        // that field before any load starts.
        string name = character.items.GetSlotItem(slot);
        if (!string.IsNullOrEmpty(name))
        {
            ItemRequest request = Equipment.GetItemDataAsync(name);
            if(request == null)
            {
                // When no request is returned, the slot stays null.
                yield break;
            }
            while (!request.isDone)
            {
                yield return null;
            }

            Item item = Equipment.GetItem(request.asset);
            slots[slot] = item;
        }
    }

    int GetMeleeDamage()
    {
        int strength = character.stats.Get(Characteristic.Strength);
        if (slots[ItemSlot.RightHand] != null)
        {
            strength += slots[ItemSlot.RightHand].GetStatBonus(Characteristic.Strength);
        }
        // Mathf.RoundToInt rounds halves to even. For example, strength 34 plus a bonus of 5 gives
        // 3.9, which becomes 4, while 25 gives 2.5, which becomes 2.
        return Mathf.RoundToInt(strength / 10f);
    }

    int GetRangedDamage()
    {
        int damage = 0;

        // Looks the left-hand item up in the item-data cache by name instead of using the slots
        // dictionary. The result is 0 unless that data is cached and is ranged.
        ItemData data = Equipment.GetItemDataFromCache(character.items.GetSlotItem(ItemSlot.LeftHand));
        if (data != null && ItemData.CompareBaseItemType(data, typeof(RangedItemData)))
        {
            RangedItemData ranged = (RangedItemData)data;
            if (ranged != null)
            {
                damage = Mathf.RoundToInt(ranged.strength / 10f);
            }
        }

        return damage;
    }

    int GetDefence()
    {
        int defence = character.stats.Get(Characteristic.Defence);

        if (slots[ItemSlot.Head] != null)
        {
            defence += slots[ItemSlot.Head].GetStatBonus(Characteristic.Defence);
        }

        if (slots[ItemSlot.Armour] != null)
        {
            defence += slots[ItemSlot.Armour].GetStatBonus(Characteristic.Defence);
        }

        // The left hand adds defence only when its item's base type is ArmourItem.
        if (slots[ItemSlot.LeftHand] != null && Equipment.CompareBaseItemType(slots[ItemSlot.LeftHand], typeof(ArmourItem)))
        {
            defence += slots[ItemSlot.LeftHand].GetStatBonus(Characteristic.Defence);
        }

        return defence;
    }

    int GetWounds()
    {
        return character.stats.Get(Characteristic.Wounds);
    }

    public void SetAddState()
    {

    }
  
    /// <summary>
    /// An occupied slot opens the equip screen for its character. An empty slot opens hire with
    /// this index, and HirePanel.active is true only for Warband buttons.
    /// </summary>
    public void Edit()
    {
        if (character != null)
        {
            MenuSystem.SelectedCharacter = character;
            MenuSystem.LoadMenuScreen("equip", true);
        }
        else
        {
            HirePanel.slotIndex = slotIndex;
            HirePanel.active = buttonType == RosterButtonType.Warband;
            MenuSystem.LoadMenuScreen("hire", true);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        startPos = transform.position;
        movingButton = this;
        statDisplay.SetActive(false);
        nameLabel.gameObject.SetActive(false);
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = Input.mousePosition;
        // Stops this button from catching raycasts, so the slot under the pointer receives OnDrop.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The button always snaps back; a drop swaps the characters, not the objects.
        transform.position = startPos;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        movingButton = null;
        if (Data != null)
        {
            // Shows stats again only once DisplayStats has completed.
            statDisplay.SetActive(!loading);
            nameLabel.gameObject.SetActive(true);
        }
    }

    public bool Valid(RosterButton targetButton)
    {
        return true;
	}
}

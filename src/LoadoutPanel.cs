/*
 * Drives a character's equipment screen. It builds slot buttons for the chosen panel: the four
 * gear slots, or the pouch slots. When a slot is picked, it fills an inventory list with stash and
 * shop items that fit that slot. Picking an inventory item previews stats and shows an equip, buy
 * or remove button, and that action moves items between stash, shop and character.items, charging
 * gold for purchases. Init must run before the rest, since it sets the owning WarriorPanel, the
 * character and the warband that most methods read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LoadoutPanel : MenuPanel
{
	private WarriorPanel parent;
	private CharacterData character;
	public WarriorStatsPanel statsPanel;
	public GameObject loadoutObject;
	public GameObject inventoryObject;
	public GameObject loadoutGroup;
	public GameObject inventoryGroup;
	public Button equipButton;
	public Button buyButton;
	public Button removeButton;
	public ResourcePanel resourcePanel;
	public GameObject selectPanel;
	public List<Button> selectButtons;
	public ItemInfoPanel itemInfoPanel;
    public Text title;
    public GameObject waitIndicator;
    public AudioSource purchaseSound;
    public AudioSource equipSound;
	
	/// <summary>
	/// Slot buttons built for the selected panel; pouchSlots holds the pouch subset in pouch order,
	/// so a pouch button's index in it is its pouch position.
	/// </summary>
	private List<ItemButton> slots = new List<ItemButton>();
	private List<ItemButton> pouchSlots = new List<ItemButton>();
	/// <summary>
	/// Buttons of the inventory list for the selected slot, destroyed and rebuilt by
	/// RefreshInventory.
	/// </summary>
	private List<ItemButton> inventory = new List<ItemButton>();
	/// <summary>
	/// Distinct item names from stash and shop, rebuilt by BuildItemList whenever the stash
	/// changes.
	/// </summary>
	private List<string> items = new List<string>();
	/// <summary>
	/// selectedButton is the picked inventory entry and selectedSlotButton the picked slot; Init
	/// and Refresh clear both.
	/// </summary>
	private ItemButton selectedButton;
	private ItemButton selectedSlotButton;
    private ToggleButton selectedPanelButton;
    /// <summary>
    /// Starts at the ItemPanels default and is kept across Init calls, so the panel shown last is
    /// reopened.
    /// </summary>
    private ItemPanels selectedPanel;
	private WarbandData warband;
	/// <summary>
	/// These flags drive CanGoBack and Back: the info panel closes first, then the inventory list.
	/// </summary>
	private bool infoVisible = false;
	private bool itemsVisible = false;
	/// <summary>
	/// slotIndicators and titleStrings are indexed by the ItemSlot value cast to int, so their
	/// order has to follow that enum.
	/// </summary>
	public List<ToggleButton> slotIndicators = new List<ToggleButton>();
	private ToggleButton slotIndicator;
    private List<string> titleStrings = new List<string>() { "t.slots.label.head", "t.slots.label.armour", "t.slots.label.left", "t.slots.label.right", "t.slots.label.pouch" };

    void Awake()
    {
        // Button i in selectButtons opens ItemPanels value i, so the list order has to match the
        // enum order.
        for (int i = 0; i < selectButtons.Count; i++)
        {
            SetSelectButton(selectButtons[i], (ItemPanels)i);
        }

        waitIndicator.SetActive(false);
    }

    private void SetSelectButton(Button button, ItemPanels type)
    {
        // Each call builds its own lambda, so every listener keeps its own button and panel pair.
        button.onClick.AddListener( () => { SelectPanel(button, type); } );
    }

    public bool CanGoBack()
    {
        return itemsVisible || infoVisible;
    }

    public void Back()
    {
        if (infoVisible)
        {
            CancelInfo();
        }
        else if(itemsVisible)
        {
            // Reselecting the current panel runs Refresh, which rebuilds the slots and hides the
            // inventory list.
            SelectPanel(selectedPanelButton.GetComponent<Button>(), selectedPanel);
        }
    }

    public void SelectPanel(Button button, ItemPanels type)
    {
        if (selectedPanelButton != null)
        {
            selectedPanelButton.SetToggle(false);
        }

        selectedPanelButton = button.GetComponent<ToggleButton>();
        selectedPanelButton.SetToggle(true);
        selectedPanel = type;
        // Rebuilds the slot buttons for the new panel with the current character.
        Refresh(character);
    }

    void OnEnable()
    {
        // The select panel is shown and hidden along with this panel's own active state.
        if (selectPanel != null)
        {
            selectPanel.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(false);
        }
    }

    public void Show()
    {
        if (selectPanel != null)
        {
            selectPanel.SendMessage("Show");
        }
    }

    public void Hide()
    {
        if (selectPanel != null)
        {
            selectPanel.SendMessage("Hide");
        }
    }

	private void SetGoldLabel()
	{
		if (resourcePanel != null)
		{
			// Needs warband, which Init sets.
			resourcePanel.Reset();
			resourcePanel.DisplayGold(warband.gold);
		}
	}
	
	/// <summary>
	/// Sets owner, character and warband, clears selections and slot indicators, rebuilds slots,
	/// gold label and item names.
	/// </summary>
	public void Init(WarriorPanel parent, CharacterData data)
	{
		this.parent = parent;
        character = data;
        warband = GameController.GetActiveWarband();
        selectedButton = null;
        selectedSlotButton = null;
		slotIndicator = null;
        SetupSlots();

		for (int i = 0; i < slotIndicators.Count; i++)
		{
			slotIndicators[i].gameObject.SetActive(false);
		}
        // Reopens the panel last selected; SelectPanel calls Refresh, which resets the rest of the
        // view.
        SelectPanel(selectButtons[(int)selectedPanel], selectedPanel);

        SetGoldLabel();

		if (inventoryObject != null)
		{
			inventoryObject.SetActive(false);
		}

        if (character.type == WarriorType.HiredSword)
        {
            HintManager.ShowHint("hiredswordequip");
        }

		BuildItemList();
	}

	/// <summary>
	/// Merges item names from the stash, then the shop, skipping repeats; for example stash [sword,
	/// sword, helmet] and shop [helmet, axe] give [sword, helmet, axe]. RefreshInventory offers
	/// only names from this list.
	/// </summary>
	private void BuildItemList()
	{
		items.Clear();

		for (int i = 0; i < warband.stash.Count; i++)
		{
            string item = warband.stash[i].name;
			if (!items.Contains(item))
			{
				items.Add(item);
			}
		}

		for (int i = 0; i < warband.shopContents.Count; i++)
		{
			string item = warband.shopContents[i].name;

			if (!items.Contains(item))
			{
				items.Add(item);
			}
		}

        // The pouch hint is shown only when this herb is in the stash or shop.
        if (items.Contains("human_healing_herb"))
        {
            HintManager.ShowHint("pouch");
        }
	}
	
	/// <summary>
	/// The Weapons panel gets head, armour, right and left hand buttons, the Items panel one button
	/// per pouch index, and any other panel none.
	/// </summary>
	private void SetupSlots()
	{
		// Delete old slots
		for (int i = 0; i < slots.Count; i++)
		{
			// Pouch buttons are also in slots, so destroying slots covers them and pouchSlots only
			// needs clearing.
			Destroy(slots[i].gameObject);
		}
		
		slots.Clear();
        pouchSlots.Clear();

		switch (selectedPanel)
        {
			case ItemPanels.Weapons:
				slots.Add(AddSlot(ItemSlot.Head, 		character.items.GetSlotItem(ItemSlot.Head), 		loadoutGroup));
				slots.Add(AddSlot(ItemSlot.Armour, 	character.items.GetSlotItem(ItemSlot.Armour), 	loadoutGroup));
				slots.Add(AddSlot(ItemSlot.RightHand, character.items.GetSlotItem(ItemSlot.RightHand), loadoutGroup));
				slots.Add(AddSlot(ItemSlot.LeftHand, 	character.items.GetSlotItem(ItemSlot.LeftHand), 	loadoutGroup));
				break;
			case ItemPanels.Items:
            {
                for (int i = 0; i < EquipmentData.POUCH_COUNT; i++)
                {
                    // Pouch buttons are added in index order, so pouchSlots.IndexOf later yields
                    // the pouch index passed to EquipToPouch.
                    ItemButton pouchButton = AddSlot(ItemSlot.Pouch, character.items.GetPouchItem(i), loadoutGroup);
                    slots.Add(pouchButton);
                    pouchSlots.Add(pouchButton);
                }
                HintManager.ShowHint("equipitems");
			}
				break;
			default:
				break;
		}
		
		// Async load item data
		StartCoroutine(LoadSlotData());
	}
	
	/// <summary>
	/// Loads each slot's item data one at a time, then shows the loadout; RefreshInventory hides it
	/// again when the inventory list opens.
	/// </summary>
	IEnumerator LoadSlotData()
	{
		for ( int i = 0; i < slots.Count; i++ )
		{
            yield return slots[i].LoadData(slots[i].Item);
		}
		
		if (loadoutObject != null)
		{
			loadoutObject.SetActive(true);
		}
	}

	/// <summary>
	/// Returns the first slot button for the given slot, or null when the current panel has no such
	/// slot, such as a hand on the Items panel.
	/// </summary>
	private SlotItemButton GetSlotButton(ItemSlot slot)
	{
		SlotItemButton slotButton = null;

		for (int i = 0; i < slots.Count; i++)
		{
			slotButton = slots[i].gameObject.GetComponent<SlotItemButton>();
			
			if (slotButton.GetSlot() == slot)
			{
				return slotButton;
			}
		}

		return null;
	}

	/// <summary>
	/// Resets the view to the slot list for data: flags cleared, slots rebuilt, inventory hidden,
	/// selections dropped, item names rebuilt and info closed.
	/// </summary>
	public void Refresh(CharacterData data)
	{
		character = data;
		itemsVisible = false;
		infoVisible = false;
        SetupSlots();
        HideSlotIndicator();

        // ShowSlotIndicator untoggles the panel button, so it is toggled back on here.
        if (selectedPanelButton != null)
        {
            selectedPanelButton.SetToggle(true);
        }

        SetGoldLabel();

		if (inventoryObject != null)
		{
			inventoryObject.SetActive(false);
		}

        selectedButton = null;
        selectedSlotButton = null;
		BuildItemList();
		HideInfo();

        if (character.type == WarriorType.HiredSword)
        {
            HintManager.ShowHint("hiredswordequip");
        }
	}

	/// <summary>
	/// Here parent is the layout group to attach to; the owning WarriorPanel is this.parent.
	/// </summary>
	private ItemButton AddSlot(ItemSlot slot, string itemId, GameObject parent)
	{
		GameObject itemObj = Instantiate((GameObject)Resources.Load("SlotItemButton"));
		SlotItemButton itemButton = itemObj.GetComponent<SlotItemButton>();
        itemButton.Init(this, slot, itemId);
        // During tutorial step 1 the right-hand slot flashes.
        if (this.parent.inTutorial && this.parent.TutorialSeqence == 1 && slot == ItemSlot.RightHand)
        {
            Animator anim = itemObj.GetComponent<Animator>();
            anim.SetTrigger("Flash");
        }
		// Passing false keeps the prefab's local layout values rather than its world position.
		itemObj.transform.SetParent(parent.transform, false);
		return itemButton;
	}
	
	private ItemButton AddItem(string itemId, GameObject parent)
	{
		GameObject itemObj = Instantiate((GameObject)Resources.Load("InventoryItemButton"));
		ItemButton itemButton = itemObj.GetComponent<ItemButton>();
		itemButton.Init(this, itemId);
		itemObj.transform.SetParent(parent.transform, false);
		return itemButton;
	}

	/// <summary>
	/// Rebuilds the inventory list first, then optionally the avatar, and finally resets stats to
	/// the real equipment, dropping any preview.
	/// </summary>
	private IEnumerator RefreshControls(SlotItemButton slotItemButton, bool refreshAvatar = true)
	{
		yield return RefreshInventory();
		
		if (refreshAvatar == true)
		{
			RefreshAvatar(slotItemButton);
		}
	
		RefreshStats();
	}
	
	/// <summary>
	/// Lists the equipped item first, labelled as equipped, then each other name in items whose
	/// data matches the slot and whose type the character has unlocked. With no slot selected it
	/// only swaps the loadout for the empty list.
	/// </summary>
	private IEnumerator RefreshInventory()
	{
		for (int i = 0; i < inventory.Count; i++)
		{
			Destroy(inventory[i].gameObject);
		}
		inventory.Clear();

		if (loadoutObject != null)
		{
			loadoutObject.SetActive(false);
		}
		
		if (inventoryObject != null)
		{
			inventoryObject.SetActive(true);
		}

        waitIndicator.SetActive(true);

        // Yields a frame so the indicator and panel swap are drawn before item data is requested.
        yield return null;
		// Add current item as first
		if (selectedSlotButton != null)
		{
			SlotItemButton slotButton = selectedSlotButton.gameObject.GetComponent<SlotItemButton>();
			ItemSlot slot = slotButton.GetSlot();
			ItemRequest request;
			
			if (!string.IsNullOrEmpty(slotButton.Item))
			{
                // Item data loads asynchronously and is polled each frame; a null request skips
                // the item.
                request = Equipment.GetItemDataAsync(slotButton.Item);

                if (request != null)
                {
                    while (!request.isDone)
                    {
                        yield return null;
                    }

                    InventoryItemButton itemButton = (InventoryItemButton)AddItem(slotButton.Item, inventoryGroup);
                    itemButton.SetLabels(request.asset.name, Localisation.GetString("t.loadout.label.equipped"));
                    inventory.Add(itemButton);
                    yield return itemButton.LoadData(slotButton.Item);
                }
			}

			// Hired swords get a choice list only for pouch slots; for other slots they see just
			// their equipped item.
			if (character.type != WarriorType.HiredSword || slot == ItemSlot.Pouch)
            {

                // Add items if they're not already added
                for (int i = 0; i < items.Count; i++)
                {
                    request = Equipment.GetItemDataAsync(items[i]);
                    
                    if (request != null)
                    {
                        while (!request.isDone)
                        {
                            yield return null;
                        }


                        // The equipped item was already added first, so it is skipped here.
                        if (items[i] == slotButton.Item)
                        {
                            continue;
                        }

                        ItemData item = request.asset;

                        if (item.slot == slot)
                        {
                            bool valid = character.unlocks.Contains(item.type);

                            if (valid)
                            {
                                ItemButton itemButton = AddItem(items[i], inventoryGroup);
                                yield return itemButton.LoadData(items[i]);
                                inventory.Add(itemButton);
                            }
                        }
                    }
                }
			}
		}

        waitIndicator.SetActive(false);
	}
	
	/// <summary>
	/// An armour change re-inits the avatar and reloads its model; other slots only update the
	/// items on the current model.
	/// </summary>
	private void RefreshAvatar(SlotItemButton button)
	{
		if (parent.CurrentAvatar != null)
		{
            if (button.GetSlot() == ItemSlot.Armour)
            {
                parent.CurrentAvatar.Init(character);
                StartCoroutine(parent.CurrentAvatar.LoadModel());
            }
            else
            {
				parent.CurrentAvatar.UpdateItems();
            }
		}
	}

	/// <summary>
	/// Applies the selected item to a copy of the equipment so the stats panel can preview it
	/// without changing character.items.
	/// </summary>
	private void PreviewStats()
	{
		if (statsPanel != null)
		{
			EquipmentData previewEquipmentData = EquipmentData.Copy(character.items);

			if (selectedSlotButton != null && selectedButton != null)
			{
				SlotItemButton slotButton = selectedSlotButton.gameObject.GetComponent<SlotItemButton>();
				ItemSlot slot = slotButton.GetSlot();

                if (slot == ItemSlot.Pouch)
                {
                    // For example, the third pouch button has index 2 in pouchSlots and previews
                    // into pouch 2.
                    EquipmentData.EquipToPouch(previewEquipmentData, pouchSlots.IndexOf(selectedSlotButton), selectedButton.Item);
                }
                else
                {
				    EquipmentData.EquipToSlot(previewEquipmentData, slot, selectedButton.Item);
                }
				statsPanel.Init(character, previewEquipmentData);
			}
		}
	}

	/// <summary>
	/// Shows stats for the real equipment, replacing any preview.
	/// </summary>
	private void RefreshStats()
	{
		if (statsPanel != null)
		{
			statsPanel.Init(character, character.items);
		}
	}

	/// <summary>
	/// A sender with SlotItemButton is a slot and opens the inventory list for it; any other sender
	/// is an inventory entry and gets a stats preview, its info and the matching action button.
	/// </summary>
	public override void Select(GameObject gameObject)
	{
		ItemButton button = gameObject.GetComponent<ItemButton>();
		SlotItemButton slotItemButton = gameObject.GetComponent<SlotItemButton>();

		if (slotItemButton != null)
		{
			selectedSlotButton = button;
			itemsVisible = true;
            HintManager.ShowHint("items");
			// The avatar is left alone because nothing has been equipped yet.
			StartCoroutine(RefreshControls(slotItemButton, false));
			ShowSlotIndicator(slotItemButton.GetSlot());

            // Tutorial tracking
            if (parent.inTutorial && parent.TutorialSeqence == 1)
            {
			    Metrics.TutorialProgress("slotSelected");
                parent.AdvanceTutorialSequence();
            }
		}
		else
		{
			selectedButton = button;
			PreviewStats();
			ShowInfo(selectedButton.Item);
			ShowActionButton();
			
			// Toggled here while info is open; CancelInfo toggles it back.
			if (slotIndicator != null)
			{
				slotIndicator.Toggle();
			}
		}
	}

    public void ShowInfo(string item)
    {
        infoVisible = true;

        if (itemInfoPanel != null)
        {
            itemInfoPanel.Show(character, item);
        }
    }

    public void HideInfo()
    {
        infoVisible = false;

        if (itemInfoPanel != null)
        {
            itemInfoPanel.Hide();
        }
        RefreshStats();
    }

	public void CancelInfo()
	{
		HideInfo();
		if (slotIndicator != null)
		{
			slotIndicator.Toggle();
		}
	}
	
	/// <summary>
	/// Shows at most one of remove, equip or buy; needs selectedButton and selectedSlotButton set,
	/// as Select does before calling it.
	/// </summary>
	private void ShowActionButton()
	{
		HideActionButtons();
		
		string item = selectedButton.Item;
		SlotItemButton slotButton = selectedSlotButton.gameObject.GetComponent<SlotItemButton>();
        // Hired swords can act only on pouch slots.
        if (character.type == WarriorType.HiredSword && slotButton.GetSlot() != ItemSlot.Pouch)
        {
            return;
        }

		// If item is currently equipped, show remove action button
		if (selectedSlotButton.Item == item)
		{
			removeButton.gameObject.SetActive(true);
            return;
		}

		// A stash copy means equip, none means buy from the shop; for example count 0 and shop
		// cost 25 show a buy button labelled with 25.
		int count = warband.GetItemCount(item);

		if (0 < count)
		{
				if (equipButton != null)
				{
					equipButton.gameObject.SetActive(true);
				}
		}
		else
		{
			// Purchase item and activate
			if (buyButton != null)
			{
				Text buttonText = buyButton.gameObject.GetComponentInChildren<Text>();

				if (buttonText != null)
				{
                    int cost = warband.GetShopContentsCost(item);
                    buttonText.text = Localisation.GetString("t.shop.label.buy", new Dictionary<string, object>() { {"cost", cost} });
					
					buyButton.gameObject.SetActive(true);
				}
			}
		}
	}
	
	private void HideActionButtons()
	{
		if (equipButton != null)
		{
			equipButton.gameObject.SetActive(false);
		}
		
		if (buyButton != null)
		{
			buyButton.gameObject.SetActive(false);
		}

		if (removeButton != null)
		{
			removeButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Switches the title and indicator to the chosen slot and untoggles the panel button while a
	/// slot is in focus.
	/// </summary>
	private void ShowSlotIndicator(ItemSlot slot)
	{
        if (selectedPanelButton != null)
        {
            selectedPanelButton.SetToggle(false);
        }
		slotIndicator = slotIndicators[(int)slot];
		slotIndicator.gameObject.SetActive(true);
        slotIndicator.gameObject.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
		slotIndicator.SetToggle(true);
        title.text = Localisation.GetString(titleStrings[(int)slot]);
	}
	
	/// <summary>
	/// Clears the indicator, if any, and restores the inventory title.
	/// </summary>
	private void HideSlotIndicator()
	{
		if (slotIndicator != null)
		{
			slotIndicator.gameObject.SendMessage("Hide", SendMessageOptions.DontRequireReceiver);
			slotIndicator.SetToggle(false);
			slotIndicator = null;
		}
        title.text = Localisation.GetString("t.loadout.label.inventory");
	}
	
	public void Action()
	{
		TryAssignItem(selectedButton);
	}

    /// <summary>
    /// Returns the slot's item to the stash, empties the slot button, then rebuilds list, avatar
    /// and stats.
    /// </summary>
    public void ActionRemoveItem()
    {
        RemoveItem(selectedSlotButton);
        // Update inventory
        SlotItemButton slotItemButton = selectedSlotButton.GetComponent<SlotItemButton>();
        selectedSlotButton.Refresh(null);
        StartCoroutine(RefreshControls(slotItemButton));
		CancelInfo();
    }
	
	/// <summary>
	/// A stash copy is taken and equipped at once; otherwise a shop item opens a confirmation that
	/// calls Purchase, if gold covers the cost. For example gold 30 and cost 40 show the no-gold
	/// error, while gold 40 and cost 40 allow the purchase.
	/// </summary>
	private void TryAssignItem(ItemButton button)
	{
		string item = button.Item;
		
		if (0 < warband.GetItemCount(item))
		{
			// The stash copy is removed before AssignItem, which may put the previously equipped
			// item back into the stash.
			warband.RemoveItem(item);

            AssignItem(button);
            ItemUpdated(item);
		}
		else if (warband.ShopContentsContains(item))
		{
			// Buy item at cost
            int cost = warband.GetShopContentsCost(item);

            if (warband.gold >= cost)
            {
                ItemData itemData = Equipment.GetItemDataFromCache(item);
                string title = Localisation.GetString("t.dialog.title.info");
                string message = Localisation.GetString("t.loadout.dialog.buy", new Dictionary<string, object>() { { "item", Localisation.GetString("t.item.name." + itemData.name) }, { "cost", cost } });
                DialogBox.ShowDialog(title, message, DialogType.OkCancel, Purchase, null);
            }
            else
            {
				DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.shop.dialog.nogold"), DialogType.Close, null, null);
            }
		}
		else
		{
			Debug.LogWarning("item doesn't exist in shop or stash??");
		}
	}

	/// <summary>
	/// Shows the selected item on the slot button, rebuilds list, avatar and stats, and closes the
	/// info panel.
	/// </summary>
	private void ItemUpdated(string item = null)
	{
		SlotItemButton slotItemButton = selectedSlotButton.gameObject.GetComponent<SlotItemButton>();
		selectedSlotButton.Refresh(selectedButton.Item);

        StartCoroutine(RefreshControls(slotItemButton));
		CancelInfo();
	}

	/// <summary>
	/// Acts only on Ok: deducts the shop cost, records it in Metrics, removes the item from the
	/// shop when shop contents are unique, and equips it. The bought item goes straight to the slot
	/// and never enters the stash.
	/// </summary>
	public void Purchase(DialogResult result)
	{
		if (result == DialogResult.Ok)
		{
            int cost = warband.GetShopContentsCost(selectedButton.Item);
			warband.gold -= cost;
            this.purchaseSound.Play();
            ItemData itemData = Equipment.GetItemDataFromCache(selectedButton.Item);
            Metrics.GoldSpent(cost, Metrics.GetGoldTypeFromItem(itemData), itemData.name, Localisation.GetString("t.item.name." + itemData.name), itemData.type);
			
			if (GameController.flag_unique_shop_contents)
			{
				warband.RemoveShopItem(selectedButton.Item);
			}

			SetGoldLabel();
			AssignItem(selectedButton);
            ItemUpdated(selectedSlotButton.Item);
		}
	}

	/// <summary>
	/// Equips into the selected slot: any current item goes back to the stash, a two-handed
	/// conflict empties the other hand into the stash too, then character.items is updated.
	/// </summary>
	private void AssignItem(ItemButton button)
	{
		string item = button.Item;
		SlotItemButton slotButton = selectedSlotButton.gameObject.GetComponent<SlotItemButton>();

		// If item currently equipped, remove
		if (slotButton.Valid)
		{
			RemoveItem(slotButton);
		}
		
		if (slotButton.GetSlot() == ItemSlot.RightHand || slotButton.GetSlot() == ItemSlot.LeftHand)
		{
			ItemSlot otherSlot = (slotButton.GetSlot() == ItemSlot.RightHand ? ItemSlot.LeftHand : ItemSlot.RightHand);
			// Hand slots exist only on the Weapons panel, where both are built, so the other hand
			// is found.
			SlotItemButton otherSlotButton = GetSlotButton(otherSlot);

			if (otherSlotButton.Valid)
			{
				Item currItem = Equipment.GetItem(Equipment.GetItemDataFromCache(otherSlotButton.Item));
				Item newItem = Equipment.GetItem(Equipment.GetItemDataFromCache(item));
				
				// Check if new item is two-handed, remove other hand item
				if (Equipment.IsTwoHanded(currItem) || Equipment.IsTwoHanded(newItem))
				{
					RemoveItem(otherSlotButton);
					otherSlotButton.Refresh(null);
				}
			}
		}

        // Rebuilt after the stash changes so returned items appear in the next list.
        BuildItemList();

        ItemSlot slot = slotButton.GetSlot();
        if (slot == ItemSlot.Pouch)
        {
            EquipmentData.EquipToPouch(character.items, pouchSlots.IndexOf(slotButton), item);
        }
        else
        {
            EquipmentData.EquipToSlot(character.items, slot, item);
            // Achievements are checked only for non-pouch slots.
            AchievementManager.CheckEquipAchievements(character, slot, item);
        }

        equipSound.Play();
        parent.CheckEquip();

        // Tutorial tracking
        if (parent.inTutorial)
        {
            // Equipping during tutorial step 2 or 4 advances the tutorial.
            if (parent.TutorialSeqence == 2 || parent.TutorialSeqence == 4)
            {
                Metrics.TutorialProgress("weaponEquipped");
                parent.AdvanceTutorialSequence();
            }
        }
    }

    /// <summary>
    /// Returns a slot's item to the stash and empties that slot in character.items; an empty slot
    /// adds nothing to the stash but is still cleared. The button has to carry a SlotItemButton.
    /// </summary>
    public void RemoveItem(ItemButton button)
	{
		string item = button.Item;
		SlotItemButton slotButton = button.gameObject.GetComponent<SlotItemButton>();

        // Add item to warband stash if there's an item
        if (!string.IsNullOrEmpty(item))
        {
            warband.AddItem(item);
        }
        
        BuildItemList();

		ItemSlot slot = slotButton.GetSlot();
        if (slot == ItemSlot.Pouch)
        {
            EquipmentData.EquipToPouch(character.items, pouchSlots.IndexOf(slotButton), string.Empty);
        }
        else
        {
            EquipmentData.EquipToSlot(character.items, slot, string.Empty);
        }
	}
}

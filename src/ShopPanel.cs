/*
 * Builds the shop list from the active warband's stash plus its shop stock, filtered by equipment
 * slot, and lets the player buy or sell the selected item. Init wires the filter buttons, loads a
 * save when no warband is active, and starts a delayed list rebuild. Every rebuild runs as a
 * single coroutine that destroys the old buttons and then creates one button per item, waiting for
 * each button's data load. Selecting a button shows item info, the avatar and priced buy and sell
 * buttons. Buy and Sell wait on an async item data request, change gold and stash, then reselect
 * the item and rebuild the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : MenuPanel
{
    public GameObject itemList;
    public Button buyButton;
    public Button sellButton;
    public ResourcePanel resourcePanel;
    public ItemInfoPanel itemInfoPanel;
    public GameObject selectPanel;
    public GameObject itemPanel;
    public ToggleButton filterButton;
    public ItemAvatar itemAvatar;
    /// <summary>
    /// Each indicator's list position becomes its filter index, which is compared with the manifest
    /// slot cast to int and used to index the title strings.
    /// </summary>
    public List<ToggleButton> slotIndicators = new List<ToggleButton>();
    public Text title;
    public GameObject waitIndicator;
    public Transform cameraTarget;
    public AudioSource purchaseSound;

    private WarbandData warband;
    private string selectedItem = string.Empty;
    private List<ItemButton> buttons = new List<ItemButton>();
    private ToggleButton selectedButton;
    private ToggleButton selectedFilterButton;
    /// <summary>
    /// Item names for the current list: stash names first, then shop names not already present.
    /// </summary>
    private List<string> items = new List<string>();
    /// <summary>
    /// -1 shows every item; 0 or above keeps only items whose manifest slot, cast to int, equals
    /// it.
    /// </summary>
    private int filter = -1;
    private ItemManifest manifest;
    private DioramaCamera dioramaCamera;
    /// <summary>
    /// Handle of the running rebuild, kept so AddItems can stop it before starting another.
    /// </summary>
    private Coroutine addItemsRoutine;

    public override void Init()
    {
        base.Init();

        GameObject dioramaCameraObject = GameObject.FindWithTag("DioramaCamera");

        if (dioramaCameraObject)
        {
            dioramaCamera = dioramaCameraObject.GetComponent<DioramaCamera>();
        }

        // Kept for sell prices in SelectItem and StartSell.
        manifest = Equipment.GetItemManifest();

        // make sure there is an active warband available at all times
        if (GameController.GetActiveWarband() == null)
        {
            // Later lines of Init dereference warband, for example in DisplayGold(warband.gold),
            // so it must be set first.
            GameController.Instance.LoadSave();
        }

        warband = GameController.GetActiveWarband();
        // The all-items button gets index -1, and the loop gives the slot indicators 0 to Count-1.
        SetupFilterButton(filterButton, -1);

        for (int i = 0; i < slotIndicators.Count; i++)
        {
            SetupFilterButton(slotIndicators[i], i);
        }

        // The first fill waits half a second, with the wait indicator shown meanwhile.
        AddItems(0.5f);
        SetTitle();

        if (resourcePanel != null)
        {
            resourcePanel.SendMessage("Show");
            resourcePanel.Reset();
            resourcePanel.DisplayGold(warband.gold);
        }

        if (selectPanel != null)
        {
            selectPanel.SendMessage("Show");
        }

        if (itemPanel != null)
        {
            itemPanel.SendMessage("Show");
        }

        // The filter starts at -1, so the all-items button is marked selected to match;
        // FilterSelected later untoggles it through selectedFilterButton.
        filterButton.SetToggle(true);
        selectedFilterButton = filterButton;

        // Nothing is selected yet, so buy and sell stay hidden until SelectItem decides.
        buyButton.gameObject.SetActive(false);
        sellButton.gameObject.SetActive(false);

        HintManager.ShowHint("items");
    }

    /// <summary>
    /// Runs after a filter change: it rebuilds and retitles the list, clears the selection and
    /// hides the item details.
    /// </summary>
    void Refresh()
    {
        AddItems();
        SetTitle();

        if (selectedButton != null)
        {
            selectedButton.SetToggle(false);
            selectedButton = null;
        }

        itemInfoPanel.Hide();
        buyButton.gameObject.SetActive(false);
        sellButton.gameObject.SetActive(false);
        itemAvatar.Clear();

        if (itemPanel != null)
        {
            itemPanel.SendMessage("Show");
        }
    }

    /// <summary>
    /// Runs after a buy or sell. It rebuilds only the list and keeps the selection and info panel,
    /// which SelectItem has just updated.
    /// </summary>
    void RefreshItems()
    {
        AddItems();
    }

    void SetTitle()
    {
        List<string> titleStrings = new List<string>
        {
            "t.slots.label.head",
            "t.slots.label.armour",
            "t.slots.label.left",
            "t.slots.label.right",
            "t.slots.label.pouch"
        };

        // titleStrings is indexed by filter, so filter must be -1 or from 0 to 4.
        title.text = filter == -1 ? Localisation.GetString("t.slots.label.all") : Localisation.GetString(titleStrings[filter]);
    }

    void AddItems(float delay = 0.0f)
    {
        // A rebuild still waiting or loading is stopped, so only the latest one fills the list.
        if (addItemsRoutine != null)
        {
            StopCoroutine(addItemsRoutine);
        }

        addItemsRoutine = StartCoroutine(StartAddItems(delay));
    }

    /// <summary>
    /// Old buttons are destroyed before the delay, so the list stays empty while the wait indicator
    /// shows.
    /// </summary>
    IEnumerator StartAddItems(float delay)
    {
        items.Clear();
        ItemManifest manifest = Equipment.GetItemManifest();

        // reset the warband contents
        for (int i = 0; i < buttons.Count; i++)
        {
            Destroy(buttons[i].gameObject);
        }

        buttons.Clear();
        waitIndicator.SetActive(true);

        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // add items already in stash or new items for shop contents
        for (int i = 0; i < warband.stash.Count; i++)
        {
            // Stash entries are added without a duplicate check.
            string itemName = warband.stash[i].name;
            ItemManifestEntry entry = manifest.GetEntry(itemName);

            if (filter == -1)
            {
                items.Add(itemName);
            }
            else
            {
                if ((int)entry.slot == filter)
                {
                    items.Add(itemName);
                }
            }
        }

        for (int i = 0; i < warband.shopContents.Count; i++)
        {
            string itemName = warband.shopContents[i].name;
            ItemManifestEntry entry = manifest.GetEntry(itemName);

            // An item that is both owned and on sale gets one button: stash [sword] and shop
            // [sword, shield] give [sword, shield].
            if (!items.Contains(itemName))
            {
                if (filter == -1)
                {
                    items.Add(itemName);
                }
                else
                {
                    if ((int)entry.slot == filter)
                    {
                        items.Add(itemName);
                    }
                }
            }
        }

        yield return null;

        for (int i = 0; i < items.Count; i++)
        {
            // Buttons are made one at a time, each waiting for its data load before the next, and
            // the wait indicator stays on until the last one is done.
            yield return AddItemButton(items[i], itemList);
        }

        waitIndicator.SetActive(false);
    }

    IEnumerator AddItemButton(string itemId, GameObject parent)
    {
        GameObject buttonObject = Instantiate((GameObject)Resources.Load("InventoryItemButton"));
        InventoryItemButton itemButton = buttonObject.GetComponent<InventoryItemButton>();

        buttonObject.transform.SetParent(parent.transform, false);

        // The button is recorded before loading, so the next rebuild destroys it even if this
        // coroutine is stopped mid-load.
        buttons.Add(itemButton);
        itemButton.inShop = true;
        itemButton.Init(this, itemId);

        // The data load is waited on only when the button is active in the hierarchy; otherwise
        // the coroutine moves on at once.
        if (buttonObject.activeInHierarchy)
        {
            yield return itemButton.LoadData(itemId);
        }
    }

    void SetupFilterButton(ToggleButton button, int index)
    {
        Button b = button.GetComponent<Button>();
        // Passing through a method gives each listener its own button and index.
        b.onClick.AddListener(delegate { FilterSelected(button, index); });
    }

    void FilterSelected(ToggleButton button, int index)
    {
        // Clicking the filter that is already selected does nothing and skips a rebuild.
        if (selectedFilterButton == button)
        {
            return;
        }

        if (selectedFilterButton != null)
        {
            selectedFilterButton.SetToggle(false);
        }

        button.SetToggle(true);
        selectedFilterButton = button;
        filter = index;
        Refresh();
    }

    public override void Select(GameObject sender)
    {
        InventoryItemButton itemButton = sender.GetComponent<InventoryItemButton>();

        // reset all the UI buttons before selecting new
        if (selectedButton != null)
        {
            // Toggle flips the previous button off; the sender is then toggled on.
            selectedButton.Toggle();
        }

        ToggleButton toggleButton = sender.GetComponent<ToggleButton>();

        if (toggleButton != null)
        {
            toggleButton.Toggle();
            selectedButton = toggleButton;
        }

        if (dioramaCamera != null)
        {
            dioramaCamera.SetPositionRotation(cameraTarget.position, cameraTarget.rotation);
        }

        SelectItem(itemButton.Item);
    }

    public void SelectItem(string name)
    {
        selectedItem = name;

        if (itemInfoPanel != null)
        {
            itemInfoPanel.Show(null, name);
            // Buy shows only for items in the shop stock, and sell only when the stash holds at
            // least one; both are set only when itemInfoPanel exists.
            buyButton.gameObject.SetActive(warband.ShopContentsContains(name));
            sellButton.gameObject.SetActive(warband.GetStashCount(name) > 0);
        }

        if (itemAvatar != null)
        {
            itemAvatar.Init(name);
        }

        if (buyButton != null)
        {
            Text t = buyButton.gameObject.GetComponentInChildren<Text>();

            if (t != null)
            {
                // The buy price comes from the warband's shop contents, while the sell price below
                // comes from the manifest.
                int cost = warband.GetShopContentsCost(name);
                t.text = Localisation.GetString("t.shop.label.buy", new Dictionary<string, object>() { { "cost", cost } });
            }
        }

        if (sellButton != null)
        {
            Text t = sellButton.gameObject.GetComponentInChildren<Text>();
            ItemManifestEntry entry = manifest.GetEntry(name);

            if (t != null)
            {
                // Half the manifest cost, rounded to even on .5: a cost of 15 gives 7.5, which
                // becomes 8, and a cost of 5 gives 2.5, which becomes 2. StartSell pays the same
                // amount.
                int cost = Mathf.RoundToInt((float)entry.cost / 2.0f);
                t.text = Localisation.GetString("t.shop.label.sell", new Dictionary<string, object>() { { "cost", cost } });
            }
        }
    }

    public void Buy()
    {
        StartCoroutine(StartBuy());
    }

    IEnumerator StartBuy()
    {
        // The item data is fetched asynchronously and polled once per frame, because Metrics needs
        // it; a null request ends the purchase with no change.
        ItemRequest request = Equipment.GetItemDataAsync(selectedItem);

        if (request == null)
        {
            yield break;
        }

        while (!request.isDone)
        {
            yield return null;
        }

        // A second press while the request was pending finds the item already bought out of the
        // stock.
        if (!warband.ShopContentsContains(selectedItem))
        {
            yield break;
        }

        ItemData itemData = request.asset;
        int cost = warband.GetShopContentsCost(selectedItem);

        // Equal gold is enough: with 50 gold and a cost of 50, gold drops to 0.
        if (cost <= warband.gold)
        {
            warband.gold -= cost;
            purchaseSound.Play();
            Metrics.GoldSpent(cost, Metrics.GetGoldTypeFromItem(itemData), itemData.name, Localisation.GetString("t.item.name." + itemData.name), itemData.type);

            if (resourcePanel != null)
            {
                resourcePanel.Reset();
                resourcePanel.DisplayGold(warband.gold);
            }

            warband.AddItem(selectedItem);

            // Stock is removed only when the flag is set; otherwise the item stays buyable.
            if (GameController.flag_unique_shop_contents)
            {
                warband.RemoveShopItem(selectedItem);
            }

            // Reselecting recomputes buy and sell visibility and prices from the new stash and
            // stock.
            SelectItem(selectedItem);
            RefreshItems();
        }
        else
        {
            // When gold is short, only a dialog appears and nothing changes.
            DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.shop.dialog.nogold"), DialogType.Close, null, null, null);
        }
    }

    public void Sell()
    {
        StartCoroutine(StartSell());
    }

    IEnumerator StartSell()
    {
        ItemRequest request = Equipment.GetItemDataAsync(selectedItem);

        if (request == null)
        {
            yield break;
        }

        while (!request.isDone)
        {
            yield return null;
        }

        // A second press while the request was pending finds the last copy already sold.
        if (warband.GetStashCount(selectedItem) == 0)
        {
            yield break;
        }

        ItemManifestEntry entry = manifest.GetEntry(selectedItem);
        int cost = Mathf.RoundToInt((float)entry.cost / 2.0f);
        warband.gold += cost;
        purchaseSound.Play();

        if (resourcePanel != null)
        {
            resourcePanel.Reset();
            resourcePanel.DisplayGold(warband.gold);
        }

        // Gold and the resource panel are updated before the item leaves the stash.
        warband.RemoveItem(selectedItem);

        SelectItem(selectedItem);
        RefreshItems();
    }
}

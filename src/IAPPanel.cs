/*
 * Runs a store dialog that lists purchasable products, shows details for the selected one and buys
 * it with real money or with fate. ShowDialog creates the prefab, sets the filter, resource panel
 * and close callback, then calls Init. Init puts up a blocking wait canvas and starts
 * LoadProducts, which waits for the IAP manager under a 10-second abort timer. It then asks the
 * server which warbands the account owns and builds one button per matching product. Both purchase
 * paths end in Refresh, which queries ownership again and reselects the product. MeResponse sets
 * the serverResponded flag that LoadProducts and StartRefresh both poll.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class IAPPanel : MenuPanel {

    /// <summary>
    /// Bit mask of product types to list; a product is shown only if its type shares at least one
    /// bit with this mask.
    /// </summary>
    [EnumFlags]
    public GameProductType productsToDisplay;

    public GameObject buttonPrefab;
    public GameObject group;
    public GameObject emptyLabel;
    public GameObject infoGroup;
    public Text itemName;
    public Text itemDescription;
    public GameObject purchaseButton;
    public GameObject fateButton;
    public GameObject ownedGroup;
    public GameObject restoreButton;

    public ResourcePanel resourcePanel;

    public GameObject purchaseSoundPrefab;
    public AudioSource purchaseSound;

    public GameObject fateReceived;

    IAPManager iap;

    GameProduct selectedProduct;

    /// <summary>
    /// Handle to the timeout coroutine, kept so LoadProducts can stop only that routine once the
    /// IAP manager is ready.
    /// </summary>
    Coroutine abortRoutine;

    MordheimApi api;
    /// <summary>
    /// Cleared before each api.Me call and set true only by a successful MeResponse; the waiting
    /// loops check it once per frame.
    /// </summary>
    bool serverResponded;

    /// <summary>
    /// Warband bits the server reports as owned, tested against a product's value cast to
    /// WarbandType.
    /// </summary>
    WarbandType unlockedWarbands;

    UnityEngine.Events.UnityAction closeCallback;

    /// <summary>
    /// Awake has already run on Instantiate by the time the fields below are assigned.
    /// </summary>
    public static void ShowDialog(GameProductType types, UnityEngine.Events.UnityAction callback = null) {
        GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/IAPDialog"));
        IAPPanel panel = dialog.GetComponentInChildren<IAPPanel>();

        // The resource panel is optional; if no object carries the tag, every later resourcePanel
        // use is skipped.
        GameObject resources = GameObject.FindGameObjectWithTag("ResourcePanel");
        if (resources) {
            panel.resourcePanel = resources.GetComponent<ResourcePanel>();
        }

        panel.productsToDisplay = types;

        panel.closeCallback = callback;

        // Called last because Init reads resourcePanel, and the loading it starts filters by
        // productsToDisplay.
        panel.Init();
    }

    public void Awake() {
        iap = IAPManager.Instance;
        api = MordheimApi.Create();

        // If no AudioSource is assigned in the prefab, one is spawned from purchaseSoundPrefab.
        if (!purchaseSound) {
            GameObject sound = (GameObject)GameObject.Instantiate(purchaseSoundPrefab);
            purchaseSound = sound.GetComponent<AudioSource>();
        }
    }

    public override void Init() {
        base.Init();

        if(GameController.GetActiveWarband() == null) {
            GameController.Instance.LoadSave();
        }

        gameObject.SendMessage("Show", SendMessageOptions.DontRequireReceiver);

        //Hide empty product UI
        emptyLabel.SetActive(false);
        infoGroup.SetActive(false);

        if (restoreButton) {
            restoreButton.SetActive(false);
        }

        // The canvas blocks input until loading ends; the success path, the timeout and a server
        // error each hide it.
        WaitCanvas.Show();

        if (resourcePanel) {
            resourcePanel.gameObject.SendMessage("Show");
            resourcePanel.Reset();
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }

        if (fateReceived) {
            fateReceived.SetActive(false);
        }

        StartCoroutine(LoadProducts());
    }

    /// <summary>
    /// If this is not stopped within 10 seconds, it shows an error, and StopAllCoroutines also ends
    /// LoadProducts while it is still waiting.
    /// </summary>
    IEnumerator StartAbortCountdown() {
        yield return new WaitForSeconds(10.0f);

        //Show aborted dialog
        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.iapabort"), DialogType.Close);

        StopAllCoroutines();
        WaitCanvas.Hide();
    }

    IEnumerator LoadProducts() {

        //Start abort countdown
        abortRoutine = StartCoroutine(StartAbortCountdown());

        //Wait for IAP Products to be loaded
        yield return iap.WaitForInit((bool success) => {
            StopAllCoroutines();
            WaitCanvas.Hide();
        });

        //IAPManager is setup, so stop the abort.
        StopCoroutine(abortRoutine);

        serverResponded = false;
        api.Me(MeResponse);

        //Wait for server to tell us which warbands we own
        while (!serverResponded) {
            yield return null;
        }

        //Grab the list of wares
        List<GameProduct> wares = iap.GetGameProducts();
        for (int i = 0; i < wares.Count; ++i) {
            GameProduct product = wares[i];

            //Product must be available to buy
            if (!product.available) {
                continue;
            }

            //Product must be enabled for this store
            if ((productsToDisplay & product.type) == 0) {
                continue;
            }

            ProductMetadata metadata = IAPManager.GetProductMetadata(product.iap.id);

            // Products with no store metadata get no button.
            if(metadata != null) {
                GameObject button = (GameObject)GameObject.Instantiate(buttonPrefab);
                button.name = product.iap.id;
                button.transform.SetParent(group.transform, false);
                button.SetActive(true);

                ProductButton productButton = button.GetComponent<ProductButton>();
                // The button calls SelectProduct when chosen, which fills the info group.
                productButton.Init(product, metadata, SelectProduct);
            }
        }

        //Show the empty product label whilst nothing is selected
        emptyLabel.SetActive(true);

        //Wait over, so hide the blocking canvas
        WaitCanvas.Hide();

        //iOS displays a restore button
        if (Application.platform == RuntimePlatform.IPhonePlayer && restoreButton) {
            restoreButton.SetActive(true);
        }
    }

    void MeResponse(AuthStatus status, ApiError err, UserInfoResponse response) {
        // Any status other than Token counts as an error; serverResponded stays false, so the
        // waiting coroutines are stopped here rather than left polling.
        if (status != AuthStatus.Token) {
            DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.servererror"), DialogType.Close);
            StopAllCoroutines();
            WaitCanvas.Hide();
        }
        else {
            unlockedWarbands = response.account.warbands_enabled;
            serverResponded = true;
        }
    }

    void SetupPurchaseButton(GameProduct product, ProductMetadata metadata) {
        purchaseButton.SetActive(true);

        Text buttonText = purchaseButton.GetComponentInChildren<Text>();
        buttonText.text = metadata.localizedPriceString;
    }

    void SetupFateButton(GameProduct product) {
        // Shown only when fateCost is above zero; the label is still set for zero.
        fateButton.SetActive(product.fateCost > 0);

        Text buttonText = fateButton.GetComponentInChildren<Text>();
        buttonText.text = product.fateCost.ToString();
    }

    /// <summary>
    /// Refresh passes false for sendMetric, so reselecting after a purchase logs no productViewed
    /// event.
    /// </summary>
    public void SelectProduct(GameProduct product, bool sendMetric) {
       ProductMetadata metadata = IAPManager.GetProductMetadata(product.iap.id);

        //Remove blocking panel
        emptyLabel.SetActive(false);
        infoGroup.SetActive(true);

        if(metadata != null) {
            itemName.text = metadata.localizedTitle;
            itemDescription.text = metadata.localizedDescription;

            if(sendMetric) {
                Metrics.CustomEvent("productViewed", new Dictionary<string, object> {
                    {"viewedProductID", product.iap.id },
                    {"viewedProductName", metadata.localizedTitle }
                });
            }
        }

        // Only warband products can be owned; if product.value selects a bit already set in
        // unlockedWarbands, both buy buttons are hidden. Every other product type always gets
        // purchase buttons.
        bool alreadyOwns = product.type == GameProductType.Warband && (unlockedWarbands & (WarbandType)product.value) != 0;
        if (alreadyOwns) {
            ownedGroup.SetActive(true);

            //Disable purchase buttons
            purchaseButton.SetActive(false);
            fateButton.SetActive(false);
        }
        else {
            ownedGroup.SetActive(false);

            //Setup buttton for purchase
            SetupPurchaseButton(product, metadata);
            SetupFateButton(product);
        }

        // Remembered for Purchase, PurchaseWithFate and the reselection in StartRefresh.
        selectedProduct = product;
    }

    public void Purchase() {
        if(selectedProduct != null) {
            WaitCanvas.Show();

            // On success the canvas stays up until Refresh hears back from the server; on failure
            // it is hidden at once.
            IAPManager.BuyProduct(selectedProduct.iap.id, (bool success, PurchaseFailureReason reason) => {
                if(success) {
                    //Refresh the list of warbands we own, then dismiss the block
                    Refresh();
                }
                else {
                    //Business metric on IAP error
                    IAPManager.ReportPurchaseError(reason);

                    WaitCanvas.Hide();
                }
            });
        }
    }

    public void PurchaseWithFate() {
        if(selectedProduct != null) {
            WaitCanvas.Show();

            //Spend fate on an unlock
            PurchaseRequest request = new PurchaseRequest();
            request.id = selectedProduct.iap.id;

            // Fate purchases go through the game server, not the platform store.
            api.Purchase(request, (bool success) => {
                if (success) {
                    Metrics.CustomEvent("fateSpent", new Dictionary<string, object> {
                        {"spendType", "Warband"},
                        {"fateAmount", selectedProduct.fateCost},
                        {"fatePayload", WarbandTemplate.GetWarbandStringFromType((WarbandType)selectedProduct.value) }
                    });

                    //Refresh the list of warbands we own, then dismiss the block
                    Refresh();
                }
                else {
                    DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.servererror"), DialogType.Close);
                    WaitCanvas.Hide();
                }
            });
        }
    }

    public void Restore() {
        WaitCanvas.Show();

        //Ask the store to restore purchases
        iap.Restore((bool success) => {
            //If a restore fails, prompt the user
            if (!success) {
                DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.restore"), DialogType.Close);
            }

            // Hidden whether or not the restore succeeded; restore does not re-query owned
            // warbands.
            WaitCanvas.Hide();
        });
    }

    /// <summary>
    /// Runs as a coroutine because it must wait for the server's reply.
    /// </summary>
    void Refresh() {
        StartCoroutine(StartRefresh());
    }

    IEnumerator StartRefresh() {
        //Ask server for a list of warbands we own
        serverResponded = false;
        // MeResponse updates unlockedWarbands before the flag is set, so the reselection below
        // sees the new ownership.
        api.Me(MeResponse);

        //Wait for server to respond
        while(!serverResponded) {
            yield return null;
        }

        //Reveal the purchased item
        WaitCanvas.Hide();

        if (fateReceived) {
            fateReceived.SetActive(true);
        }

        // The half-second pause runs between revealing fateReceived and playing the sound.
        yield return new WaitForSeconds(0.5f);

        if (purchaseSound) {
            purchaseSound.Play();
        }

        //Update resource UI
        if (resourcePanel) {
            // Fate is read again because either purchase path may have changed it.
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }

        //Ensure we display owned on the item we bought
        SelectProduct(selectedProduct, false);
    }

    public void Close() {
        // The callback runs before the hide sequence starts, not after the dialog is destroyed.
        if(closeCallback != null) {
            closeCallback();
        }

        StartCoroutine(StartClose());
    }

    IEnumerator StartClose() {
        gameObject.SendMessage("Hide");

        yield return new WaitForSeconds(0.5f);

        // Destroys the panel's parent object after half a second, giving the Hide message that
        // long to play out.
        Destroy(transform.parent.gameObject);
    }
}

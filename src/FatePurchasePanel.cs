/*
 * Runs the Fate shop. Init shows a wait overlay and the current fate, then LoadProducts waits up
 * to 10 seconds for the store. It then lists available Fate products and preselects fate10.
 * Purchase calls the store, and on success StartRefresh waits for the server's user data before
 * playing effects and updating the fate total. selectedProduct, serverResponded and abortRoutine
 * link these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class FatePurchasePanel : MenuPanel
{
    public GameObject buttonPrefab;
    public GameObject productPanel;
    public GameObject infoPanel;
    public GameObject buyButton;
    public GameObject restoreButton;
    public GameObject group;
    public Text itemName;
    public Text itemDescription;
    public GameObject purchaseSoundPrefab;
    public AudioSource purchaseSound;
    public GameObject fateReceived;
    public GameObject coinSpawner;
    public ResourcePanel resourcePanel;
    /// <summary>
    /// Handle to the 10-second countdown, kept so LoadProducts can stop it once the store is ready.
    /// </summary>
    private Coroutine abortRoutine;
    private IAPManager iap;
    private MordheimApi api;
    private GameProduct selectedProduct;
    /// <summary>
    /// Cleared by StartRefresh and set by MeResponse; StartRefresh polls it every frame.
    /// </summary>
    private bool serverResponded;
    private FateModels fateModels;

    private void Awake()
    {
        iap = IAPManager.Instance;
        api = MordheimApi.Create();
        // With no AudioSource assigned, one is taken from a new instance of the sound prefab.
        if (!purchaseSound)
        {
            GameObject obj = (GameObject)Instantiate(purchaseSoundPrefab);
            purchaseSound = obj.GetComponent<AudioSource>();
        }

        // The received banner stays hidden until a purchase completes.
        if (fateReceived)
        {
            fateReceived.SetActive(false);
        }
    }

    public override void Init()
    {
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }

        productPanel.SetActive(false);
        infoPanel.SetActive(false);
        buyButton.SetActive(false);
        restoreButton.SetActive(false);
        WaitCanvas.Show();

        if (resourcePanel)
        {
            resourcePanel.gameObject.SendMessage("Show");
            resourcePanel.Reset();
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }

        // May find nothing; every use below checks for null first.
        fateModels = FindObjectOfType<FateModels>();

        StartCoroutine(LoadProducts());
    }

    private IEnumerator StartAbortCountdown()
    {
        // If this countdown is not stopped within 10 seconds, an error dialog is shown and every
        // coroutine on the panel is stopped, LoadProducts included.
        yield return new WaitForSeconds(10);

        DialogBox.ShowDialog(
            Localisation.GetString("t.dialog.title.error"),
            Localisation.GetString("t.iap.dialog.iapabort"),
            DialogType.Close);

        StopAllCoroutines();
        WaitCanvas.Hide();
    }

    private IEnumerator LoadProducts()
    {
        abortRoutine = StartCoroutine(StartAbortCountdown());
        // The callback stops all of this panel's coroutines, including the countdown, and hides
        // the wait overlay.
        yield return iap.WaitForInit(delegate (bool success)
        {
            StopAllCoroutines();
            WaitCanvas.Hide();
        });
        StopCoroutine(abortRoutine);

        var products = iap.GetGameProducts();
        for (int i = 0; i < products.Count; ++i)
        {
            GameProduct product = products[i];
            // A product is listed only if it is available, has the Fate bit in its type flags and
            // has store metadata.
            if (product.available && (product.type & GameProductType.Fate) != 0)
            {
                ProductMetadata metadata = IAPManager.GetProductMetadata(product.iap.id);
                if (metadata != null)
                {

                    GameObject entry = (GameObject)Instantiate(buttonPrefab);
                    entry.name = product.iap.id;
                    entry.transform.SetParent(group.transform, false);
                    entry.SetActive(true);
                    entry.GetComponent<ProductButton>().Init(product, metadata, SelectProduct);
                    // The fate10 product is preselected without a viewed metric; its button is
                    // toggled 0.1 seconds later.
                    if (product.iap.id == "fate10")
                    {
                        SelectProduct(product, false);
                        entry.GetComponent<ProductButton>().Invoke("Toggle", 0.1f);
                    }
                }
            }
        }
        WaitCanvas.Hide();

        productPanel.SetActive(true);
        productPanel.SendMessage("Show");

        // The restore option is shown only on iPhone.
        if (Application.platform == RuntimePlatform.IPhonePlayer && restoreButton)
        {
            restoreButton.SetActive(true);
        }
    }

    /// <summary>
    /// Switches the diorama even without metadata; the name, description and price appear only when
    /// metadata exists. selectedProduct is set in either case.
    /// </summary>
    public void SelectProduct(GameProduct product, bool sendMetric)
    {
        ProductMetadata metadata = IAPManager.GetProductMetadata(product.iap.id);
        if (fateModels)
        {
            fateModels.Show(product.iap.id);
        }

        if (metadata != null)
        {
            itemName.text = metadata.localizedTitle;
            itemDescription.text = metadata.localizedDescription;
            if (sendMetric)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("viewedProductID", product.iap.id);
                parameters.Add("viewedProductName", metadata.localizedTitle);
                Metrics.CustomEvent("productViewed", parameters);
            }
            SetupPurchaseButton(product, metadata);
            infoPanel.SetActive(true);
            infoPanel.SendMessage("Show");
        }

        selectedProduct = product;
    }

    private void SetupPurchaseButton(GameProduct product, ProductMetadata metadata)
    {
        buyButton.SetActive(true);
        Text text = buyButton.GetComponentInChildren<Text>();
        text.text = metadata.localizedPriceString;
    }

    public void Purchase()
    {
        // Does nothing until a product has been selected. On failure the overlay is hidden here;
        // on success StartRefresh hides it after the server replies.
        if (selectedProduct != null)
        {
            WaitCanvas.Show();
            IAPManager.BuyProduct(selectedProduct.iap.id, delegate (bool success, PurchaseFailureReason reason)
            {
                if (success)
                {
                    Refresh();
                }
                else
                {
                    IAPManager.ReportPurchaseError(reason);
                    WaitCanvas.Hide();
                }
            });
        }
    }

    public void Restore()
    {
        WaitCanvas.Show();
        // The overlay is hidden whether or not restore succeeds; only failure shows a dialog.
        iap.Restore(delegate (bool success)
        {
            if (!success)
            {
                DialogBox.ShowDialog(
                    Localisation.GetString("t.dialog.title.error"),
                    Localisation.GetString("t.iap.dialog.restore"),
                    DialogType.Close);
            }
            WaitCanvas.Hide();
        });
    }

    private void Refresh()
    {
        StartCoroutine(StartRefresh());
    }

    private IEnumerator StartRefresh()
    {
        serverResponded = false;
        api.Me(MeResponse);
        // Waits frame by frame for the server. If MeResponse reports an error, it stops all
        // coroutines, and this loop ends with them.
        while (!serverResponded)
        {
            yield return null;
        }
        WaitCanvas.Hide();

        if (fateModels)
        {
            fateModels.DisplayEffect();
        }

        if (fateReceived)
        {
            fateReceived.SetActive(true);
        }
        if (coinSpawner)
        {
            coinSpawner.SetActive(true);
        }

        // The sound plays half a second after the visual effects start.
        yield return new WaitForSeconds(0.5f);

        if (purchaseSound)
        {
            purchaseSound.Play();
        }

        resourcePanel.DisplayFate(PlayerData.GetFate());
        // Reselecting the same product refreshes its info and price text after the purchase.
        SelectProduct(selectedProduct, false);
    }

    private void MeResponse(AuthStatus status, ApiError err, UserInfoResponse response)
    {
        // Any status other than Error counts as a server response.
        if (status == AuthStatus.Error)
        {
            DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"),
            Localisation.GetString("t.iap.dialog.servererror"), DialogType.Close);

            StopAllCoroutines();
            WaitCanvas.Hide();
        }
        else
        {
            serverResponded = true;
        }
    }
}

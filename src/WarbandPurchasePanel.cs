/*
 * Shows an offer for one warband and completes the purchase, either through the platform store or
 * by spending fate through the game server. Show records the warband and a close callback. Init
 * then raises the wait canvas and starts LoadProducts, which waits for the store under a
 * ten-second abort timer and fills the panel from the matching product. Purchase and
 * PurchaseWithFate both end in StartRefresh, which waits for the player record from the server,
 * plays the unlock celebration and then calls Hide, which runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class WarbandPurchasePanel : MonoBehaviour
{
    public FadeAnim panel;
    public Text title;
    public Text description;
    public Image icon;
    public GameObject purchaseButton;
    public GameObject fateButton;
    public GameObject purchaseSoundPrefab;
    public AudioSource purchaseSound;

    public Avatar avatar;
    public GameObject warbandUnlocked;
    public ResourcePanel resourcePanel;

    /// <summary>
    /// Set by Show and invoked by every Hide, including the error and abort paths, so the caller is
    /// notified whether or not a purchase happened.
    /// </summary>
    private UnityAction callback;
    private FadeAnim fade;
    /// <summary>
    /// Handle of the running StartAbortCountdown, kept so LoadProducts can stop it once the store
    /// wait returns.
    /// </summary>
    private Coroutine abortRoutine;

    private IAPManager iap;
    private MordheimApi api;

    private WarbandType selectedWarband;
    /// <summary>
    /// Stays null until LoadProducts finds a product that has store metadata; Purchase and
    /// PurchaseWithFate do nothing while it is null.
    /// </summary>
    private GameProduct selectedProduct;

    /// <summary>
    /// Cleared at the start of StartRefresh and set only by a non-error MeResponse; StartRefresh
    /// polls it every frame.
    /// </summary>
    private bool serverResponded;

    private void Awake()
    {
        this.iap = IAPManager.Instance;
        this.api = MordheimApi.Create();

        this.fade = GetComponent<FadeAnim>();

        // When no AudioSource is assigned, one is created from the prefab, so the prefab must
        // carry an AudioSource component.
        if (!this.purchaseSound)
        {
            GameObject obj = Instantiate(this.purchaseSoundPrefab);
            this.purchaseSound = obj.GetComponent<AudioSource>();
        }

        // The unlocked banner starts hidden and is shown only by StartRefresh after a successful
        // purchase.
        if (warbandUnlocked)
        {
            warbandUnlocked.SetActive(false);
        }
    }

    public void Show(WarbandType warbandType, UnityAction callback)
    {
        // Both fields are set before Init because LoadProducts reads selectedWarband and every
        // later Hide invokes the callback.
        this.selectedWarband = warbandType;
        this.callback = callback;

        fade.Show();
        Init();
    }

    private void Init()
    {
        // The wait canvas stays up until LoadProducts finishes or one of the abort paths hides it.
        WaitCanvas.Show();

        if(resourcePanel)
        {
            resourcePanel.gameObject.SendMessage("Show");
            resourcePanel.Reset();
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }

        // Both buttons stay hidden until a product is found, so nothing can be bought while
        // products load or when no matching offer exists.
        purchaseButton.SetActive(false);
        fateButton.SetActive(false);

        StartCoroutine(LoadProducts());
    }

    public void Hide()
    {
        if(callback != null)
        {
            callback.Invoke();
        }

        panel.Hide();
        fade.Hide();
    }

    /// <summary>
    /// If the store has not answered within ten seconds, this shows an error, stops every coroutine
    /// on this component (LoadProducts included) and closes the panel.
    /// </summary>
    IEnumerator StartAbortCountdown()
    {
        yield return new WaitForSeconds(10.0f);
        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.iapabort"), DialogType.Close);
        StopAllCoroutines();
        WaitCanvas.Hide();
        Hide();
    }

    IEnumerator LoadProducts()
    {
        // Started first so that a store that never finishes initialising cannot leave the wait
        // canvas up for good.
        abortRoutine = StartCoroutine(StartAbortCountdown());

        // If this callback runs, StopAllCoroutines ends this coroutine and the countdown as well,
        // so the product lookup below is skipped and the panel closes.
        yield return iap.WaitForInit((result) =>
        {
            StopAllCoroutines();
            WaitCanvas.Hide();
            Hide();
        });

        // Reached only when the store wait returned in time; stopping the countdown keeps it from
        // closing the panel later.
        StopCoroutine(abortRoutine);

        // A match needs an available Warband product whose value equals the warband's enum number;
        // for example, a warband with enum value 3 matches only a product with value 3. The first
        // match wins.
        var product = iap.GetGameProducts().Find(x => x.available && x.type == GameProductType.Warband && x.value == (int)this.selectedWarband);
        
        if (product != null)
        {
            ProductMetadata metadata = IAPManager.GetProductMetadata(product.iap.id);
            // Without store metadata there is no price or localised text, so the panel content is
            // not shown and no product is selected.
            if (metadata != null)
            {
                selectedProduct = product;

                Metrics.CustomEvent("productViewed", new Dictionary<string, object> {
                    { "viewedProductID", product.iap.id },
                    { "viewedProductName", metadata.localizedTitle }
                });

                icon.sprite = product.icon;
                title.text = metadata.localizedTitle;
                description.text = metadata.localizedDescription;

                SetupPurchaseButton(product, metadata);
                SetupFateButton(product);
                this.panel.Show();
            }
        }

        WaitCanvas.Hide();
    }

    void SetupPurchaseButton(GameProduct product, ProductMetadata metadata)
    {
        purchaseButton.SetActive(true);
        Text buttonText = purchaseButton.GetComponentInChildren<Text>();
        buttonText.text = metadata.localizedPriceString;
    }

    void SetupFateButton(GameProduct product)
    {
        // The fate option appears only for a positive fate cost, but the label is filled either
        // way.
        fateButton.SetActive(product.fateCost > 0);
        Text buttonText = fateButton.GetComponentInChildren<Text>();
        buttonText.text = string.Format("{0}", product.fateCost);
    }

    /// <summary>
    /// Store purchase. On success it refreshes with fate set to false, so the fate display is left
    /// alone. On failure it reports the reason and drops the wait canvas, leaving the panel open
    /// for another try.
    /// </summary>
    public void Purchase()
    {
        if (this.selectedProduct != null)
        {
            WaitCanvas.Show();
            IAPManager.BuyProduct(this.selectedProduct.iap.id, (bool success, PurchaseFailureReason reason) =>
            {
                if (success)
                {
                    Refresh(false);
                }
                else
                {
                    IAPManager.ReportPurchaseError(reason);
                    WaitCanvas.Hide();
                }
            });
        }
    }

    /// <summary>
    /// The server charges the fate, identified by the store product id in the request. The metric
    /// records the cost and warband name before the refresh starts.
    /// </summary>
    public void PurchaseWithFate()
    {
        if (this.selectedProduct != null)
        {
            WaitCanvas.Show();

            PurchaseRequest request = new PurchaseRequest();
            request.id = this.selectedProduct.iap.id;
            this.api.Purchase(request, (success) =>
            {
                if (success)
                {
                    Metrics.CustomEvent("fateSpent", new Dictionary<string, object> {
                        { "spendType", "Warband" },
                        { "fateAmount", this.selectedProduct.fateCost },
                        { "fatePayload", WarbandTemplate.GetWarbandStringFromType((WarbandType)this.selectedProduct.value) }
                    });

                    Refresh(true);
                }
                else
                {
                    DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.servererror"), DialogType.Close);
                    WaitCanvas.Hide();
                }
            });
        }
    }

    private void Refresh(bool fate)
    {
        StartCoroutine(StartRefresh(fate));
    }

    /// <summary>
    /// Fetches the player record again and waits for MeResponse. If that call errors, MeResponse
    /// stops this coroutine mid-poll, so no celebration plays.
    /// </summary>
    private IEnumerator StartRefresh(bool fate)
    {
        this.serverResponded = false;
        this.api.Me(MeResponse);

        // Wait for response from server
        while(!this.serverResponded)
        {
            yield return null;
        }

        WaitCanvas.Hide();

        panel.Hide();

        avatar.Victory();

        if(warbandUnlocked)
        {
            warbandUnlocked.SetActive(true);
        }

        // The half-second pause lets the victory animation start before the sound. The later
        // one-second pause keeps the celebration on screen before Hide closes it, 1.5 seconds
        // after the server replied.
        yield return new WaitForSeconds(0.5f);

        if (this.purchaseSound)
        {
            this.purchaseSound.Play();
        }

        // The fate balance changes only for fate purchases, so only then is the display updated,
        // where the panel has one.
        if(fate && resourcePanel)
        {
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }

        yield return new WaitForSeconds(1.0f);

        Hide();
    }

    /// <summary>
    /// Any status other than Error counts as a reply. On Error the panel shows a server error,
    /// stops StartRefresh and closes through Hide.
    /// </summary>
    private void MeResponse(AuthStatus status, ApiError err, UserInfoResponse response)
    {
        if (status == AuthStatus.Error)
        {
            DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), Localisation.GetString("t.iap.dialog.servererror"), DialogType.Close);
            StopAllCoroutines();
            WaitCanvas.Hide();
            Hide();
        }
        else
        {
            this.serverResponded = true;
        }
    }
}

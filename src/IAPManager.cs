/*
 * Persistent singleton wrapping Unity IAP. It loads the product list from the core asset bundle,
 * registers each product's store ids, initializes purchasing, and routes purchases through the
 * game's server before confirming them. Awake starts Init, which runs StartProductLoad and then
 * UnityPurchasing.Initialize. The store answers through OnInitialized or OnInitializeFailed, which
 * set the static controller fields or the error state that IsInitialized, InitFailed and
 * WaitForInit read. Buy stores one callback and starts a purchase; ProcessPurchase or
 * OnPurchaseFailed later reports to it. Static helpers forward to the instance and return a
 * default when none exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using AssetBundles;

public class IAPManager:MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so the store connection outlives instances; it is non-null only after OnInitialized.
    /// </summary>
    static IStoreController storeController;
    static IExtensionProvider storeExtensionProvider;
    static IAPManager instance;
    bool initError;
    InitializationFailureReason failureReason;
    MordheimApi api;
    /// <summary>
    /// Single slot: each Buy call replaces the previous callback, and both ProcessPurchase and
    /// OnPurchaseFailed report through it.
    /// </summary>
    UnityAction<bool, PurchaseFailureReason> purchaseCallback;

    /// <summary>
    /// Set in StartProductLoad; GetGameProducts and Record read it, so they need that load to have
    /// finished.
    /// </summary>
    GameProductData gameProducts;

    public static IAPManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Uses the last dot-separated part of the application identifier; for example, "a.b.game"
    /// gives "products_game". An empty identifier falls back to a fixed name.
    /// </summary>
    public static string GetProductFile()
    {
        if(string.IsNullOrEmpty(Application.identifier) == false)
        {
            string[] parts = Application.identifier.Split(new char[] { '.' });

            return "products_" + parts[parts.Length - 1];
        }

        return "products_mordheim";
    }

    void Awake()
    {
        if (!instance)
        {
            instance = this;
            api = MordheimApi.Create();
            Init();

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    public bool InitFailed()
    {
        return initError;
    }

    public InitializationFailureReason GetFailureReason()
    {
        return failureReason;
    }

    public static void Init()
    {
        // Skips the call when already connected or when no instance exists yet.
        if (storeController == null && instance)
        {
            instance.InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        StandardPurchasingModule module = StandardPurchasingModule.Instance();
        ConfigurationBuilder builder = ConfigurationBuilder.Instance( module );

        StartCoroutine(StartProductLoad(builder));
    }

    IEnumerator StartProductLoad(ConfigurationBuilder builder)
    {
        // The asset name comes from the application identifier, so each build reads its own
        // product list.
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("core", GetProductFile(), typeof(GameProductData));

        if (operation == null)
        {
            Debug.LogError( "could not load products asset from core bundle");
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        GameProductData loadedData = operation.GetAsset<GameProductData>();
        IDs ids = null;

        for(int i = 0; i < loadedData.products.Count; ++i)
        {
            GameProduct product = loadedData.products[i];
            // Products without an IAP id are kept in gameProducts but are not registered with the
            // store.
            if(string.IsNullOrEmpty(product.iap.id) == false)
            {
                // A fresh IDs set per product maps each store name to that store's id.
                ids = new IDs();

                foreach(StoreSpecificID id in product.iap.storeIds)
                {
                    ids.Add(id.id, id.storeName);
                }

                builder.AddProduct(product.iap.id, product.iap.type, ids);
            }
        }

        gameProducts = loadedData;

        // Starts store initialization; the result arrives later through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        initError = true;
        failureReason = error;
    }

    public void OnPurchaseFailed(Product product,PurchaseFailureReason failureReason)
    {
        Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        if(purchaseCallback != null)
        {
            purchaseCallback(false, failureReason);
        }
    }

    /// <summary>
    /// Builds a PurchaseRequest from the product and its receipt JSON (Store, TransactionID,
    /// Payload) and sends it to the server. Returning Pending keeps the transaction open in the
    /// store. It is confirmed only when the server reports success, so an unconfirmed purchase
    /// stays pending.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("purchasing: " + e.purchasedProduct.transactionID);

        PurchaseRequest req = new PurchaseRequest();
        req.id = e.purchasedProduct.definition.id;
        req.price = e.purchasedProduct.metadata.localizedPrice;
        req.currency = e.purchasedProduct.metadata.isoCurrencyCode;

        var receiptMap = DeltaDNA.MiniJSON.Json.Deserialize(e.purchasedProduct.receipt) as Dictionary<string, object>;

        req.store = receiptMap["Store"] as string;
        req.transactionID = receiptMap["TransactionID"] as string;
        req.payload = receiptMap["Payload"] as string;


        // On the "google" platform the Payload is itself JSON, carrying the purchase json and
        // signature, which the request also sends.
        if(Client.GetSocialPlatform() == "google")
        {
            var payloadMap = DeltaDNA.MiniJSON.Json.Deserialize(receiptMap["Payload"] as string) as Dictionary<string, object>;

            req.json = payloadMap["json"] as string;
            req.signature = payloadMap["signature"] as string;
        }

        api.Purchase(req, (bool success) => 
        {
            if (success)
            {
                storeController.ConfirmPendingPurchase(e.purchasedProduct);
                Record(e.purchasedProduct);
            }

            if (purchaseCallback != null)
            {
                // The callback receives the server result, with Unknown passed as the reason in
                // either case.
                purchaseCallback(success, PurchaseFailureReason.Unknown);
            }
        });

        return PurchaseProcessingResult.Pending;
    }
    

    public static bool ProductOwned(string productId)
    {
        if(instance)
        {
            return instance.ProductOwnedInternal(productId);
        }

        return false;
    }

    /// <summary>
    /// A product counts as owned when the store lists it as purchasable and it is either
    /// non-consumable or has a receipt; before initialization this returns false.
    /// </summary>
    bool ProductOwnedInternal(string productId)
    {
        if (IsInitialized())
        {
            Product product = storeController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                return (product.definition.type == ProductType.NonConsumable || product.receipt != null);
            }
        }

        return false;
    }

    public static ProductMetadata GetProductMetadata(string productId)
    {
        if (instance)
        {
            return instance.GetProductMetadataInternal(productId);
        }

        return null;
    }

    ProductMetadata GetProductMetadataInternal(string productId)
    {
        if (IsInitialized())
        {
            Product product = storeController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                return product.metadata;
            }
        }

        return null;
    }

    public List<GameProduct> GetGameProducts()
    {
        return gameProducts.products;
    }

    public Product GetProduct(string productId)
    {
        if (IsInitialized())
        {
            Product product = storeController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                return product;
            }
        }

        return null;
    }

    /// <summary>
    /// Polls each frame until purchasing is initialized. On failure it shows the error dialog and
    /// calls callback with false. On success it ends without calling callback, so callers see
    /// success by the coroutine finishing.
    /// </summary>
    public IEnumerator WaitForInit(UnityAction<bool> callback)
    {
        while(IsInitialized() == false)
        {
            if(InitFailed())
            {
                ReportInitError(GetFailureReason());
                if(callback != null)
                {
                    callback(false);
                }
                yield break;
            }
            yield return null;
        }
    }

    public static void BuyProduct(string productId, UnityAction<bool, PurchaseFailureReason> callback)
    {
        if(instance)
        {
            instance.Buy(productId, callback);
        }
    }

    /// <summary>
    /// Does nothing when purchasing is not initialized or the product is unavailable.
    /// </summary>
    public void Buy(string productId, UnityAction<bool, PurchaseFailureReason> callback)
    {
        if (IsInitialized())
        {
            Product product = storeController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                purchaseCallback = callback;
                storeController.InitiatePurchase(product);
            }
        }
    }

    public void Restore(System.Action<bool> callback)
    {
        // Uses the Apple extension's RestoreTransactions; this dereferences
        // storeExtensionProvider, so it needs initialization to have completed.
        storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) =>
        {
            if (!result)
            {
                Debug.LogError("Restore Transactions failed");
            }

            if(callback != null)
            {
                callback(result);
            }
        });
    }

    void Record(Product product)
    {
        // Matches the store product to a game product by IAP id; ids with no match are not
        // recorded.
        GameProduct gameProduct = gameProducts.products.Find(x => x.iap.id == product.definition.id);
        if(gameProduct != null)
        {
            Metrics.RecordTransaction(gameProduct, product);
        }
    }

    /// <summary>
    /// Maps a purchase failure reason to a localized message and shows it in an error dialog;
    /// unlisted reasons use the server-error text.
    /// </summary>
    public static void ReportPurchaseError(PurchaseFailureReason reason)
    {
        string errorMessage = string.Empty;

        switch (reason)
        {
            case PurchaseFailureReason.PurchasingUnavailable: { errorMessage = Localisation.GetString("t.iap.dialog.purchasingunavailable"); break; }
            case PurchaseFailureReason.ProductUnavailable: { errorMessage = Localisation.GetString("t.iap.dialog.productunavailable"); break; }
            case PurchaseFailureReason.PaymentDeclined: { errorMessage = Localisation.GetString("t.iap.dialog.declined"); break; }
            case PurchaseFailureReason.SignatureInvalid: { errorMessage = Localisation.GetString("t.iap.dialog.invalidsignature"); break; }
            case PurchaseFailureReason.ExistingPurchasePending: { errorMessage = Localisation.GetString("t.iap.dialog.pending"); break; }
            case PurchaseFailureReason.UserCancelled: { errorMessage = Localisation.GetString("t.iap.dialog.cancelled"); break; }
            default: { errorMessage = Localisation.GetString("t.iap.dialog.servererror"); break; }
        }

        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), errorMessage, DialogType.Close);
    }

    public static void ReportInitError(InitializationFailureReason reason)
    {
        string errorMessage = string.Empty;

        // Only these three reasons set a message; for any other reason the dialog opens with an
        // empty message.
        switch (reason)
        {
            case InitializationFailureReason.AppNotKnown: { errorMessage = Localisation.GetString("t.iap.dialog.appunknown"); break; }
            case InitializationFailureReason.NoProductsAvailable: { errorMessage = Localisation.GetString("t.iap.dialog.noproducts"); break; }
            case InitializationFailureReason.PurchasingUnavailable: { errorMessage = Localisation.GetString("t.iap.dialog.purchasingunavailable"); break; }
        }

        DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), errorMessage, DialogType.Close);
    }

}

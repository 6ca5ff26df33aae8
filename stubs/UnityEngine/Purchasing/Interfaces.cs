// Stand-in for the UnityEngine.Purchasing interfaces (the store is not available here).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A store backend handed to ConfigurationBuilder.
    /// </summary>
    public interface IPurchasingModule
    {
    }

    /// <summary>
    /// Receives the store's answers.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    /// <summary>
    /// The initialised store: its products and purchases.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    /// <summary>
    /// A store-specific extension.
    /// </summary>
    public interface IStoreExtension
    {
    }

    /// <summary>
    /// The Apple store's extras.
    /// </summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>
    /// Gives the store-specific extensions.
    /// </summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
}

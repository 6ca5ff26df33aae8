// Stand-in for UnityEngine.Purchasing.UnityPurchasing (the store is not available here; see BillingStandIn).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Starts the store. The billing stand-in answers at once (Unity answers on a later frame):
    /// OnInitialized with every product added to the builder, or OnInitializeFailed
    /// (NoProductsAvailable) when none was added.
    /// </summary>
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (builder == null || builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            BillingStandIn store = new BillingStandIn(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }
}

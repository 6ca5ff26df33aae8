// Part of the stand-in for UnityEngine.Purchasing (the store is not available here): the billing service itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The store behind UnityPurchasing: it holds the products it was given (priced $0.99) and
    /// answers every purchase as not paid (PaymentDeclined). Only a test's own call to
    /// PayNextPurchase makes the next purchase pay; that purchase then gets a receipt
    /// {"Store":"test","TransactionID":...,"Payload":"test"} and goes to ProcessPurchase.
    /// </summary>
    public sealed class BillingStandIn : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static bool s_PayNext;

        readonly IStoreListener m_Listener;
        readonly ProductCollection m_Products;

        internal BillingStandIn(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            m_Listener = listener;
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in definitions)
            {
                ProductMetadata metadata = new ProductMetadata("$0.99", definition.id, definition.id, "USD", 0.99m);
                products.Add(new Product(definition, metadata));
            }
            m_Products = new ProductCollection(products.ToArray());
        }

        /// <summary>
        /// Makes the next purchase pay. Only a test's own call may do this; the game never does.
        /// </summary>
        public static void PayNextPurchase()
        {
            s_PayNext = true;
        }

        public ProductCollection products
        {
            get { return m_Products; }
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || m_Products.WithID(product.definition.id) != product)
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!s_PayNext)
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            s_PayNext = false;
            string transaction = Guid.NewGuid().ToString("N");
            product.transactionID = transaction;
            product.receipt = "{\"Store\":\"test\",\"TransactionID\":\"" + transaction + "\",\"Payload\":\"test\"}";
            m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>
        /// Nothing is pending on this store once a purchase has gone to ProcessPurchase.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        /// <summary>
        /// This store is every store's extension provider and its own Apple extension.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T)
            {
                return (T)(object)this;
            }
            return default(T);
        }

        /// <summary>
        /// There is nothing to restore: answers false.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

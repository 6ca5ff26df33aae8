// Stand-in for UnityEngine.Purchasing.PurchaseEventArgs (the store is not available here).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A completed payment to process.
    /// </summary>
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}

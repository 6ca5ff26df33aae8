// Stand-in for UnityEngine.Purchasing.ProductDefinition (the store is not available here).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A product's ids and type.
    /// </summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }
}

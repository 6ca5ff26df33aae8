// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder (the store is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Collects the products to register with the store.
    /// </summary>
    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The products added, in order; a repeated id is kept once.
        /// </summary>
        public IList<ProductDefinition> products
        {
            get { return m_Products.AsReadOnly(); }
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (m_Products.Find(p => p.id == id) == null)
            {
                m_Products.Add(new ProductDefinition(id, id, type));
            }
            return this;
        }
    }
}

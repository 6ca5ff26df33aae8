// Stand-in for DeltaDNA.Product (DeltaDNA analytics SDK; the real SDK is not available here).
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>
    /// What a transaction or reward holds: items, virtual currencies and a real currency amount.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Builds each part of a product as a plain dictionary keyed by analytics field names;
        /// AsDictionary leaves out a real currency that was never set and any empty list.
        /// </summary>
        private readonly List<object> items = new List<object>();
        private readonly List<object> virtualCurrencies = new List<object>();
        private Dictionary<string, object> realCurrency;

        public Product AddItem(string name, string type, int amount)
        {
            items.Add(new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } });
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            virtualCurrencies.Add(new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } });
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            realCurrency = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (realCurrency != null)
            {
                result["realCurrency"] = realCurrency;
            }
            if (items.Count > 0)
            {
                result["items"] = items;
            }
            if (virtualCurrencies.Count > 0)
            {
                result["virtualCurrencies"] = virtualCurrencies;
            }
            return result;
        }
    }
}

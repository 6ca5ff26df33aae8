// Stand-in for DeltaDNA.Params (DeltaDNA analytics SDK; the real SDK is not available here).
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>
    /// Event parameters; a later value for the same key replaces the earlier one.
    /// </summary>
    public class Params
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                Params p = pair.Value as Params;
                Product product = pair.Value as Product;
                result[pair.Key] = p != null ? p.AsDictionary() : product != null ? product.AsDictionary() : pair.Value;
            }
            return result;
        }
    }
}

// Stand-in for SimpleJSON.JSONClass (SimpleJSON plugin; the real plugin is not available here).
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// A JSON object; keys keep the order they were added in.
    /// </summary>
    public class JSONClass : JSONNode
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

        protected override bool IsNullNode
        {
            get { return false; }
        }

        /// <summary>
        /// A key that is not there gives a missing node.
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                return aKey != null && dict.TryGetValue(aKey, out node) ? node : new JSONNode();
            }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < keys.Count ? dict[keys[aIndex]] : new JSONNode(); }
            set
            {
                if (aIndex >= 0 && aIndex < keys.Count)
                {
                    dict[keys[aIndex]] = value ?? new JSONData(null);
                }
            }
        }

        public override int Count
        {
            get { return keys.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (string key in keys)
                {
                    yield return dict[key];
                }
            }
        }

        /// <summary>
        /// The keys, each as a string node (its Value is the key), in order.
        /// </summary>
        public IEnumerable<JSONNode> Properties
        {
            get
            {
                foreach (string key in keys)
                {
                    yield return new JSONData(key);
                }
            }
        }

        /// <summary>
        /// Adds the key, or replaces its value when it is already there.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null)
            {
                aKey = string.Empty;
            }

            if (!dict.ContainsKey(aKey))
            {
                keys.Add(aKey);
            }

            dict[aKey] = aItem ?? new JSONData(null);
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                WriteString(sb, keys[i]);
                sb.Append(':');
                dict[keys[i]].WriteTo(sb);
            }
            sb.Append('}');
        }
    }
}

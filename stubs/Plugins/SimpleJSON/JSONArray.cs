// Stand-in for SimpleJSON.JSONArray (SimpleJSON plugin; the real plugin is not available here).
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Keeps its elements in a list, where a null added or set becomes a JSONData holding null;
    /// WriteTo writes the elements separated by commas inside brackets.
    /// </summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        protected override bool IsNullNode
        {
            get { return false; }
        }

        /// <summary>
        /// An index out of range gives a missing node.
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONNode(); }
            set
            {
                if (aIndex >= 0 && aIndex < list.Count)
                {
                    list[aIndex] = value ?? new JSONData(null);
                }
                else
                {
                    Add(value);
                }
            }
        }

        public override int Count
        {
            get { return list.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get { return list; }
        }

        public void Add(JSONNode aItem)
        {
            list.Add(aItem ?? new JSONData(null));
        }

        /// <summary>
        /// The key is ignored: the item is appended.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            Add(aItem);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                list[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }
}

// Stand-in for SimpleJSON.JSONData (SimpleJSON plugin; the real plugin is not available here).
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// A string, or a literal (number, true, false; null when the text is null).
    /// </summary>
    public class JSONData : JSONNode
    {
        private string data;
        private readonly bool literal;

        public JSONData(string aData) : this(aData, false)
        {
        }

        internal JSONData(string aData, bool literal)
        {
            data = aData;
            this.literal = literal || aData == null;
        }

        protected override bool IsNullNode
        {
            get { return data == null; }
        }

        public override string Value
        {
            get { return data ?? string.Empty; }
            set { data = value; }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            if (data == null)
            {
                sb.Append("null");
            }
            else if (literal)
            {
                sb.Append(data);
            }
            else
            {
                WriteString(sb, data);
            }
        }
    }
}

// Stand-in for SimpleJSON.JSONNode (SimpleJSON plugin; the real plugin is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// A JSON value. Reading a key or index that is not there gives a "missing" node, which
    /// compares equal to null, has an empty Value and no children; JSON null compares equal to
    /// null too.
    /// </summary>
    public class JSONNode
    {
        private static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        /// <summary>
        /// True for a missing node and for JSON null.
        /// </summary>
        protected virtual bool IsNullNode
        {
            get { return true; }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return new JSONNode(); }
            // Writes to a missing node are dropped here. In SimpleJSON, a missing key gives a lazy
            // node, and assigning through it creates the entry on its parent.
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONNode(); }
            set { }
        }

        /// <summary>
        /// The text of a string, number or bool; empty for anything else.
        /// </summary>
        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Children
        {
            get { yield break; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }

                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float f;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
            }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        /// <summary>
        /// "true"/"false", or a number that is not zero.
        /// </summary>
        public bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b))
                {
                    return b;
                }

                // SimpleJSON counts any non-empty Value other than "true" or "false" as true. So
                // "0" or "abc" gives true there but false here, because AsDouble yields 0 for
                // them.
                return AsDouble != 0.0;
            }
        }

        /// <summary>
        /// This node when it is an array, else null.
        /// </summary>
        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        /// <summary>
        /// This node when it is an object, else null.
        /// </summary>
        public JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        /// <summary>
        /// The node as JSON text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal virtual void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }

        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON, parseOptions))
            {
                return FromElement(document.RootElement);
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Add(property.Name, FromElement(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JSONData(element.GetString());
                case JsonValueKind.Number:
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONData(element.GetRawText(), true);
                default:
                    return new JSONData(null, true);
            }
        }

        internal static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        private static bool IsNull(object o)
        {
            JSONNode node = o as JSONNode;
            return o is null || (node is not null && node.IsNullNode);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (IsNull(a) && IsNull(b))
            {
                return true;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

// Stand-in for DeltaDNA.MiniJSON.Json (MiniJSON as shipped in the DeltaDNA SDK; the real SDK is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace DeltaDNA.MiniJSON
{
    /// <summary>
    /// JSON to and from plain objects: objects are Dictionary&lt;string, object&gt;, arrays
    /// List&lt;object&gt;, numbers long or double, plus string, bool and null.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Null when the text is null or not valid JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return FromElement(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long l;
                    return element.TryGetInt64(out l) ? (object)l : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Dictionaries become objects, other collections arrays; anything else unknown is written
        /// as its ToString() text.
        /// </summary>
        public static string Serialize(object obj)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, obj);
                }
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string s)
            {
                writer.WriteStringValue(s);
            }
            else if (value is bool b)
            {
                writer.WriteBooleanValue(b);
            }
            else if (value is char c)
            {
                writer.WriteStringValue(c.ToString());
            }
            else if (value is IDictionary dictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(entry.Key.ToString());
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable list)
            {
                writer.WriteStartArray();
                foreach (object item in list)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            }
            else if (value is float || value is double)
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    // NaN and infinities become null here, whereas MiniJSON appends their "R"
                    // text, such as NaN, which is not valid JSON.
                    writer.WriteNullValue();
                }
                else
                {
                    writer.WriteRawValue(value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is decimal m)
            {
                writer.WriteNumberValue(m);
            }
            else if (value is Enum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (value is IConvertible && value.GetType().IsPrimitive)
            {
                writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteStringValue(value.ToString());
            }
        }
    }
}

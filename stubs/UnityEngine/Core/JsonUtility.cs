// Stand-in for UnityEngine.JsonUtility (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// JSON with Unity's rules: public and [SerializeField] fields of [Serializable] types (and of the top
    /// object), lists, arrays, nested objects (made when missing), enums as numbers; no properties,
    /// dictionaries or engine object references. Fields missing from the JSON keep their value.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json) || type == null)
            {
                return null;
            }
            object target = typeof(Component).IsAssignableFrom(type) ? null : SerializationRules.NewInstance(type);
            if (target == null)
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            return Read(json, target);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException("objectToOverwrite");
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            Read(json, objectToOverwrite);
        }

        // ---- reading ----

        private static object Read(string json, object target)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, parseOptions);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                ReadFields(doc.RootElement, target, 0);
            }
            return target;
        }

        private static void ReadFields(JsonElement element, object target, int depth)
        {
            foreach (FieldInfo field in SerializationRules.SerializedFields(target.GetType()))
            {
                JsonElement value;
                if (!element.TryGetProperty(field.Name, out value))
                {
                    continue;
                }
                bool ok;
                object read = ReadValue(value, field.FieldType, field.GetValue(target), depth + 1, out ok);
                if (ok)
                {
                    field.SetValue(target, read);
                }
            }
        }

        /// <summary>The value of element as type; ok is false when it does not fit (the field keeps its value).</summary>
        private static object ReadValue(JsonElement element, Type type, object current, int depth, out bool ok)
        {
            ok = false;
            // Unity's JsonUtility never creates engine objects while reading; this stub builds or
            // fills a ScriptableObject from an inline JSON object, and the next branch turns a
            // string into a placeholder prefab or a blank asset.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && element.ValueKind == JsonValueKind.Object && depth <= MaxDepth)
            {
                // A sub-asset written inline in an asset's JSON (as a template's warrior templates).
                ScriptableObject asset = current as ScriptableObject ?? ScriptableObject.CreateInstance(type);
                ReadFields(element, asset, depth);
                ok = true;
                return asset;
            }
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && element.ValueKind == JsonValueKind.String)
            {
                // A reference to a model or art, written as its name: its placeholder prefab or a blank asset.
                ok = true;
                return type == typeof(GameObject) ? Engine.CreatePlaceholder(element.GetString()) : Placeholders.NewAsset(type, element.GetString());
            }
            if (typeof(Object).IsAssignableFrom(type) || depth > MaxDepth)
            {
                return null;
            }
            if (type == typeof(string))
            {
                ok = element.ValueKind != JsonValueKind.Object && element.ValueKind != JsonValueKind.Array;
                if (element.ValueKind == JsonValueKind.String)
                {
                    return element.GetString();
                }
                return element.ValueKind == JsonValueKind.Null ? null : element.GetRawText();
            }
            if (type == typeof(bool))
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.True:
                        ok = true;
                        return true;
                    case JsonValueKind.False:
                        ok = true;
                        return false;
                    case JsonValueKind.Number:
                        ok = true;
                        return element.GetDouble() != 0;
                    case JsonValueKind.String:
                        bool parsed;
                        ok = bool.TryParse(element.GetString(), out parsed);
                        return parsed;
                }
                return null;
            }
            if (type.IsEnum)
            {
                if (element.ValueKind == JsonValueKind.Number)
                {
                    ok = true;
                    return Enum.ToObject(type, element.TryGetInt64(out long l) ? l : (long)element.GetDouble());
                }
                object named;
                if (element.ValueKind == JsonValueKind.String && Enum.TryParse(type, element.GetString(), true, out named))
                {
                    ok = true;
                    return named;
                }
                return null;
            }
            if (type.IsPrimitive)
            {
                double number;
                if (element.ValueKind == JsonValueKind.Number)
                {
                    if (type == typeof(long) && element.TryGetInt64(out long exact))
                    {
                        ok = true;
                        return exact;
                    }
                    if (type == typeof(ulong) && element.TryGetUInt64(out ulong uexact))
                    {
                        ok = true;
                        return uexact;
                    }
                    number = element.GetDouble();
                }
                else if (element.ValueKind != JsonValueKind.String || !double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return null;
                }
                try
                {
                    ok = true;
                    if (type == typeof(float))
                    {
                        return (float)number;
                    }
                    if (type == typeof(double))
                    {
                        return number;
                    }
                    if (type == typeof(char))
                    {
                        return (char)(int)number;
                    }
                    return Convert.ChangeType(Math.Truncate(number), type, CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    ok = false;
                    return null;
                }
            }
            Type element2 = SerializationRules.CollectionElement(type);
            if (element2 != null)
            {
                if (element.ValueKind != JsonValueKind.Array)
                {
                    return null;
                }
                List<object> items = new List<object>();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    bool itemOk;
                    object value = ReadValue(item, element2, null, depth + 1, out itemOk);
                    if (!itemOk)
                    {
                        value = element2.IsValueType ? Activator.CreateInstance(element2) : SerializationRules.NewInstance(element2);
                    }
                    items.Add(value);
                }
                ok = true;
                return SerializationRules.MakeCollection(type, element2, items);
            }
            if (!SerializationRules.IsSerializableType(type, false) || element.ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            object target = current ?? SerializationRules.NewInstance(type);
            if (target == null)
            {
                return null;
            }
            ReadFields(element, target, depth);
            ok = true;
            return target;
        }

        // ---- writing ----

        private static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo field in SerializationRules.SerializedFields(obj.GetType()))
            {
                // Unity writes an engine object reference as an object holding its instanceID;
                // this stub leaves such fields, and lists or arrays of them, out of the JSON
                // entirely.
                if (!Writable(field.FieldType))
                {
                    continue;
                }
                sb.Append(first ? "" : ",");
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, field.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, field.GetValue(obj), field.FieldType, pretty, depth + 1);
            }
            if (!first)
            {
                NewLine(sb, pretty, depth);
            }
            sb.Append('}');
        }

        /// <summary>Engine object references (and collections of them) are left out.</summary>
        private static bool Writable(Type type)
        {
            Type element = SerializationRules.CollectionElement(type);
            return !typeof(Object).IsAssignableFrom(element ?? type);
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float))
            {
                sb.Append(FormatReal(((float)value).ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (type == typeof(double))
            {
                sb.Append(FormatReal(((double)value).ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (type == typeof(char))
            {
                sb.Append((int)(char)value);
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (SerializationRules.CollectionElement(type) != null)
            {
                Type element = SerializationRules.CollectionElement(type);
                sb.Append('[');
                bool first = true;
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        sb.Append(first ? "" : ",");
                        first = false;
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, element, pretty, depth + 1);
                    }
                }
                if (!first)
                {
                    NewLine(sb, pretty, depth);
                }
                sb.Append(']');
            }
            else
            {
                object obj = value;
                if (obj == null && depth < MaxDepth)
                {
                    obj = SerializationRules.NewInstance(type);
                }
                if (obj == null || depth >= MaxDepth)
                {
                    sb.Append("{}");
                }
                else
                {
                    WriteObject(sb, obj, pretty, depth);
                }
            }
        }

        /// <summary>Invariant number text; whole numbers keep a ".0" and non-finite values are written as 0.</summary>
        private static string FormatReal(string text)
        {
            if (text == "NaN" || text.Contains("Infinity") || text == "∞" || text == "-∞")
            {
                return "0.0";
            }
            return text.IndexOf('.') >= 0 || text.IndexOf('E') >= 0 ? text : text + ".0";
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty)
            {
                sb.Append('\n');
                sb.Append(' ', depth * 4);
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    default:
                        if (c < 0x20)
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
    }
}

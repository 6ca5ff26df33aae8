// Part of the stand-in engine: the inspector values that scenes and prefabs would hold (not in the repository).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Reads Application.dataPath/inspector.json: an object keyed by component type name, each an object keyed by
    /// field. A number given for an array or list of engine objects is a count of blank placeholders; any other
    /// value is read with JsonUtility's rules. The "$prefabs" entry maps a Resources path to the project component
    /// that its placeholder prefab holds on a child of the root (a dialog that destroys its parent on close);
    /// "$tags" and "$layers" map a Resources path to the tag and layer of its placeholder prefab's root; "$closingClips" lists the animation clips whose last key deactivates the animated object.
    /// </summary>
    internal static class Inspector
    {
        private static Dictionary<string, JsonElement> entries;

        private static Dictionary<string, JsonElement> Entries
        {
            get
            {
                if (entries == null)
                {
                    entries = new Dictionary<string, JsonElement>();
                    string file = Path.Combine(Application.dataPath, "inspector.json");
                    if (File.Exists(file))
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                        {
                            foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                            {
                                entries[property.Name] = property.Value.Clone();
                            }
                        }
                    }
                }
                return entries;
            }
        }

        /// <summary>The component a placeholder prefab at that path holds on a child, or null.</summary>
        internal static string PrefabChild(string path)
        {
            JsonElement prefabs;
            JsonElement child;
            if (Entries.TryGetValue("$prefabs", out prefabs) && prefabs.TryGetProperty(path, out child))
            {
                return child.GetString();
            }
            return null;
        }

        /// <summary>The tag ("$tags") or layer ("$layers") of the root of a placeholder prefab at that path, or null.</summary>
        internal static string PrefabTag(string path, string key)
        {
            JsonElement tags;
            JsonElement tag;
            if (Entries.TryGetValue(key, out tags) && tags.TryGetProperty(path, out tag))
            {
                return tag.GetString();
            }
            return null;
        }

        /// <summary>Whether the clip of that state ends by deactivating its object.</summary>
        internal static bool ClosingClip(string state)
        {
            JsonElement clips;
            if (state != null && Entries.TryGetValue("$closingClips", out clips))
            {
                foreach (JsonElement clip in clips.EnumerateArray())
                {
                    if (clip.GetString() == state)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the fields that inspector.json gives for the component's type (and its project base types); an
        /// engine component gets its entry where it is a placeholder in prefab content.
        /// </summary>
        internal static void Apply(Component component, HashSet<Type> chain)
        {
            for (Type t = component.GetType(); t != null && (Placeholders.IsGameType(t) || t == component.GetType()); t = t.BaseType)
            {
                JsonElement entry;
                if (!Entries.TryGetValue(t.Name, out entry))
                {
                    continue;
                }
                StringBuilder values = new StringBuilder();
                foreach (JsonProperty property in entry.EnumerateObject())
                {
                    FieldInfo field = t.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    PropertyInfo asset = t.GetProperty(property.Name);
                    if (field == null && asset != null && asset.CanWrite && property.Value.ValueKind == JsonValueKind.String)
                    {
                        // An engine component's art (a camera's target texture): a blank asset of that name.
                        asset.SetValue(component, Placeholders.NewAsset(asset.PropertyType, property.Value.GetString()));
                    }
                    if (field == null)
                    {
                        continue;
                    }
                    Type element = SerializationRules.CollectionElement(field.FieldType);
                    if (element != null && typeof(Object).IsAssignableFrom(element) && property.Value.ValueKind == JsonValueKind.Number)
                    {
                        List<object> items = new List<object>();
                        for (int i = 0; i < property.Value.GetInt32(); i++)
                        {
                            items.Add(Placeholders.NewValue(component, element, field.Name + i, chain));
                        }
                        field.SetValue(component, SerializationRules.MakeCollection(field.FieldType, element, items));
                    }
                    else
                    {
                        values.Append(values.Length == 0 ? "{" : ",").Append(JsonSerializer.Serialize(property.Name)).Append(':').Append(property.Value.GetRawText());
                    }
                }
                if (values.Length > 0)
                {
                    JsonUtility.FromJsonOverwrite(values.Append('}').ToString(), component);
                }
            }
        }
    }
}

// Part of the stand-in engine: the inspector values that scenes and prefabs would hold (not in the repository).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Reads Application.dataPath/inspector.json: an object keyed by component type name, each an object keyed by
    /// field. A number given for an array or list of engine objects is a count of blank placeholders (an array of
    /// objects for one of components gives a placeholder for each, with those field values); an object
    /// given for a component or GameObject field sets those properties of that component (its placeholder), and of the
    /// components on its object that it names by type (a panel's FadeAnim), as a component type's own entry does for
    /// its object (a dialog's FadeAnim); a string given for a component field names the prefab it is (a placeholder
    /// prefab holding the project component of that name); any other value is
    /// read with JsonUtility's rules. The "$prefabs" entry maps a Resources path to the project component that its
    /// placeholder prefab holds on a child of the root (a dialog that destroys its parent on close);
    /// "$tags" and "$layers" map a Resources path to the tag and layer of its placeholder prefab's root; "$prefabFields"
    /// maps one to the project components its root holds (just those), keyed by type, with their field values; "$closingClips" lists the animation clips whose last key deactivates the animated object; "$onClick" maps a
    /// project component type (or "Type.field", a Button it holds) to its method that the Button on its object calls,
    /// as its prefab wires it; "$scenes"
    /// lists per scene name the objects the scene holds (see FillScene).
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

        /// <summary>
        /// What the "$prefabs" ("$tags", "$layers") entry gives for a placeholder prefab at that path: the component
        /// it holds on a child (the tag, the layer of its root), or null.
        /// </summary>
        internal static string PrefabValue(string path, string key)
        {
            JsonElement paths;
            JsonElement value;
            if (Entries.TryGetValue(key, out paths) && paths.TryGetProperty(path, out value))
            {
                return value.GetString();
            }
            return null;
        }

        /// <summary>
        /// Puts on a placeholder prefab's root the project components that "$prefabFields" gives for its path, with their
        /// field values; the root then holds just those (and a trigger script's collider), so a lookup of another adds none.
        /// </summary>
        internal static void FillPrefab(GameObject prefab, string path)
        {
            JsonElement paths;
            JsonElement components;
            if (Entries.TryGetValue("$prefabFields", out paths) && paths.TryGetProperty(path, out components))
            {
                foreach (JsonProperty component in components.EnumerateObject())
                {
                    JsonUtility.FromJsonOverwrite(component.Value.GetRawText(), prefab.GetComponent(Placeholders.GameType(component.Name, typeof(Component))));
                }
                prefab.placeholder = false;
            }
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

        /// <summary>A project or engine component type by its name, or null.</summary>
        private static Type ComponentType(string name)
        {
            return Placeholders.GameType(name, typeof(Component)) ?? typeof(Object).Assembly.GetType("UnityEngine." + name) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + name);
        }

        /// <summary>
        /// A component that "$onClick" names (or whose project base type it names) gets the Button on its object (or
        /// on the object of its field named after the dot) wired to that method, as the inspector wires it; a Button
        /// is added where the object has none.
        /// </summary>
        internal static void WireClick(Behaviour behaviour)
        {
            JsonElement wiring;
            JsonElement method;
            if (!Entries.TryGetValue("$onClick", out wiring))
            {
                return;
            }
            for (Type t = behaviour.GetType(); t != null && Placeholders.IsGameType(t); t = t.BaseType)
            {
                foreach (JsonProperty entry in wiring.EnumerateObject())
                {
                    string[] names = entry.Name.Split('.');
                    if (names[0] != t.Name)
                    {
                        continue;
                    }
                    GameObject go = behaviour.go;
                    if (names.Length > 1)
                    {
                        Object held = t.GetField(names[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(behaviour) as Object;
                        go = held as GameObject ?? (held as Component)?.go;
                    }
                    MethodInfo click = behaviour.GetType().GetMethod(entry.Value.GetString(), Type.EmptyTypes);
                    UI.Button button = go.FindComponent(typeof(UI.Button)) as UI.Button ?? (UI.Button)go.AddComponentInternal(typeof(UI.Button), null);
                    button.onClick.AddListener(() => click.Invoke(behaviour, null));
                }
            }
        }

        /// <summary>
        /// Creates the objects that "$scenes" lists for a scene being loaded: each has a name, a tag, a layer, a position
        /// (local to its parent), its children (entries of the same form) and its components keyed by type name (an engine
        /// type's name under UnityEngine, as UI.Text) with their field values, which are set before Awake; a string given for a component field
        /// names the scene object that holds it. A string in the list names another entry of "$scenes" whose objects
        /// the scene holds too (maps that share a layout). Awake runs once all are in place, in the listed order.
        /// </summary>
        internal static void FillScene(string scene)
        {
            JsonElement scenes;
            JsonElement objects;
            if (!Entries.TryGetValue("$scenes", out scenes) || !scenes.TryGetProperty(scene, out objects))
            {
                return;
            }
            // As a scene file loads, every object is in place and active before the first Awake.
            SceneRecord record = SceneManager.ActiveRecord;
            record.loaded = false;
            List<KeyValuePair<GameObject, JsonElement>> placed = new List<KeyValuePair<GameObject, JsonElement>>();
            Place(scenes, objects, null, placed);
            Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();
            List<KeyValuePair<Component, JsonElement>> added = new List<KeyValuePair<Component, JsonElement>>();
            foreach (KeyValuePair<GameObject, JsonElement> entry in placed)
            {
                named[entry.Key.name] = entry.Key;
                foreach (JsonProperty property in entry.Value.EnumerateObject())
                {
                    Type type = ComponentType(property.Name);
                    if (type != null)
                    {
                        added.Add(new KeyValuePair<Component, JsonElement>(entry.Key.AddComponentInternal(type, null, false), property.Value));
                    }
                }
            }
            foreach (KeyValuePair<Component, JsonElement> entry in added)
            {
                Component c = entry.Key;
                foreach (JsonProperty value in entry.Value.EnumerateObject())
                {
                    FieldInfo field = c.GetType().GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field == null)
                    {
                        continue;
                    }
                    if (value.Value.ValueKind == JsonValueKind.String && typeof(Component).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(c, named[value.Value.GetString()].GetComponent(field.FieldType));
                    }
                    else if (!Placeholders.IsGameType(c.GetType()))
                    {
                        // An engine component's own serialized state (a collider's size), by its field name.
                        field.SetValue(c, JsonSerializer.Deserialize(value.Value.GetRawText(), field.FieldType, new JsonSerializerOptions { IncludeFields = true }));
                    }
                }
                if (Placeholders.IsGameType(c.GetType()))
                {
                    Placeholders.Fill(c, null);
                    JsonUtility.FromJsonOverwrite(entry.Value.GetRawText(), c);
                }
            }
            record.loaded = true;
            foreach (GameObject root in record.roots.ToArray())
            {
                Lifecycle.Activate(root);
            }
        }

        /// <summary>Creates the listed objects under parent, and their children.</summary>
        private static void Place(JsonElement scenes, JsonElement objects, Transform parent, List<KeyValuePair<GameObject, JsonElement>> placed)
        {
            foreach (JsonElement entry in objects.EnumerateArray())
            {
                if (entry.ValueKind == JsonValueKind.String)
                {
                    Place(scenes, scenes.GetProperty(entry.GetString()), parent, placed);
                    continue;
                }
                string name = entry.GetProperty("name").GetString();
                GameObject go = parent == null ? new GameObject(name) : new GameObject(name, parent, false);
                placed.Add(new KeyValuePair<GameObject, JsonElement>(go, entry));
                foreach (JsonProperty property in entry.EnumerateObject())
                {
                    switch (property.Name)
                    {
                        case "tag":
                            go.tag = property.Value.GetString();
                            break;
                        case "layer":
                            go.layer = LayerMask.NameToLayer(property.Value.GetString());
                            break;
                        case "position":
                            go.transform.localPosition = JsonUtility.FromJson<Vector3>(property.Value.GetRawText());
                            break;
                        case "children":
                            Place(scenes, property.Value, go.transform, placed);
                            break;
                    }
                }
            }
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
                        // Another component that its object holds (a dialog's FadeAnim), keyed by type.
                        SetComponent(component.go, property);
                        continue;
                    }
                    if (!Placeholders.IsGameType(t))
                    {
                        // An engine component's own serialized state (a character's capsule), by its field name.
                        field.SetValue(component, JsonSerializer.Deserialize(property.Value.GetRawText(), field.FieldType, new JsonSerializerOptions { IncludeFields = true }));
                        continue;
                    }
                    Type element = SerializationRules.CollectionElement(field.FieldType);
                    bool listed = property.Value.ValueKind == JsonValueKind.Array && typeof(Component).IsAssignableFrom(element ?? typeof(object));
                    if (element != null && typeof(Object).IsAssignableFrom(element) && (property.Value.ValueKind == JsonValueKind.Number || listed))
                    {
                        List<object> items = new List<object>();
                        for (int i = 0; i < (listed ? property.Value.GetArrayLength() : property.Value.GetInt32()); i++)
                        {
                            items.Add(Placeholders.NewValue(component, element, field.Name + i, chain));
                            if (listed && items[i] is Component item)
                            {
                                JsonUtility.FromJsonOverwrite(property.Value[i].GetRawText(), item);
                                SetProperties(item, property.Value[i]);
                            }
                        }
                        field.SetValue(component, SerializationRules.MakeCollection(field.FieldType, element, items));
                    }
                    else if ((typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(GameObject)) && property.Value.ValueKind == JsonValueKind.Object)
                    {
                        Object target = field.GetValue(component) as Object;
                        if (Object.IsNull(target))
                        {
                            target = Placeholders.NewValue(component, field.FieldType, field.Name, chain);
                            field.SetValue(component, target);
                        }
                        SetProperties(target, property.Value);
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && property.Value.ValueKind == JsonValueKind.String)
                    {
                        // A prefab that the component copies, by its name: its placeholder prefab (no scene object).
                        field.SetValue(component, Placeholders.Prefab(property.Value.GetString()).GetComponent(field.FieldType));
                    }
                    else
                    {
                        values.Append(values.Length == 0 ? "{" : ",").Append(JsonSerializer.Serialize(property.Name)).Append(':').Append(property.Value.GetRawText());
                    }
                }
                if (values.Length > 0)
                {
                    JsonUtility.FromJsonOverwrite(values.Append('}').ToString(), component);
                    using (JsonDocument given = JsonDocument.Parse(values.ToString()))
                    {
                        FillNested(component, component, given.RootElement, component.GetType().Name, chain);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the properties that the JSON object gives on a placeholder component (a slider's range, an image's colour);
        /// an object keyed by a component type gives that component on its object, with its properties (a colour button's
        /// Image, a panel's FadeAnim).
        /// </summary>
        private static void SetProperties(Object target, JsonElement settings)
        {
            foreach (JsonProperty setting in settings.EnumerateObject())
            {
                PropertyInfo member = target.GetType().GetProperty(setting.Name);
                if (member != null)
                {
                    member.SetValue(target, JsonSerializer.Deserialize(setting.Value.GetRawText(), member.PropertyType, new JsonSerializerOptions { IncludeFields = true }));
                }
                else
                {
                    SetComponent(target as GameObject ?? ((Component)target).go, setting);
                }
            }
        }

        /// <summary>Where the setting names a component type, that component on the object (added where it has none) gets its properties.</summary>
        private static void SetComponent(GameObject go, JsonProperty setting)
        {
            Type type = setting.Value.ValueKind == JsonValueKind.Object ? ComponentType(setting.Name) : null;
            if (type != null)
            {
                SetProperties(go.FindComponent(type) ?? go.AddComponentInternal(type, null), setting.Value);
            }
        }

        /// <summary>
        /// Inside a value read from JSON (a list of [Serializable] items, say), a string given for a field of an
        /// engine-object type names the project component that a placeholder child for it holds.
        /// </summary>
        private static void FillNested(Component component, object value, JsonElement json, string name, HashSet<Type> chain)
        {
            if (json.ValueKind == JsonValueKind.Array && value is IList list)
            {
                for (int i = 0; i < list.Count && i < json.GetArrayLength(); i++)
                {
                    FillNested(component, list[i], json[i], name + i, chain);
                }
            }
            else if (json.ValueKind == JsonValueKind.Object && value != null)
            {
                foreach (FieldInfo field in SerializationRules.SerializedFields(value.GetType()))
                {
                    JsonElement given;
                    if (!json.TryGetProperty(field.Name, out given))
                    {
                        continue;
                    }
                    // A model or art name that JsonUtility already read into a placeholder prefab or asset stays.
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && given.ValueKind == JsonValueKind.String && Object.IsNull(field.GetValue(value) as Object))
                    {
                        Type type = Placeholders.GameType(given.GetString(), field.FieldType) ?? field.FieldType;
                        field.SetValue(value, Placeholders.NewValue(component, type, name + "." + field.Name, chain));
                    }
                    else if (!typeof(Object).IsAssignableFrom(field.FieldType))
                    {
                        FillNested(component, field.GetValue(value), given, name + "." + field.Name, chain);
                    }
                }
            }
        }
    }
}

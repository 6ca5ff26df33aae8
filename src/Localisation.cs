/*
 * Holds key-to-text tables loaded from the translation asset bundle: a default English table and
 * one for the chosen language, searched language first. Init creates the persistent singleton, and
 * Load, run after it, fills the default table then switches to the language saved in PlayerPrefs.
 * A switch reloads the language table and refreshes every registered LocalisedText.
 */
using UnityEngine;
using AssetBundles;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Text;

public class Localisation : MonoBehaviour
{
	static string defaultLang = "en";
	private string currentLang = "en";

	private static Localisation instance;

	private JSONNode defaultKeys;
	private JSONNode translationKeys;

	List<LocalisedText> references = new List<LocalisedText> ();

	public static void Init()
	{
		if (instance == null)
		{
			instance = new GameObject("Localisation").AddComponent<Localisation>();
			GameObject.DontDestroyOnLoad(instance.gameObject);
		}
	}

	IEnumerator LoadDefaultConfig(string lang)
	{
		// On a null operation the previously loaded table stays in place.
		AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("translation", "translation_" + lang, typeof(TextAsset));
		if(operation == null)
		{
			Debug.LogError("failed to load translation_" + lang + " from translation bundle");
			yield break;
		}

		while(!operation.IsDone())
			yield return null;

		TextAsset asset = operation.GetAsset<TextAsset>();
		defaultKeys = JSONNode.Parse(asset.text);
	}

	IEnumerator LoadConfig(string lang)
	{
		AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("translation", "translation_" + lang, typeof(TextAsset));
		if(operation == null)
		{
			Debug.LogError("failed to load translation_" + lang + " from translation bundle");
			yield break;
		}
		
		while(!operation.IsDone())
			yield return null;
		
		TextAsset asset = operation.GetAsset<TextAsset>();
		translationKeys = JSONNode.Parse(asset.text);
	}

	public static IEnumerator Load()
	{
		yield return instance.LoadDefaultConfig(defaultLang);

		string savedLang = PlayerPrefs.GetString("lang", "en");
		yield return instance.SwitchLanguage(savedLang);
	}

	IEnumerator SwitchLanguage(string lang)
	{
		// currentLang starts as en, so when the saved language is en no language table loads and
		// lookups use the default table.
		if (currentLang == lang)
		{
			yield break;
		}
		
		currentLang = lang;
		// Stored before loading, so the choice persists even if the load fails.
		PlayerPrefs.SetString("lang", lang);
		
		yield return LoadConfig(lang);

		this.UpdateReferences();
	}

	public static void SetLanguage(string lang)
	{
		if (instance != null)
		{
			instance.StartCoroutine(instance.SwitchLanguage(lang));
		}
	}

	public static string GetString(string key)
	{
		return Localisation.GetString(key, null);
	}

	public static string GetString(string key, Dictionary<string,object> args)
	{
		// A missing key and a missing instance both yield an empty string, never null.
		string text = (instance != null) ? instance.Get(key, args) : string.Empty;
		return (!string.IsNullOrEmpty(text)) ? text : string.Empty;
	}

	static bool KeyExists(JSONNode node, string key)
	{
		return node != null && node[key] != null;
	}

	string Get(string key, Dictionary<string, object> args)
	{
		// Underscores become dots, e.g. "menu_play" is looked up as "menu.play".
		key = key.Replace("_", ".");
		if (KeyExists(translationKeys, key))
		{
			return this.Prepare(translationKeys[key], args);
		}
		else if (KeyExists(defaultKeys, key))
		{
			return this.Prepare(defaultKeys[key], args);
		}

		return null;
	}

	string Prepare(JSONNode node, Dictionary<string,object> args)
	{
		JSONArray array = node.AsArray;

		if (array != null)
		{
			// Array values are joined with newlines, e.g. ["A", "B"] gives "A\nB", before
			// arguments are substituted.
			return ApplyArguments(Combine(array), args);
		}
		else
		{
			return ApplyArguments(node.Value, args);
		}
	}

	string Combine(JSONArray array)
	{
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i<array.Count; i++)
		{
			sb.Append(array[i].Value);
			if (i < array.Count-1)
				sb.Append("\n");
		}

		return sb.ToString();
	}

	string ApplyArguments(string text, Dictionary<string,object> args)
	{
		if(args != null && args.Count > 0)
		{
			var it = args.Keys.GetEnumerator();
			while(it.MoveNext())
			{
				object value = args[it.Current];
				string key = it.Current;

				// Placeholders are written __name__, e.g. args {count: 3} turn "__count__ coins"
				// into "3 coins".
				text = text.Replace("__" + key + "__", value.ToString());
			}
		}

		return text;
	}

	public static void AddReference(LocalisedText reference)
	{
		// Duplicates are ignored; each registered text is refreshed after every language switch.
		if (instance != null && !instance.references.Contains (reference)) {
			instance.references.Add (reference);
		}
	}

	public static void RemoveReference(LocalisedText reference)
	{
		if (instance != null && instance.references.Contains (reference)) {
			instance.references.Remove (reference);
		}
	}

	void UpdateReferences() {
		foreach (var reference in references) {
			reference.UpdateText ();
		}
	}
}

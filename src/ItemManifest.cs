/*
 * Asset listing item manifest entries; GetEntry returns the first entry with the given name, or
 * null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[CreateAssetMenu(fileName="itemmanifest", menuName="Core/Item Manifest", order=3)]
public class ItemManifest : ScriptableObject {
	public List<ItemManifestEntry> entries;

	public ItemManifestEntry GetEntry(string name) {
		return entries.Find(x => x.name == name);
	}
}

/*
 * Persists warbands as one JSON file per slot and player settings as a single JSON file under the
 * app's persistent data path. Each warband save carries a hash of its own JSON in its crc field,
 * and ValidateSaveSlot recomputes that hash. LoadWarbandData refuses slots that fail validation,
 * then repairs what it loads against the item manifest and the warband templates. ValidateSaveData
 * walks every slot as a coroutine and pauses on each corrupted one until the dialog callback
 * clears the shared displayingError flag.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveData {
	public const int MAX_SAVE_SLOTS = 3;
	public const int VERSION = 17;

	/// <summary>
	/// Set when a corruption dialog opens and cleared by DialogResultCallback; ValidateSaveData
	/// waits on it, so only one dialog shows at a time.
	/// </summary>
	static bool displayingError;
	/// <summary>
	/// Corrupted slots are deleted only when this is true.
	/// </summary>
	static bool deleteCorrupted;

	public static bool WarbandDataExists(int slot) {
		string path = Application.persistentDataPath + "/warband" + slot + ".json";
		return File.Exists(path);
	}

	/// <summary>
	/// Slots outside 0 to MAX_SAVE_SLOTS - 1 are ignored without a message; write failures are
	/// logged, not thrown.
	/// </summary>
	public static void SaveWarbandData(int slot, WarbandData warband) {
		if (slot < 0 || (slot >= MAX_SAVE_SLOTS)) {
			return;
		}

		string path = Application.persistentDataPath + "/warband" + slot + ".json";
		try {
			using (StreamWriter sr = new StreamWriter(path)) {
				// The hash is taken over the JSON with an empty crc, then stored, and the object
				// is serialized again, so the file holds its own hash; ValidateSaveSlot gets the
				// hashed text back by deleting the hash string.
				warband.crc = string.Empty;
				string json = JsonUtility.ToJson(warband, true);
				string hash = Api.GetHash(json);
				warband.crc = hash;

				json = JsonUtility.ToJson(warband, true);
				sr.Write(json);
			}
		}catch (Exception e) {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// When false, validation only checks that the file deserializes.
	/// </summary>
	static bool checkHash = true;

	/// <summary>
	/// Returns true for out-of-range slots and for missing files, so only an existing file that
	/// fails to parse or fails the hash counts as invalid.
	/// </summary>
	public static bool ValidateSaveSlot(int slot) {
		if (slot < 0 || (slot >= MAX_SAVE_SLOTS)) {
			return true;
		}

		string path = Application.persistentDataPath + "/warband" + slot + ".json";
		if (File.Exists(path)) {
			using (StreamReader sr = new StreamReader(path)) {
				try{
					string json = sr.ReadToEnd();
					JsonUtility.FromJson<WarbandData>(json);

					if (checkHash) {
						JSONNode jsonNode = JSON.Parse(json);
						string hash = jsonNode["crc"].Value;
						// Deleting the hash text turns the stored crc value back into the empty
						// crc that was hashed on save, so an unchanged file hashes to the same
						// value.
						json = json.Replace(hash, string.Empty);
						string crc = Api.GetHash(json);
						if (crc != hash) {
							throw new SaveHashMismatchException("crc mismatch");
						}
					}
				}catch (Exception e) {
					Debug.LogException(e);
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Each invalid slot shows a dialog, and the loop yields every frame until that dialog's
	/// callback fires before it moves on to the next slot.
	/// </summary>
	public static IEnumerator ValidateSaveData() {
		int slot = 0;
		while (slot < MAX_SAVE_SLOTS) {
			bool validData = ValidateSaveSlot(slot);
			if (!validData) {
				DialogBox.ShowDialog("Error", "Slot " + slot + " is corrupted\n The data has been deleted",
					DialogType.Close, DialogResultCallback);

				if (deleteCorrupted) {
					DeleteWarbandData(slot);
				}

				displayingError = true;
			}

			while (displayingError) {
				yield return null;
			}

			slot++;
		}
	}

	static void DialogResultCallback(DialogResult result) {
		displayingError = false;
	}

	/// <summary>
	/// Returns null for a slot that fails validation, for a missing file and for any exception
	/// while loading or repairing. An out-of-range slot passes validation but is skipped, so it
	/// also yields null.
	/// </summary>
	public static WarbandData LoadWarbandData(int slot) {
		WarbandData warband = null;
		if (!ValidateSaveSlot(slot)) {
			return null;
		}else if (slot >= 0 && (slot < MAX_SAVE_SLOTS)) {
			string path = Application.persistentDataPath + "/warband" + slot + ".json";
			if (File.Exists(path)) {
				using (StreamReader sr = new StreamReader(path)) {
					try{
						string json = sr.ReadToEnd();
						warband = JsonUtility.FromJson<WarbandData>(json);
						warband.name = GameController.StripPunctuation(warband.name);
						// A totalShards of -1 is treated as unset: the stored shard count becomes
						// the total and the current count restarts at zero.
						if (warband.totalShards == -1) {
							warband.totalShards = warband.shards;
							warband.shards = 0;
						}
						// Here too, -1 means unset, and the current character count seeds the
						// value.
						if (warband.highestCharacterCount == -1) {
							warband.highestCharacterCount = warband.GetCharacterCount();
						}
						// fix invalid items
						ItemManifest manifest = Equipment.GetItemManifest();
						// Names are collected first and cleared afterwards, so the stash is not
						// modified while it is being walked.
						List<string> invalidItems = new List<string>();
						for (int i = 0; i < warband.stash.Count; ++i) {
							string item = warband.stash[i].name;
							ItemManifestEntry entry = manifest.GetEntry(item);
							if (entry == null) {
								invalidItems.Add(item);
							}
						}
						for (int i = 0; i < invalidItems.Count; ++i) {
							warband.ClearItem(invalidItems[i]);
						}
						// remove invalid items from shop
						invalidItems.Clear();
						for (int i = 0; i < warband.shopContents.Count; ++i) {
							string item = warband.shopContents[i].name;
							ItemManifestEntry entry = manifest.GetEntry(item);
							if (entry == null) {
								invalidItems.Add(item);
							}
						}
						// A duplicated invalid name is collected once per occurrence, so each pass
						// removes one copy until all of them are gone.
						foreach(string s in invalidItems) {
							ShopItemData shopItem = warband.shopContents.Find(x => x.name == s);
							if (shopItem != null) {
								warband.shopContents.Remove(shopItem);
							}
						}
						// The template looked up by the warband's type is attached to the warband
						// and reused for every character refresh below.
						WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(warband.type);
						warband.SetTemplate(warbandTemplate);
						// remove dead warriors
						List<CharacterData> dead = new List<CharacterData>();
						for (int i = 0; i < warband.characters.Count; ++i) {
							if (warband.characters[i].dead) {
								dead.Add(warband.characters[i]);
							}
						}
						for (int i = 0; i < dead.Count; ++i) {
							warband.characters.Remove(dead[i]);
						}
						// remember to update the character data from template as it may have changed
						for (int i = 0; i < warband.characters.Count; ++i) {
							RefreshCharacterData(warbandTemplate, warband.characters[i]);
						}
						for (int i = 0; i < warband.hires.Count; ++i) {
							RefreshCharacterData(warbandTemplate,warband.hires[i]);
						}
					}catch (Exception e) {
						Debug.LogException(e);
						warband = null;
					}
				}
			}
		}

		return warband;
	}
		
	/// <summary>
	/// Rebuilds a character's template-derived data: trees, unlocks and mental state are copied
	/// from its warrior template, while skills and equipped items are kept but pruned. Trees must
	/// be set before ValidateSkills, which searches them. ValidateSkills must run before
	/// RefreshItemUnlocks, which reads each remaining skill's unlocks without a null check.
	/// </summary>
	public static void RefreshCharacterData(WarbandTemplateData warbandTemplate, CharacterData data) {
		WarriorTemplateData warriorTemplate = warbandTemplate.GetWarriorTemplate(data.template);
		data.nick = GameController.StripPunctuation(data.nick);
		if (data.warband == WarbandType.None) {
			data.warband = warbandTemplate.type;
		}
		// A head of -1 means no model has been chosen yet; head and hair are rolled together only
		// then, so existing looks are kept.
		if (data.head == -1) {
			data.head = warriorTemplate.RandomHeadModel();
			data.hair = warriorTemplate.RandomHairModel();
		}
		data.mentalState = warriorTemplate.mentalState;
		// skills
		data.trees.Clear();
		data.trees.AddRange(warriorTemplate.trees);
		Skills.ValidateSkills(data);
		// abilities
		data.unlocks.Clear();
		// itemLevels must be emptied because RefreshItemUnlocks raises a level once per matching
		// skill each time it runs; without the clear, every load would stack the levels again.
		data.itemLevels.Clear();
		data.unlocks.AddRange(warriorTemplate.unlocks);
		Skills.RefreshItemUnlocks(data);
		// automatically remove invalid items
		ItemManifest manifest = Equipment.GetItemManifest();
		// Unknown equipped items are blanked rather than removed, which keeps the slot and pouch
		// lists the same length.
		for (int i = 0; i < data.items.slots.Count; ++i) {
			string item = data.items.slots[i].item;
			if (!string.IsNullOrEmpty(item)) {
				ItemManifestEntry entry = manifest.GetEntry(item);
				if (entry == null) {
					data.items.slots[i].item = string.Empty;
				}
			}
		}
		for (int i = 0; i < data.items.pouches.Count; ++i) {
			string item = data.items.pouches[i].item;
			if (!string.IsNullOrEmpty(item)) {
				ItemManifestEntry entry = manifest.GetEntry(item);
				if (entry == null) {
					data.items.pouches[i].item = string.Empty;
				}
			}
		}
	}

	public static void DeleteWarbandData(int slot) {
		try{
    		if (WarbandDataExists(slot)) {
				string path = Application.persistentDataPath + "/warband" + slot + ".json";
				File.Delete (path);
			}
		}catch (Exception e) {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Stamps the current VERSION into the data before writing; failures are logged, not thrown.
	/// </summary>
	public static void SavePlayerData(PlayerData player) {
		string path = Application.persistentDataPath + "/playerData.json";
		try{
			using (StreamWriter sr = new StreamWriter(path)) {
				player.version = VERSION;
				string json = JsonUtility.ToJson(player, true);
				sr.Write(json);
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}	
	}

	/// <summary>
	/// Falls back to a fresh PlayerData when the file is missing or when reading or parsing throws.
	/// </summary>
	public static PlayerData LoadPlayerData() {
		PlayerData player = new PlayerData();
		string path = Application.persistentDataPath + "/playerData.json";
		if (File.Exists(path)) {
			try{
				using (StreamReader sr = new StreamReader(path)) {
					string json = sr.ReadToEnd();
					player = PlayerData.Parse(json);
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}	
		}

		return player;
	}
}

/// <summary>
/// Thrown by ValidateSaveSlot when the recomputed hash differs from the stored crc; it is caught
/// there and only turns into a false result.
/// </summary>
[Serializable]
public class SaveHashMismatchException : Exception {
	public SaveHashMismatchException() 
	{
	}

	public SaveHashMismatchException(string message) : base(message) 
	{
	}

	public SaveHashMismatchException(string message, Exception inner) : base(message, inner) 
	{
	}

	protected SaveHashMismatchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) 
	{
	}
}

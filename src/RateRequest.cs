/*
 * Shows a native rate dialog on Start once the stored win count reaches winCount, unless the
 * player has already rated or declined; IncreaseWinCount bumps that stored count. The store entry
 * is picked by matching bundle identifier and social platform, and the dialog result either turns
 * requests off for good or resets the count for a later reminder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BundleStoreID
{
	/// <summary>
	/// Matched against Client.GetSocialPlatform(); "apple" and "google" decide how store is handed
	/// to the dialog.
	/// </summary>
	public string platform;
	public string bundleID;
	public string store;
}

public class RateRequest : MonoBehaviour
{
	public List<BundleStoreID> storeIDs;
	public int winCount = 5;

	public static void IncreaseWinCount()
	{
		PlayerPrefs.SetInt("winCount", PlayerPrefs.GetInt("winCount", 0) + 1);
	}

	void Start()
	{
		// rateRequest defaults to 1, so requests stay on until a rate or decline stores 0.
		if(PlayerPrefs.GetInt("rateRequest", 1) == 1 && winCount <= PlayerPrefs.GetInt("winCount"))
		{
			BundleStoreID id = GetStoreID();

			if(id != null)
			{
				string title = Localisation.GetString("t.rate.dialog.title");
				string msg = Localisation.GetString("t.rate.dialog.message");
				string buttonYes = Localisation.GetString("t.rate.dialog.button.yes");
				string buttonLater = Localisation.GetString("t.rate.dialog.button.later");
				string buttonNo = Localisation.GetString("t.rate.dialog.button.no");
				MobileNativeRateUs popup = new MobileNativeRateUs(title, msg, buttonYes, buttonLater, buttonNo);
				popup.OnComplete += OnComplete;

				// Any other platform sets no store id, but the popup still starts.
				switch(id.platform)
				{
					case "apple":
						popup.SetAppleId(id.store);
						break;

					case "google":
						popup.SetAndroidAppUrl(id.store);
						break;
				}

				popup.Start();
			}
		}
	}

	void OnComplete(MNDialogResult result)
	{
		switch(result)
		{
			case MNDialogResult.RATED:
			case MNDialogResult.DECLINED:
				PlayerPrefs.SetInt("rateRequest", 0);
				break;

			case MNDialogResult.REMIND:
				PlayerPrefs.SetInt("winCount", 0);
				break;
		}
	}

	BundleStoreID GetStoreID()
	{
		// First entry matching both values; null when none does, which skips the dialog.
		return storeIDs.Find(x => {
			return x.bundleID == Application.identifier && x.platform == Client.GetSocialPlatform();
		});
	}
}

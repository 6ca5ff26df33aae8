/*
 * A button that spends fate to heal or resurrect a character. Init stores the heal type, whose
 * integer value indexes costs (0 costs 1 and 1 costs 3), and shows that cost in the label. TryHeal
 * asks the server to spend the amount while a wait screen is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class HealButton : MonoBehaviour {

	public Text label;

	private static int[] costs = { 1, 3 };
	
	private CharacterData character;
	private UnityAction<bool> callback;
	private HealType type;
	
	public void Init(HealType type, CharacterData data, UnityAction<bool> callback) {
		character = data;
		this.type = type;
		this.callback = callback;
		label.text = Localisation.GetString("t.button.heal", new Dictionary<string, object>{
			{ "amount", costs[(int)type].ToString() }
		});
	}

	public void TryHeal() {
		MordheimApi api = MordheimApi.Create();
		WaitCanvas.Show();
		api.SpendFate(costs[(int)type], delegate(ApiError err) {
			WaitCanvas.Hide();
			if(err==null) {
				Metrics.CustomEvent("fateSpent", new Dictionary<string, object>{
					{"spendType", (character.dead ? "Resurrect" : "Heal")},
					{"fateAmount", costs[(int)type]}
				});
				Heal();
			} else {
				// Code 400 opens the in-app purchase dialog for fate instead of an error message.
				if(err.code==400) {
					IAPPanel.ShowDialog(GameProductType.Fate, null);
				} else {
					ReportError(err);
				}
			}
		});
	}

	private void Heal() {
		// Clears death, injury, mental history and stat injuries, then reports success through the
		// callback.
		character.dead = false;
		character.injury = 0;
		character.ClearMentalHistory();
		character.stats.ClearInjuries();
		if(callback!=null) {
			callback(true);
		}
	}

	private void ReportError(ApiError err) {
		string error;
		switch(err.code) {
			case 401: {
				error = Localisation.GetString("t.fate.dialog.auth");
				break;
			}
			// Codes other than 401 and -1001 get the generic server error text.
			case -1001: {
				error = Localisation.GetString("t.fate.dialog.noconnection");
				break;
			}
			default: {
				error = Localisation.GetString("t.fate.dialog.servererror");
				break;
			}
		}
		DialogBox.ShowDialog(Localisation.GetString("t.dialog.title.error"), error, DialogType.Close);
	}
}

/*
 * Holds the battle HUD: faction icons, a continue button and a settings panel. Awake makes sure
 * the MoveLine and TargetInfo objects exist, creating them from Resources under this object only
 * when nothing with that tag is found, and starts with continue disabled. ActionContinue puts the
 * BattleController found by tag into the Playing state.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour {
	public GameObject uiCanvas;
	public Button continueButton;
	public Image[] factionIcons;

	private SettingsPanel settingsPanel;

	private void Awake() {
		GameObject moveLine = GameObject.FindGameObjectWithTag("MoveLine");
		if(moveLine==null) {
			moveLine = (GameObject)Instantiate(Resources.Load("MoveLine"));
			moveLine.transform.SetParent(this.transform, false);
		}
        GameObject targetInfo = GameObject.FindGameObjectWithTag("TargetInfo");
        if(targetInfo==null) {
            targetInfo = (GameObject)Instantiate(Resources.Load("TargetInfo"));
            targetInfo.transform.SetParent(this.transform, false);
        }
        continueButton.interactable = false;
	}

	public void Init() {
	}

	public void SetFactionIcon(int index, Sprite icon) {
		factionIcons[index].sprite = icon;
	}

	public void SetFactionIconActive(int index, bool value) {
		factionIcons[index].gameObject.SetActive(value);
	}

	public void SetContinueEnabled(bool value) {
		continueButton.interactable = value;
	}

	public void ActionContinue() {
		GameObject battleController = GameObject.FindGameObjectWithTag("BattleController");
		if(battleController) {
			BattleController bController = battleController.GetComponent<BattleController>();
			bController.SetState(GameState.Playing);
		}
	}

	public void OpenSettings() {
		// The panel is created once, parented to the UICanvas-tagged object with its close button
		// shown; later calls reopen that same instance through Open.
		if(!settingsPanel) {
	        GameObject settings = (GameObject)Instantiate(Resources.Load("SettingsPanel"));
	        settingsPanel = settings.GetComponent<SettingsPanel>();
	        settingsPanel.closeButton.SetActive(true);
	        GameObject uiCanvas = GameObject.FindGameObjectWithTag("UICanvas");
	        settings.transform.SetParent(uiCanvas.transform, false);
        } else {
        	settingsPanel.Open();
        }
	}
}

/*
 * Fills a panel with one character's name, portrait and health, plus leader, hidden and cover
 * icons, and pops or shrinks those icons as the character's status changes. Refresh redraws health
 * only when the value has moved. Focus points the main camera's script at the character.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterDisplay : MonoBehaviour {

	public Image headIcon;

	public Text nameLabel;

	public Image leaderIcon;

	public CharacterMessageDialog messageDialog;

	public Image coverIcon;
	public Image hiddenIcon;

	private Character character;

	private HealthDisplay healthDisplay;
	
	private CameraScript cameraScript;

	/// <summary>
	/// Starts at -1 so the first Refresh after Show redraws health, because Show itself does not
	/// record the value.
	/// </summary>
	private float lastHealth = -1;

	void Awake () {
		healthDisplay = GetComponentInChildren<HealthDisplay> ();
		cameraScript = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraScript>();
	}

	public void Show (Character character) {
		this.character = character;
		gameObject.SetActive (true);
		messageDialog.Hide ();

		nameLabel.text = character.name;

		StartCoroutine (CharacterDialog.GetHead (character.data, (Sprite sprite) => {
			headIcon.sprite = sprite;
		}));

		healthDisplay.SetAmount (character.GetHealth ());

		if (leaderIcon != null) {
			leaderIcon.gameObject.SetActive (character.Leader);
		}
		if (hiddenIcon != null) {
			hiddenIcon.gameObject.SetActive (character.Hidden);
		}
		if (coverIcon != null) {
			coverIcon.gameObject.SetActive (character.InCover);
		}
	}

	public void ShowMessage (string message, float duration) {
		messageDialog.Show (message, duration);
	}

	public void Refresh () {
		// Does nothing while the panel is hidden or before Show has set a character.
		if (gameObject.activeSelf && character) {
			var health = character.GetHealth();
			if (lastHealth != health) {
				healthDisplay.Refresh(health);
				lastHealth = health;
			}
		}
	}

	public void Hide () {
		gameObject.SetActive (false);
	}

	public void RefreshStatus() {
		// Only the local player's characters get the animated status icons.
		if (character.player.IsLocal) {
			if (hiddenIcon != null) {
				var state = character.Hidden;
				hiddenIcon.gameObject.SetActive (state);
				if (state) {
					// Scale is reset first because the Clear methods leave the icon shrunk to
					// zero; the icon then springs in from zero over 0.25 seconds.
					hiddenIcon.transform.localScale = Vector3.one;
					iTween.ScaleFrom (hiddenIcon.gameObject, iTween.Hash ("scale", Vector3.zero, "time", 0.25f, "easetype", iTween.EaseType.spring));
				}
			}
			if (coverIcon != null) {
				coverIcon.gameObject.SetActive (character.InCover);
				if (character.InCover) {
					coverIcon.transform.localScale = Vector3.one;
					iTween.ScaleFrom (coverIcon.gameObject, iTween.Hash ("scale", Vector3.zero, "time", 0.25f, "easetype", iTween.EaseType.spring));
				}
			}
		}
	}

	public void ClearCoverStatus() {
		if (coverIcon != null) {
			// Shrinks the icon in half the time it takes to pop in, without deactivating it.
			iTween.ScaleTo (coverIcon.gameObject, iTween.Hash ("scale", Vector3.zero, "time", 0.125f, "easetype", iTween.EaseType.spring));
		}
	}

	public void ClearHiddenStatus() {
		if (hiddenIcon != null) {
			iTween.ScaleTo (hiddenIcon.gameObject, iTween.Hash ("scale", Vector3.zero, "time", 0.125f, "easetype", iTween.EaseType.spring));
		}
	}

	public void Focus() {
		if (character) {
			cameraScript.SetTarget (character.gameObject, null);
		}
	}

}

/*
 * Shows or hides a highlight image, tinting it with the enemy or normal colour; it starts hidden
 * at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterHighlight : MonoBehaviour {

	public Color normalColor;
	public Color enemyColor;

	private Image image;

	void Awake () {
		image = GetComponent<Image>();
		gameObject.SetActive (false);
	}

	public void SetVisible(bool value, bool enemy) {
		gameObject.SetActive (value);
		image.color = enemy ? enemyColor : normalColor;
	}
	
}

/*
 * Wraps a UI Button so that its interactability and an optional overlay image change together.
 * Whenever the object turns visible, it pops in with a scale tween.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionButton : MonoBehaviour {

	public GameObject DisableImage;
	
	public Actions action;
	private Button button;

	void Awake () {
		button = GetComponent<Button> ();
		if (DisableImage != null) {
			DisableImage.SetActive (false);
		}
	}

	public void SetEnabled (bool value) {
		// SetEnabled can run before Awake on an inactive object, so the Button is also fetched
		// here.
		if (button == null) {
			button = GetComponent<Button>();
		}
		button.interactable = value;
		if (DisableImage != null) {
			DisableImage.SetActive (!value);
		}
	}

	public void SetVisible (bool value) {
		if (value != gameObject.activeSelf) {
			gameObject.SetActive (value);
			if (value) {
				float targetScaleValue = 1f;
				transform.localScale = Vector3.zero;
				iTween.ScaleTo (gameObject, new Vector3(targetScaleValue, targetScaleValue, targetScaleValue), 0.5f);
			}
		}
	}

}

/*
 * Fades an overlay image in or out to show an on/off state. Awake activates the overlay at alpha
 * 0. Toggle and SetToggle flip or set the state and, when the object is active in the hierarchy,
 * restart a fade from 0 to activeAlpha, or back, over 0.25 s. While the object is inactive a
 * coroutine cannot start, so SetToggle sets the alpha at once and Toggle changes only the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ToggleButton : MonoBehaviour {

	public GameObject activeState;
	public float activeAlpha = 1.0f;
	private float fadeTime = 0.25f;

	private bool toggle;

	private Coroutine fadeRoutine;

	void Awake () {
		if (activeState != null) {
			activeState.SetActive(true);
			Image image = activeState.GetComponent<Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
		}
	}
	
	public void Toggle () {
		toggle = !toggle;
		if (this.gameObject.activeInHierarchy) {
			StartToggle();
		}
	}

	public void SetToggle (bool toggle) {
		this.toggle = toggle;
		if (this.gameObject.activeInHierarchy) {
			StartToggle();
		} else {
			Image image = activeState.GetComponent<Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, toggle ? activeAlpha : 0);
		}
	}

	private void StartToggle () {
		Image image = activeState.GetComponent<Image>();
		// A fade already running is stopped, so a quick second toggle restarts from the opposite
		// end.
		if (fadeRoutine != null) {
			StopCoroutine(fadeRoutine);
			fadeRoutine = null;
		}

		if (toggle) {
			fadeRoutine = StartCoroutine("ToggleActive", image);
		} else {
			fadeRoutine = StartCoroutine("ToggleInactive", image);
		}
	}

	private IEnumerator ToggleActive(Image image) {
		image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
		return Fade.FadeImage(image, activeAlpha, fadeTime);
	}

	private IEnumerator ToggleInactive(Image image) {
		image.color = new Color(image.color.r, image.color.g, image.color.b, activeAlpha);
		return Fade.FadeImage(image, 0, fadeTime);
	}
}

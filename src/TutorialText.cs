using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A tutorial panel whose button accepts a click only after it has been visible for one second.
/// </summary>
public class TutorialText : MonoBehaviour {
	public Image buttonImage;
	public UnityEngine.Events.UnityAction action;

	private CanvasGroup canvasGroup;
	private FadeAnim fadeAnim;

	void Awake () {
		canvasGroup = GetComponent<CanvasGroup>();
		fadeAnim = GetComponent<FadeAnim>();
		// The button image doubles as the gate OnClick checks.
		buttonImage.enabled = false;
	}

	IEnumerator ShowButton () {
		yield return new WaitForSeconds(1f);
		buttonImage.enabled = true;
	}

	public void SetAlpha (float value) {
		canvasGroup.alpha = value;
	}

	public void Show () {
		fadeAnim.Show();
		StartCoroutine(ShowButton());
	}

	/// <summary>
	/// Hide disables the button image again, so a later Show waits its full second before taking clicks.
	/// </summary>
	public void Hide () {
		fadeAnim.Hide();
		StopAllCoroutines();
		buttonImage.enabled = false;
	}

	public void OnClick () {
		if (buttonImage.enabled && action != null) {
			action();
		}
	}
}

using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// A timed message bubble. Hide clears it at once by setting alpha, without the fade.
/// </summary>
public class CharacterMessageDialog : MonoBehaviour {

	public Text dialogText;

	private FadeAnim fadeAnim;

	private CanvasGroup canvasGroup;

	void Awake () {
		fadeAnim = GetComponent<FadeAnim> ();
		canvasGroup = GetComponent<CanvasGroup> ();
	}

	/// <summary>
	/// A new message stops an earlier message's timer, so it shows for its own duration.
	/// </summary>
	public void Show (string message, float duration) {
		dialogText.text = message;
		StopAllCoroutines ();
		StartCoroutine (ShowRoutine (duration));
	}

	public void Hide() {
		canvasGroup.alpha = 0;
	}

	IEnumerator ShowRoutine(float duration) {
		fadeAnim.Show ();
		yield return new WaitForSeconds (duration);
		fadeAnim.Hide ();
	}
}

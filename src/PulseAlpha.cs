/*
 * While enabled, loops the CanvasGroup alpha from 0 up to 1 and back down, each leg through
 * Fade.FadeCanvasGroup with speed passed on; disabling stops the loop.
 */
using UnityEngine;
using System.Collections;

public class PulseAlpha : MonoBehaviour {
	
	public float speed = 1.0f;

	private CanvasGroup canvasGroup;

	void Awake () {
		canvasGroup = GetComponent<CanvasGroup>();
	}

	void OnEnable () {
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	void OnDisable () {
		StopAllCoroutines();
	}

	IEnumerator Animate () {
		canvasGroup.alpha = 0.0f;
		while (true) {
			yield return Fade.FadeCanvasGroup(canvasGroup, 1.0f, speed);
			yield return Fade.FadeCanvasGroup(canvasGroup, 0.0f, speed);
		}
	}
}

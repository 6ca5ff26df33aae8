/*
 * Fades a CanvasGroup between zero and the alpha it had at Awake, starting it hidden if this
 * component is enabled at Awake.
 */
using UnityEngine;

public class FadeAnim : MonoBehaviour {
	public float inDuration = 0.25f;
	public float outDuration = 0.25f;

	CanvasGroup canvasGroup;

	float originalAlpha;

	void Awake() {
		canvasGroup = GetComponent<CanvasGroup>();
		originalAlpha = canvasGroup.alpha;
		if(enabled) {
	        canvasGroup.alpha = 0;
	    }
	}

	public void Show() {
		StopAllCoroutines();
		canvasGroup.blocksRaycasts = true;
		FadeCanvas(canvasGroup.alpha, originalAlpha, inDuration);
	}

	public void Hide() {
		StopAllCoroutines();
		canvasGroup.blocksRaycasts = false;
		FadeCanvas(canvasGroup.alpha, 0, outDuration);
	}

	public void FadeCanvas(float start, float end, float aTime) {
		StopAllCoroutines();
		// Coroutines can't run on an inactive object, so in that case the target alpha is set at
		// once.
		if(gameObject.activeInHierarchy) {
			StartCoroutine(Fade.FadeCanvasGroup(canvasGroup, end, aTime));
		} else {
			canvasGroup.alpha = end;
		}
	}
}

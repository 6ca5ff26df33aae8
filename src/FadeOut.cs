/*
 * On each enable, waits delay seconds, fades the CanvasGroup to zero over duration and then
 * deactivates the object; disabling it stops the sequence.
 */
using UnityEngine;
using System.Collections;

public class FadeOut : MonoBehaviour {

	public float duration;
	public float delay;

    CanvasGroup canvasGroup;

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable() {
    	// Stopping first means a re-enable never runs two fades at once.
    	StopAllCoroutines();
        StartCoroutine(Animate());
    }

    private void OnDisable() {
        StopAllCoroutines();
    }

    private IEnumerator Animate() {
    	if(delay>0) {
    		yield return new WaitForSeconds(delay);
    	}
    	yield return Fade.FadeCanvasGroup(canvasGroup, 0f, duration);
    	gameObject.SetActive(false);
    }
}

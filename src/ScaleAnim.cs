/*
 * Animates a LayoutElement's preferred height. Show grows it from 0 to the height read at Awake,
 * and Hide shrinks it from its current height to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScaleAnim : MonoBehaviour {

	public float inDuration = 0.25f; 	//how long to animate in?
	public float outDuration = 0.25f; // how long to animate out?

	private Coroutine routine;

	private LayoutElement layoutElement;

	private float origin;

	void Awake () {
		layoutElement = GetComponent<LayoutElement>();
		origin = layoutElement.preferredHeight;
	}

	public void Show () {
		float start = 0f;
		layoutElement.preferredHeight = start;

		Slide(start, origin, inDuration);
	}

	public void Hide () {
		Slide(layoutElement.preferredHeight, 0, outDuration);
	}

	private void Slide (float start, float end, float aTime) {
		// Stopping the running slide first keeps two coroutines from writing the height at once,
		// so a Hide during Show reverses from the current height.
		if (routine != null) {
			StopCoroutine(routine);	
		}

		routine = StartCoroutine(SlideRoutine(start, end, aTime));
	}

	private IEnumerator SlideRoutine (float start, float end, float aTime) {

		for ( float t = 0f; t < 1; t += Time.deltaTime / aTime ) {
			// slide
			layoutElement.preferredHeight = Mathf.Lerp(start, end, t);
			yield return null;
		}

		layoutElement.preferredHeight = end;

	}
}

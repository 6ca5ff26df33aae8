/*
 * Slides a RectTransform in and out along one axis, chosen by slideDirection. Awake stores the
 * resting anchored coordinate on that axis. Show jumps the panel to one full width or height off
 * and slides it back to rest over inDuration. Hide slides it from rest to that same offset over
 * outDuration. Only one slide runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SliderAnim : MonoBehaviour {

	public float inDuration = 0.25f; 	//how long to animate in?
	public float outDuration = 0.25f; // how long to animate out?
	public SlideDirection slideDirection;

	private Coroutine slideRoutine;

	private RectTransform rectTransform;

	private float origin;

	void Awake () {
		rectTransform = base.gameObject.GetComponent<RectTransform>();
		// The position on the axis of the slide is stored: y for Up and Down, x otherwise.
		origin = (slideDirection == SlideDirection.Up || slideDirection == SlideDirection.Down) ? rectTransform.anchoredPosition.y : rectTransform.anchoredPosition.x;
	}

	public void Show () {
		float start = 0f;
		// Right starts at minus the width, so the panel moves rightward into place, and Left
		// starts at plus the width. The start is an absolute coordinate, not origin less the
		// width: a 300-wide panel with Right starts at x -300 and slides to origin.
		switch (slideDirection) {
		case SlideDirection.Right:
			start = -rectTransform.rect.width;
			rectTransform.anchoredPosition = new Vector2(start, rectTransform.anchoredPosition.y);
			break;
		case SlideDirection.Left:
			start = rectTransform.rect.width;
			rectTransform.anchoredPosition = new Vector2(start, rectTransform.anchoredPosition.y);
			break;
		case SlideDirection.Up:
			start = -rectTransform.rect.height;
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, start);
			break;
		case SlideDirection.Down:
			start = rectTransform.rect.height;
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, start);
			break;	
		}

		Slide(start, origin, inDuration);
	}

	public void Hide () {
		float end = 0f;

		// Hide uses the same offsets as Show, so the panel leaves the way it came in.
		switch (slideDirection) {
		case SlideDirection.Right:
			end = -rectTransform.rect.width;
			break;
		case SlideDirection.Left:
			end = rectTransform.rect.width;
			break;
		case SlideDirection.Up:
			end = -rectTransform.rect.height;
			break;
		case SlideDirection.Down:
			end = rectTransform.rect.height;
			break;
		}

		// Hide always starts from origin, so a Hide during Show first snaps the panel to rest,
		// then slides out.
		Slide(origin, end, outDuration);
	}

	private void Slide (float start, float end, float aTime) {
		// Stopping the previous slide keeps two coroutines from fighting over the position.
		if (slideRoutine != null) {
			StopCoroutine(slideRoutine);	
		}

		slideRoutine = StartCoroutine(SlideRoutine(start, end, aTime));
	}

	private IEnumerator SlideRoutine (float start, float end, float aTime) {

		for ( float t = 0f; t < 1; t += Time.deltaTime / aTime ) {
			// slide
			float p = Mathf.Lerp(start, end, t);
			// Right and Left write x and Up and Down write y; the other coordinate is kept.
			switch (slideDirection) {
			case SlideDirection.Right:
				rectTransform.anchoredPosition = new Vector2(p, rectTransform.anchoredPosition.y);
				break;
			case SlideDirection.Left:
				rectTransform.anchoredPosition = new Vector2(p, rectTransform.anchoredPosition.y);
				break;
			case SlideDirection.Up:
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, p);
				break;
			case SlideDirection.Down:
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, p);
				break;
			}
			yield return null;
		}

		// The loop ends with t just under 1, so the exact end is written here.
		switch (slideDirection) {
		case SlideDirection.Right:
			rectTransform.anchoredPosition = new Vector2(end, rectTransform.anchoredPosition.y);
			break;
		case SlideDirection.Left:
			rectTransform.anchoredPosition = new Vector2(end, rectTransform.anchoredPosition.y);
			break;
		case SlideDirection.Up:
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, end);
			break;
		case SlideDirection.Down:
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, end);
			break;
		}
	}
}

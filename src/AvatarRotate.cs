/*
 * Lets the pointer spin the object around the world up axis by dragging horizontally. Two seconds
 * after release, it slides back to a stored rotation over a quarter second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class AvatarRotate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

	private Quaternion origRotation;

	private Coroutine routine;

	public bool allowDrag = true;

	private bool dragging = false;
	private Vector3 lastPos;

	void Awake () {
		origRotation = transform.rotation;
	}

	public void SetRotation(Quaternion rotation) {
		origRotation = rotation;
	}

	public void OnPointerDown(PointerEventData eventData) {
		if (allowDrag) {
			// Recording the press point makes the first drag delta measure from where the pointer
			// went down.
			lastPos = new Vector3 (eventData.position.x, eventData.position.y);
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (dragging) {
			routine = StartCoroutine( ResetRoutine() );
			dragging = false;
		}
	}

	public void OnDrag(PointerEventData eventData) {
		if (allowDrag) {
			dragging = true;
			// A new drag cancels a pending reset, so the return slide cannot fight the pointer.
			if (routine != null) {
				StopCoroutine (routine);
			}

			var pos = new Vector3 (eventData.position.x, eventData.position.y);
			var deltaPos = pos.x - lastPos.x;
			// One pixel of horizontal movement turns one degree, so dragging 10 pixels right turns
			// by -10 degrees.
			transform.Rotate (Vector3.up, -deltaPos);
			
			lastPos = new Vector3 (eventData.position.x, eventData.position.y);
		}
	}

	IEnumerator ResetRoutine() {
		yield return new WaitForSeconds (2.0f);
		yield return SlideRoutine (transform.rotation, origRotation, 0.25f);
	}

	IEnumerator SlideRoutine(Quaternion start, Quaternion end, float aTime) {
		for(float t=0f; t<1; t+= Time.deltaTime/aTime)
		{
			transform.rotation = Quaternion.Lerp(start, end, t);
			yield return null;
		}
		
		// The loop can end with t just under 1, so the exact target is set last.
		transform.rotation = end;
	}

}

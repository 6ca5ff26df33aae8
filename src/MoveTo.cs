/*
 * Moves this object in a straight line from where it stood at Awake to the target's position over
 * duration seconds, replaying from that first spot each time it is enabled.
 */
using UnityEngine;
using System;
using System.Collections;

public class MoveTo : MonoBehaviour {

	public float duration = 1.0f;
	public bool disableOnFinish = true;
	public bool destroyOnFinish = false;

	public Transform target;

	public Vector3 start;

	// Use this for initialization
	void Awake () {
		start = this.transform.position;
	}

	void OnEnable () {
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	void OnDisable () {
		StopAllCoroutines();
	}

	private IEnumerator Animate () {
		Vector3 targetPos = target.position;

		// t gains the elapsed fraction of duration each frame; with duration 0.5 at 60 frames a
		// second it gains about 0.033, so about 30 frames.
		for ( float t = 0f; t < 1; t += Time.deltaTime / duration ) {
			transform.position = Vector3.Lerp(start, targetPos, t);
			yield return null;
		}

		// The loop stops with t just under 1, so the exact target is set here.
		transform.position = targetPos;

		if (disableOnFinish) {
			gameObject.SetActive(false);
		}

		if (destroyOnFinish) {
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}

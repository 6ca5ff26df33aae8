/*
 * Turns the object each frame to share the main camera's orientation, so it faces the view like a
 * billboard.
 */
using UnityEngine;

public class CameraFacing : MonoBehaviour {

	GameObject cam;

	void Awake () {
	
	}
	
	void LateUpdate () {
		if (!cam && Camera.main) {
			cam = Camera.main.gameObject;
		}
		if (cam) {
			transform.LookAt(transform.position + cam.transform.rotation * Vector3.forward,
				             cam.transform.rotation * Vector3.up);
		}
	}
}

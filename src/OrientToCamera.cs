/*
 * Each frame sets this object's Z rotation to 360 minus the main camera's Y angle, countering its
 * yaw.
 */
using UnityEngine;

public class OrientToCamera : MonoBehaviour {

	GameObject cam;


	void Awake () {
		cam = Camera.main.gameObject;
	}
	
	void LateUpdate () {
		float y = 360f - cam.transform.localRotation.eulerAngles.y;
		transform.localRotation = Quaternion.Euler(0f, 0f, y);
	}
}

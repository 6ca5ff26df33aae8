/*
 * Rotates a UI arrow to point at a world position and shows it only while CameraScript reports
 * that position as out of view.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectionMarker : MonoBehaviour {

	private Vector3 position;
	private Image img;

	const float angle = 180f;
	private CameraScript cam;

	private void Awake() {
		img = GetComponent<Image>();
		cam = Camera.main.GetComponent<CameraScript>();
	}

	public void Init(Vector3 position) {
		this.position = position;
	}

	private void Update() {
		float ang = GetAngle();
		if(img!=null) {
			img.rectTransform.rotation = Quaternion.AngleAxis(ang, Vector3.forward);
			img.enabled = !cam.InView(position);
		}
	}

	private float GetAngle() {
		Vector3 camPosition = cam.transform.position;
		// Set y to zero
		Vector3 heading = new Vector3(position.x, 0, position.z) - new Vector3(camPosition.x, 0, camPosition.z);
		// Direction is measured on the XZ plane only. A zero-length heading is left as zero to
		// avoid dividing by zero, and Atan2(0,0) then gives 0 degrees.
		Vector3 dir = (heading.magnitude != 0) ? heading / heading.magnitude : heading;
		float rot_z = Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;
		return rot_z + (cam.angle - DirectionMarker.angle);
	}
}

/*
 * Draws a closed ring of straight segments on the horizontal plane through this object's position,
 * feeding the points to the required LineRenderer. Start and Update rebuild the points only when
 * radius has changed since the last build, while OnEnable and OnDrawGizmos rebuild every time, so
 * the scene view also follows edits.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Circle : MonoBehaviour {

	public float radius = 1f;
	public int segments = 4;
	private float currentRadius;

	private LineRenderer line;

	private void Awake() {
		line = GetComponent<LineRenderer>();
	}

	void OnEnable() {
		UpdateLine();
	}

	private void Start () {
		if(currentRadius!=radius) {
			currentRadius = radius;
			UpdateLine();
		}
	}

	private void Update () {
		if(currentRadius!=radius) {
			currentRadius = radius;
			UpdateLine();
		}
	}

	private void UpdateLine() {
		if(line==null) {
			line = GetComponent<LineRenderer>();
		}

		// With segments = 4 this is 90 degrees, giving points at 0, 90, 180 and 270 degrees;
		// segments must be at least 1 because positions[0] is read below.
		float segAngle = 360f / segments;
		float angle = 0;

		List<Vector3> positions = new List<Vector3>();

		for (int i = 0; i < segments; i++) {		
			float newX = transform.position.x + radius * Mathf.Cos(angle*Mathf.Deg2Rad);
			float newZ = transform.position.z + radius * Mathf.Sin(angle*Mathf.Deg2Rad);

			positions.Add(new Vector3(newX, transform.position.y, newZ));

			angle += segAngle;
		}

		// Repeating the first point closes the loop, so a 4-segment ring has 5 positions.
		positions.Add(positions[0]);
		line.positionCount = positions.Count;
		line.SetPositions(positions.ToArray());
	}

	private void OnDrawGizmos() {
		UpdateLine();
	}
}

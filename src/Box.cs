/*
 * Outlines a unit square in the object's local XZ plane with a LineRenderer. The line and its
 * particle child are switched on or off to follow the inherited draw flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class Box : Objective {

	LineRenderer line;

	ParticleSystem particles;

	void Awake () {
		line = GetComponent<LineRenderer> ();
		particles = GetComponentInChildren<ParticleSystem> (true);
		particles.gameObject.SetActive (draw);
	}

	// Use this for initialization
	void Start () {
		// The corners are read from the transform only once here, so they reflect its pose at
		// Start.
		UpdateLine ();
	}
	
	// Update is called once per frame
	void Update () {
		if (draw != line.enabled) {
			line.enabled = draw;
			particles.gameObject.SetActive(draw);
		}
	}

	void UpdateLine() {
		List<Vector3> list = new List<Vector3>();

		var c0 = transform.TransformPoint (new Vector3 (-0.5f, 0, -0.5f));
		var c1 = transform.TransformPoint (new Vector3 ( 0.5f, 0, -0.5f));
		var c2 = transform.TransformPoint (new Vector3 ( 0.5f, 0,  0.5f));
		var c3 = transform.TransformPoint (new Vector3 (-0.5f, 0,  0.5f));

		float segments = 1;
		AddLine (list, c0, c1, segments);
		AddLine (list, c1, c2, segments);
		AddLine (list, c2, c3, segments);
		AddLine (list, c3, c0, segments);

		line.positionCount = list.Count;
		line.SetPositions (list.ToArray());
	}

	private void AddLine(List<Vector3> list, Vector3 p0, Vector3 p1, float segments) {
		// With segments at 1 the loop adds only p0, so the four calls give the four corners and
		// positionCount is 4. A segments value of 4 would add points at t 0, 0.25, 0.5 and 0.75.
		for (float t = 0.0f; t < 1.0f; t += 1.0f/segments)
		{
			var lerp = Vector3.Lerp(p0, p1, t);
			list.Add(lerp);
		}
	}
}

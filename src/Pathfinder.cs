/*
 * Snaps a target onto the nearest NavMesh point and asks an agent for a path to it, reporting the
 * outcome through pathCompleteCallback with an error flag. SearchPath first stores the target,
 * search radius and agent in fields, then runs the private search. GetPathFromDestination does the
 * same snap and calculation but returns the path directly, using the last stored radius. The
 * static helpers turn local box bounds into world-space axis-aligned bounds and pick a random
 * grid-snapped NavMesh point inside them.
 */
using UnityEngine;
using UnityEngine.AI;

public class Pathfinder: MonoBehaviour
{
	[HideInInspector]
	public Vector3 startPosition;
	[HideInInspector]
	public Vector3 targetPosition;
	public PathCompleteDelegate pathCompleteCallback;

	NavMeshAgent agent;
	NavMeshHit hit;
	/// <summary>
	/// Radius for NavMesh.SamplePosition; SearchPath overwrites it, and GetPathFromDestination
	/// reuses whatever value was last stored.
	/// </summary>
	float distance = 1;

	public void SearchPath(NavMeshAgent agent, Vector3 start, Vector3 target, float distance = 0.5f)
	{
		startPosition = start;
		targetPosition = target;
		this.distance = distance;
		this.agent = agent;

		SearchPath();
	}

	void Update()
	{
		// Draws the most recently sampled NavMesh point, from whichever method last wrote hit.
		Debug.DrawRay(hit.position, Vector3.up, Color.red);
	}

	public NavMeshPath GetPathFromDestination(NavMeshAgent agent, Vector3 target)
	{
		if(NavMesh.SamplePosition(target, out hit, distance, NavMesh.AllAreas))
			target = hit.position;

		NavMeshPath path = new NavMeshPath();
		// A failed calculation only logs a warning; the path object is still returned.
		if(!agent.CalculatePath(target, path))
			Debug.LogWarning("failed to recalculate path!");
		
		return path;
	}

	void SearchPath()
	{
		bool error = false;
		NavMeshPath path = new NavMeshPath();

		// A target with no NavMesh point within distance is flagged as an error, but the unsnapped
		// target is still tried.
		if(NavMesh.SamplePosition(targetPosition, out hit, distance, NavMesh.AllAreas))
			targetPosition = hit.position;
		else
			error = true;

		if(agent.CalculatePath(targetPosition, path))
		{
			// A successful call can still yield an invalid or corner-less path, which also counts
			// as failure; partial paths are not flagged.
			if(path.status == NavMeshPathStatus.PathInvalid || path.corners.Length == 0)
				error = true;
		}
		else
			error = true;
		
		// The callback receives the path even when error is true.
		if(pathCompleteCallback != null)
			pathCompleteCallback(error, path);
	}

	public static Bounds TransformBounds(Transform _transform, Bounds _localBounds)
	{
		var center = _transform.TransformPoint(_localBounds.center);

		var extents = _localBounds.extents;
		// Each half-extent axis is carried into world space as a vector, so rotation and scale are
		// included; a 1,0,0 half-extent rotated 45° about Y gives about 0.71 on both x and z.
		var axisX = _transform.TransformVector(extents.x, 0, 0);
		var axisY = _transform.TransformVector(0, extents.y, 0);
		var axisZ = _transform.TransformVector(0, 0, extents.z);

		// Sum their absolute value to get the world extents
		extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
		extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
		extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

		return new Bounds {
			center = center,
			extents = extents
		};
	}

	public static bool RandomPointInBounds(Transform transform, Vector3 size, out Vector3 result)
	{
		GameRandom rng = Scenario.Instance.GetRNG();
		Bounds bounds = new Bounds(Vector3.zero, size);
		bounds = TransformBounds(transform, bounds);
        // Up to 30 random tries; each point keeps the box center's height, goes through
        // Grid.GridPosition, then must lie within 1 unit of the NavMesh.
        for (int i = 0; i < 30; i++)
        {
            float x = rng.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x);
            float z = rng.Range(bounds.center.z - bounds.extents.z, bounds.center.z + bounds.extents.z);
			Vector3 pos = new Vector3(x, bounds.center.y, z);
			pos = Grid.GridPosition(pos);

            NavMeshHit hit;
			if(NavMesh.SamplePosition(pos, out hit, 1, NavMesh.AllAreas))
            {
                result = hit.position;
                return true;
            }
        }
        // After 30 misses, result is zero and false is returned.
        result = Vector3.zero;
        return false;
	}
}

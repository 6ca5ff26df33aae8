/*
 * A spawn zone that holds a list of candidate positions and gives them out one at a time. When the
 * zone is not random, Init fills the list from the zone's child transforms. A random zone gets a
 * 2-unit grid of points inside its range circle or box, kept only where the navmesh lies close by.
 * GetSpawnPosition shuffles a random list once with the scenario RNG. It then returns the first
 * position that neither this zone nor any other zone has given out, and a static list records
 * those. Init must run before positions are requested, and Reset clears the shared record between
 * battles.
 */
using System.Collections.Generic;
using UnityEngine;


public class SpawnPosition
{
    public Vector3 position;
    /// <summary>
    /// Cleared once the position has been handed out, and shown red instead of green in the editor
    /// gizmos.
    /// </summary>
    public bool available = true;
}

public class Spawn : MonoBehaviour
{
    public float range = 10.0f;
    public bool random = false;
    public Vector3 area = Vector3.zero;
    [EnumFlags]
    public ScenarioType availableScenarios;

    public bool defender = false;
    public Edge startingEdge;
    public Edge oppositeEdge;
    public Spawn oppositeSpawn;

    /// <summary>
    /// Shared by every Spawn, so zones that overlap never hand out the same point twice. The test
    /// is exact Vector3 equality.
    /// </summary>
    private static List<Vector3> usedPositions = new List<Vector3>();
    private List<SpawnPosition> spawnPositions = new List<SpawnPosition>();
    private bool shuffled = false;

    public static void Reset()
    {
        usedPositions.Clear();
    }

    public void Init()
    {
        if(random)
        {
            // A nonzero range builds a square of half-width range, which the builder then trims to
            // a circle. A zero range uses the area box, rotated and moved by this transform.
            if (range != 0)
                BuildSpawnPositions(range, range);
            else
            {
                Bounds bounds = new Bounds(Vector3.zero, area);
                bounds = Pathfinder.TransformBounds(transform, bounds);
                BuildSpawnPositions(bounds.extents.x, bounds.extents.z);
            }
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                SpawnPosition position = new SpawnPosition();
                position.position = child.transform.position;
                spawnPositions.Add(position);
            }
        }
    }

    public float GetFacing()
    {
        float angle = 0;
        Vector3 axis = Vector3.zero;
        // ToAngleAxis gives degrees. For a pure yaw rotation, multiplying by axis.y gives a signed
        // yaw: 90 degrees about the down axis returns -90.
        transform.rotation.ToAngleAxis(out angle, out axis);
        return angle * axis.y;
    }

    public float GetCameraFacing()
    {
        float angle = 0;
        Vector3 axis = Vector3.zero;
        // Same computation as GetFacing, so the camera faces the way the zone does.
        transform.rotation.ToAngleAxis(out angle, out axis);
        return angle * axis.y;
    }

    public Vector3 GetSpawnPoint()
    {
        Vector3 point = Vector3.zero;

        // On failure an error is logged and Vector3.zero is returned.
        if (!GetSpawnPosition(out point)) 
            UnityEngine.Debug.LogError("could not find point for spawn");

        return point;
    }

    /// <summary>
    /// Points lie 2 units apart at the centres of 2x2 cells. With extentX 3, x takes the values 0,
    /// 2 and 4, giving points at -2, 0 and +2 from the zone centre.
    /// </summary>
    private void BuildSpawnPositions(float extentX, float extentY)
    {
        Vector3 bottomLeft = new Vector3(transform.position.x - extentX, transform.position.y, transform.position.z - extentY);

        for(int x=0; x<extentX*2; x+=2)
        {
            for(int y=0; y<extentY*2; y+=2)
            {
                Vector3 point = new Vector3(bottomLeft.x + (x+1), transform.position.y, bottomLeft.z + (y+1));
                point = Grid.GridPosition(point);

                // The circle trim applies only when range is positive, so box zones keep every
                // grid point.
                if (range > 0 && range < Vector3.Distance(point, transform.position))
                    continue;

                UnityEngine.AI.NavMeshHit hit;
                // A point is kept only if the navmesh lies within 0.1 units of it. The grid point
                // itself is stored, not the sampled hit position.
                if (UnityEngine.AI.NavMesh.SamplePosition(point, out hit, 0.1f, UnityEngine.AI.NavMesh.AllAreas))
                {
                    SpawnPosition pos = new SpawnPosition();
                    pos.position = point;
                    spawnPositions.Add(pos);
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;

        if(random)
        {
            Gizmos.DrawWireSphere(transform.position, range);

            Bounds bounds = new Bounds(Vector3.zero, area);
            bounds = Pathfinder.TransformBounds(transform, bounds);
            Gizmos.DrawWireCube(bounds.center, new Vector3(bounds.extents.x * 2, bounds.extents.y * 2, bounds.extents.z * 2));

            // The list is empty until Init has run, so before that only the outlines are drawn.
            for(int i=0; i<spawnPositions.Count; i++)
            {
                SpawnPosition pos = spawnPositions[i];
                Gizmos.color = pos.available ? Color.green : Color.red;
                Gizmos.DrawCube(pos.position, new Vector3(0.5f, 0.5f, 0.5f));
            }
        }
    }

    /// <summary>
    /// A nonzero area takes precedence over range, even for zones that are not random. With both at
    /// zero, no point is inside.
    /// </summary>
    public bool PointInSpawn(Vector3 point)
    {
        if (area.magnitude > 0)
        {
            Bounds bounds = new Bounds(Vector3.zero, area);
            bounds = Pathfinder.TransformBounds(transform, bounds);

            return bounds.Contains(point);
        }
        else if(range > 0)
        { 
            float distance = Vector3.Distance(transform.position, point);
            return distance <= range;
        }

        return false;
    }

    public bool GetSpawnPosition(out Vector3 result)
    { 
        // The list is shuffled once only, so later calls keep walking the same order. Lists from
        // child transforms keep the order of the children.
        if(random && !shuffled)
        {
            RandomUtil.ShuffleList(Scenario.Instance.GetRNG(), spawnPositions);
            shuffled = true;
        }

        for(int i=0; i<spawnPositions.Count; i++)
        {
            SpawnPosition pos = spawnPositions[i];

            if(pos.available && !usedPositions.Contains(pos.position))
            {
                result = pos.position;
                pos.available = false;
                usedPositions.Add(pos.position);
                return true;
            }
        }

        result = Vector3.zero;

        return false;
    }
}

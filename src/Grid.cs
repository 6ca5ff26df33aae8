/*
 * Draws a flat editor gizmo grid centred on the object in the XZ plane and, on request, an overlay
 * of cover samples across it. ToggleCoverDebug fills coverAreas through GenerateCoverDebug, which
 * drops rays onto the Ground layer and asks Map.PointInCover about each hit point; OnDrawGizmos
 * then paints those samples. GridPosition and Distance are static XZ helpers that do not use this
 * grid's settings.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cover sample: a ground point under a cell centre and the Map.PointInCover result there.
/// </summary>
internal class CoverCell
{
    public Vector3 point;
    public bool inCover;
}

public class Grid : MonoBehaviour
{
#region VARS
    public float width = 10;
    public float height = 10;
    public float size = 1;
    public Color color = Color.green;

    private bool showCoverDebug = false;

    private List<CoverCell> coverAreas = new List<CoverCell>();
#endregion

#region UNITY_API
    void Start()
    {

    }

    void Update()
    {

    }

    void OnDrawGizmos()
    {
        Vector3 o = transform.position;
        // Any zero dimension draws nothing; with a zero size the loops below could never advance.
        if (height == 0.0f || width == 0.0f || size == 0.0f) { return; }
        // Half extents are in world units, e.g. width 10 and size 2 give halfWidth 10, so lines
        // run from o.x - 10 to o.x + 10 every 2 units, 11 lines in all.
        float halfWidth = width * size / 2.0f;
        float halfHeight = height * size / 2.0f;
        Gizmos.color = color;
        // draw vertical lines
        for (float x = o.x - halfWidth; x <= o.x + halfWidth; x += size)
        {
            Gizmos.DrawLine(new Vector3(x, o.y, o.z - halfHeight), new Vector3(x, o.y, o.z + halfHeight));
        }
        // draw horizontal lines
        for (float z = o.z - halfHeight; z <= o.z + halfHeight; z += size)
        {
            Gizmos.DrawLine(new Vector3(o.x - halfWidth, o.y, z), new Vector3(o.x + halfWidth, o.y, z));
        }

        // draw transparent lines
        Gizmos.color = new Color(color.r, color.g, color.b, color.a * 0.25f);
        // This fainter set is spaced every 1 world unit over the same extent whatever size is, at
        // a quarter of the main colour's alpha.
        for (float x = o.x - halfWidth; x <= o.x + halfWidth; x += 1)
        {
            Gizmos.DrawLine(new Vector3(x, o.y, o.z - halfHeight), new Vector3(x, o.y, o.z + halfHeight));
        }
        for (float z = o.z - halfHeight; z <= o.z + halfHeight; z += 1)
        {
            Gizmos.DrawLine(new Vector3(o.x - halfWidth, o.y, z), new Vector3(o.x + halfWidth, o.y, z));
        }
        if (showCoverDebug)
        {
            for (int i = 0; i < coverAreas.Count; i++)
            {
                Gizmos.color = coverAreas[i].inCover ? new Color(0, 1, 0, 0.5f) : new Color(1, 0, 0, 0.5f);
                Gizmos.DrawCube(coverAreas[i].point, new Vector3(1, 0.2f, 1));
            }
        }
    }
#endregion

#region PUBLIC_API
    /// <summary>
    /// Samples are built only when the overlay is switched on, so turning it off and on again is
    /// how they are refreshed.
    /// </summary>
    public void ToggleCoverDebug()
    {
        showCoverDebug = !showCoverDebug;
        if (showCoverDebug)
        {
            GenerateCoverDebug();
        }
    }

    public Vector2 GetMin()
    {
        Vector3 o = transform.position;
        float halfWidth = width * size / 2.0f;
        float halfHeight = height * size / 2.0f;
        return new Vector2(o.x - halfWidth, o.z - halfHeight);
    }

    public Vector2 GetMax()
    {
        Vector3 o = transform.position;
        float halfWidth = width * size / 2.0f;
        float halfHeight = height * size / 2.0f;
        return new Vector2(o.x + halfWidth, o.z + halfHeight);
    }

    // convert a world position to grid space
    public static Vector3 GridPosition(Vector3 pos)
    {
        // Snaps x and z to the centre of the 2-unit cell holding them and keeps y; e.g. x = 3.4
        // gives floor(1.7) * 2 + 1 = 3, and x = -0.5 gives floor(-0.25) * 2 + 1 = -1.
        float offset = 1;
        float x = Mathf.Floor(pos.x / 2) * 2 + offset;
        float z = Mathf.Floor(pos.z / 2) * 2 + offset;
        return new Vector3(x, pos.y, z);
    }

    public static float Distance(Vector3 start, Vector3 end)
    {
        return Vector2.Distance(new Vector2(start.x, start.z), new Vector2(end.x, end.z));
    }
#endregion

#region PRIVATE_FUNCTIONS
    void GenerateCoverDebug()
    {
        coverAreas.Clear();
        Vector3 o = transform.position;
        if (height == 0.0f || width == 0.0f || size == 0.0f) { return; }
        float halfWidth = width * size / 2.0f;
        float halfHeight = height * size / 2.0f;
        for (float x = o.x - halfWidth + (size / 2.0f); x <= o.x + halfWidth; x += size)
        {
            for (float z = o.z - halfHeight + (size / 2.0f); z <= o.z + halfHeight; z += size)
            {
                // Rays start at world height 50 and travel 50 units down, so only Ground surfaces
                // between heights 50 and 0 are found.
                var hits = Physics.RaycastAll(new Ray(new Vector3(x, 50, z), Vector3.down), 50, LayerMask.GetMask("Ground"));
                if (hits.Length > 0)
                {
                    // check all hit points
                    for (int i = 0; i < hits.Length; i++)
                    {
                        // Every hit under one cell becomes its own sample, so stacked floors each
                        // get a cover result.
                        var cell = new CoverCell();
                        cell.point = new Vector3(x, hits[i].point.y, z);
                        cell.inCover = Map.PointInCover(cell.point);
                        coverAreas.Add(cell);
                    }
                }
            }
        }
    }
#endregion
}

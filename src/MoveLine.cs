/*
 * Draws a planned movement path with a LineRenderer and places a MoveIndicator marker on the
 * overlay canvas at its end. UpdateLine treats the path as a run when distance exceeds move,
 * choosing the run colour, material and sprite. The marker shows a shield when the end point is in
 * cover and no target is given. Start creates the marker under "OverlayCanvas", so ResetLine and
 * UpdateLine rely on Start having run. GetLength measures a path on the horizontal plane.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(LineRenderer))]
public class MoveLine : MonoBehaviour
{
    public Material moveMaterial;
    public Material runMaterial;
    public GameObject indicatorPrefab;
    public Color MoveColor;
    public Color RunColor;

    private LineRenderer lineRenderer;
    private MoveIndicator moveIndicator;
    private GameObject cam;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    void Start()
    {
        // Setup the move indicator.
        GameObject canvas = GameObject.Find("OverlayCanvas");
        // The marker is parented to the overlay canvas rather than to this object, and stays
        // hidden until UpdateLine places it.
        GameObject indicator = Instantiate(indicatorPrefab, canvas.transform, false);
        moveIndicator = indicator.GetComponent<MoveIndicator>();
        indicator.SetActive(false);

        // Find the camera.
        cam = Camera.main.gameObject;
    }

    void Update()
    {
        // Set the indicator to rotate to the camera.
        if (moveIndicator != null)
        {
            // Turns the marker about its z axis against the camera's yaw. Example: a camera yaw of
            // 90 gives a z rotation of 270.
            float angle = 360 - cam.transform.rotation.eulerAngles.y;
            moveIndicator.transform.localRotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public void ResetLine()
    {
        lineRenderer.positionCount = 0;
        moveIndicator.gameObject.SetActive(false);
    }
	
    /// <summary>
    /// The positions of each path point.
    /// </summary>
    public void UpdateLine(Vector3[] path, int move, float distance, Character target)
    {
        // Clear the previous line.
        ResetLine();

        // An empty path leaves the line cleared and the marker hidden, as ResetLine left them.
        if (path.Length > 0)
        {
            // Only a distance strictly greater than move counts as a run. Example: with move 4, a
            // distance of 4 draws a move line and 4.5 draws a run line.
            Color color = distance > move ? RunColor : MoveColor;
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;

            lineRenderer.positionCount = path.Length;
            lineRenderer.material = distance > move ? runMaterial : moveMaterial;
            
            for (int i = 0; i < path.Length; i++)
            {
                lineRenderer.SetPosition(i, path[i]);
            }

            // Set position of guide.
            Vector3 position = new Vector3(path[path.Length - 1].x, path[path.Length - 1].y + 0.25f, path[path.Length - 1].z);
            // The cover check uses the end point raised by 0.25, the same point the marker is
            // placed at.
            bool inCover = Map.PointInCover(position);
            moveIndicator.transform.position = position;
            // The shield is shown only when the end point is in cover and there is no target.
            moveIndicator.Init(distance > move, inCover && target == null);
            moveIndicator.gameObject.SetActive(true);
        }
    }

    public static float GetLength(List<Vector3> path)
    {
        return GetLength(path.ToArray());
    }

    /// <summary>
    /// Adds up segment lengths with y ignored. Example: (0,0,0) to (3,5,4) counts as 5. A path with
    /// fewer than two points gives 0.
    /// </summary>
    public static float GetLength(Vector3[] path)
    {
        float length = 0;
        for (int i = 0; i < path.Length; i++)
        {
            if (i + 1 < path.Length)
            {
                float dist = Vector3.Distance(
                    new Vector3(path[i].x, 0, path[i].z),
                    new Vector3(path[i + 1].x, 0, path[i + 1].z));
                length += dist;
            }
        }
        return length;
    }
}

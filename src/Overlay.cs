/*
 * Gives the world-space corners of the area rectangle as min and max, and hands out the result
 * display.
 */
using UnityEngine;

public class Overlay : MonoBehaviour
{
	public GameObject area;
	public GameObject mapInfoGroup;
	public GameResultDisplay resultGroup;

	public Vector2 GetMin ()
	{
		RectTransform rect = area.GetComponent<RectTransform>();
		Vector3[] corners = new Vector3[4];
		rect.GetWorldCorners(corners);
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is the
		// minimum and index 2 the maximum.
		return new Vector2(corners[0].x, corners[0].y);
	}

	public Vector2 GetMax ()
	{
		RectTransform rect = area.GetComponent<RectTransform>();
		Vector3[] corners = new Vector3[4];
		rect.GetWorldCorners(corners);
		return new Vector2(corners[2].x, corners[2].y);
	}

	public GameResultDisplay GetResultDisplay ()
	{
		return resultGroup;
	}
}

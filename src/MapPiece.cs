/*
 * Swaps a piece's visual renderer for an outline renderer on its own object, which Awake hides.
 */
using UnityEngine;

public class MapPiece : MonoBehaviour
{
	public MeshRenderer visual;
	private MeshRenderer outline;
	/// <summary>
	/// Hide and Show check this field, not the inherited Behaviour.enabled it hides by name.
	/// </summary>
	public bool enabled = true;

	void Awake()
	{
		outline = GetComponent<MeshRenderer>();
		if( outline )
		{
		    outline.enabled = false;
		}
	}

	public void Hide()
	{
	    if( !enabled )
            return;

		if( visual )
		{
			visual.enabled = false;
		}
		// give clearer indication of wall
		if( outline )
		{
			outline.enabled = true;
		}
	}

	public void Show()
	{
	    if( !enabled )
            return;
		if( visual )
		{
			visual.enabled = true;
		}
		if( outline )
		{
			outline.enabled = false;
		}
	}
}

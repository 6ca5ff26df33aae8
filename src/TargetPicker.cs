/*
 * Turns pointer input into a grid target for the local player. A press on the active character or
 * a Move-layer collider starts a drag; dragging and release raycast against mask and call
 * Player.Pick when the grid cell changes. Handlers do nothing while the player is not active.
 */
using UnityEngine;

public class TargetPicker : MonoBehaviour
{
	public LayerMask mask;
	public LayerMask selectMask;

	[HideInInspector]
	LocalPlayer _player;
	/// <summary>
	/// Found by the Player tag on first use and cached.
	/// </summary>
	LocalPlayer Player
	{
		get {
			if(_player == null)
				_player = GameObject.FindGameObjectWithTag("Player").GetComponent<LocalPlayer>();
			
			return _player;
		}
	}

	/// <summary>
	/// Last cell sent to Pick; UpdateTargetPosition calls Pick only when the new cell differs.
	/// </summary>
	Vector3 position;
	Vector3 gridPos = new Vector3();
	bool dragMove = false;

	public bool OnDrag(Vector3 inputPosition)
	{
		if(!Player.ActivePlayer)
			return false;
		
		if(dragMove == true)
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(inputPosition);
			// The hit only gates the update; UpdateTargetPosition casts again from
			// Input.mousePosition, not inputPosition.
			if(Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
			{
				UpdateTargetPosition();
			}
			return true;
		}
		return false;
	}

	public void OnPointerDown(Vector3 inputPosition)
	{
		if(!Player.ActivePlayer)
			return;

		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(inputPosition);
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, selectMask))
		{
			if(hit.collider.gameObject == Player.ActiveCharacter.gameObject ||
			   hit.collider.gameObject.layer == LayerMask.NameToLayer("Move"))
			   dragMove = true;
		}
	}

	public void OnPointerUp(Vector3 inputPosition)
	{
		if(!Player.ActivePlayer)
			return;

		UpdateTargetPosition();
		// Cleared after the final pick so the next gesture compares against zero instead of the
		// old cell.
		gridPos = Vector3.zero;
		position = Vector3.zero;
		dragMove = false;
	}
		
	public void UpdateTargetPosition()
	{
		Collider c = null;
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
		{
			Vector3 point = hit.point;

			// A Player-layer hit targets that character's own position and passes its collider to
			// Pick; other hits pass null.
			if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				Character character = hit.collider.gameObject.GetComponent<Character>();
				gridPos = character.position;
				c = hit.collider;
			}
			else
				gridPos = Grid.GridPosition(point);

			if(gridPos != position)
			{
				position = gridPos;
				Player.Pick(c, position);
			}
		}
	}
}

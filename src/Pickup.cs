/*
 * A collectible that a ready Character picks up on trigger contact, holding a gold amount and a
 * list of item names, with an optional UI marker and particle emitter. Collecting hides it:
 * persistent pickups stay in the scene with collider off and greyed materials, others are
 * deactivated. Static Spawn loads a prefab by name, parents it to the Map object and may place it
 * at a random free navmesh point; Respawn re-places an existing pickup. Free points are tracked in
 * a static list shared by all pickups and cleared only by Reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Pickup : MonoBehaviour
{
	public string type;
	public bool persistent;
	public int gold;
	public AudioClip clip;
	public GameObject markerPrefab;
	public GameObject particlePrefab;
	public GameObject collectEffectPrefab;
	public List<string> contents = new List<string>();

	private GameObject marker;
	private GameObject emitter;

	/// <summary>
	/// Without this, positions from an earlier round stay blocked for later placements.
	/// </summary>
	public static void Reset()
	{
		usedPositions.Clear();
	}

	private void Awake()
	{
		if(markerPrefab)
		{
			// The marker is parented to the canvas and starts hidden until SetActive(true) moves
			// it to the pickup.
			GameObject canvas = GameObject.Find("HighlightCanvas");
			marker = GameObject.Instantiate(markerPrefab);
			marker.transform.SetParent(canvas.transform, false);
			marker.SetActive(false);
		}

		if(particlePrefab)
		{
			emitter = GameObject.Instantiate(particlePrefab);
			emitter.transform.SetParent(transform, false);
			emitter.name = particlePrefab.name;
		}
	}

	public List<string> GetContents()
	{
		return contents;
	}

	public bool Contains(string item)
	{
		return contents.Contains(item);
	}

	public int ItemCount(string item)
	{
		int result = 0;

		for(int i = 0; i < contents.Count; i++)
		{
			if(contents[i] == item) result++;
		}

		return result;
	}

	public void AddToContents(string item)
	{
		contents.Add(item);
	}

	private void SetActive(bool value)
	{
		if(marker)
		{
			marker.transform.position = transform.position;
			marker.SetActive(value);
		}

		if(emitter)
		{
			emitter.SetActive(value);
		}

		if(persistent)
		{
			Collider collider = GetComponent<Collider>();
			collider.enabled = value;

			MeshRenderer renderer = transform.GetComponentInChildren<MeshRenderer>();

			for(int i = 0; i < renderer.materials.Length; i++)
			{
				// Reading renderer.materials gives per-renderer material instances, so greying one
				// pickup does not tint others; 1 when hidden, 0 when shown.
				renderer.materials[i].SetFloat("_GreyscaleFactor", (!value) ? 1f : 0f);
			}
		}
		else
		{
			// Deactivating the whole object also disables its trigger and child emitter.
			gameObject.SetActive(value);
		}
	}

	public void OnTriggerEnter(Collider other)
	{
		Character character = other.gameObject.GetComponent<Character>();
		GameObject battleObject = GameObject.FindGameObjectWithTag("BattleController");
		BattleController battle = battleObject ? battleObject.GetComponent<BattleController>() : null;

		// Without a battle object the pickup is still collected, but PickupCollected is skipped.
		if(battle && battle.GetState() == GameState.GameOver) return;

		if(character != null && character.Ready)
		{
			// Hiding first turns off the collider or object, so a later trigger cannot collect it
			// again.
			SetActive(false);
			character.AddCollectedItem(this);
			TrackManager.PlaySoundEffect(clip);

			if(collectEffectPrefab)
			{
				GameObject effect = GameObject.Instantiate(collectEffectPrefab);
				// Adds to the prefab's own position, so that position acts as an offset from the
				// pickup.
				effect.transform.position += transform.position;
			}

			if(battle != null)
			{
				battle.PickupCollected(this, character);
			}
		}
	}

	public static Pickup Spawn(string item, Vector3 position, Quaternion rotation)
	{
		GameObject map = GameObject.FindGameObjectWithTag("Map");
		GameObject pickupObject = GameObject.Instantiate(Resources.Load("Prefabs/Pickups/" + item)) as GameObject;
		Pickup pickup = pickupObject.GetComponent<Pickup>();
		pickupObject.transform.SetParent(map.transform, false);
		pickupObject.transform.position = position;
		pickupObject.transform.rotation = rotation;
		pickup.SetActive(true);
		return pickup;
	}

	public static Pickup Spawn(string item, Vector3 position, float range)
	{
		GameObject map = GameObject.FindGameObjectWithTag("Map");
		GameObject pickupObject = GameObject.Instantiate(Resources.Load("Prefabs/Pickups/" + item)) as GameObject;
		Pickup pickup = pickupObject.GetComponent<Pickup>();

		Vector3 result = position;
		float rotationY = 0f;

		GameRandom rng = Scenario.Instance.GetRNG();
		// Picks one of four quarter-turn yaw angles.
		int roll = rng.Range(0, 4);

		switch(roll)
		{
			case 0:
				rotationY = 0f;
				break;
			case 1:
				rotationY = 90f;
				break;
			case 2:
				rotationY = 180f;
				break;
			case 3:
				rotationY = -90f;
				break;
		}

		// With range 0 or less the pickup sits exactly at position, and that spot is not recorded
		// as used.
		if(range > 0f)
		{
			bool success = false;
			int tries = 0;

			// Loops until a free spot is found, for up to ten searches. If every nearby navmesh
			// point is already used, the pickup stays at the given position.
			while(!success && tries++ < 10)
			{
				success = RandomPointInSphere(position, range, out result);
			}
		}

		pickupObject.transform.SetParent(map.transform, false);
		pickupObject.transform.position = result;
		pickupObject.transform.localRotation = Quaternion.AngleAxis(rotationY, Vector3.up);
		pickup.SetActive(true);

		return pickup;
	}

	public static void Respawn(Pickup pickup, Vector3 position, float range)
	{
		Vector3 result = Vector3.zero;
		bool success = false;
		int tries = 0;

		// Failed searches leave result at position; the pickup's previous spot stays in
		// usedPositions.
		while(!success && tries++ < 10)
		{
			success = RandomPointInSphere(position, range, out result);
		}

		pickup.transform.position = result;
		pickup.SetActive(true);
	}

	/// <summary>
	/// Tries up to 30 random points snapped to the grid, accepting the navmesh point within 1 unit
	/// that is not yet used. An exact Vector3 match decides "used". On failure the result is the
	/// centre.
	/// </summary>
	private static bool RandomPointInSphere(Vector3 centre, float range, out Vector3 result)
	{
		GameRandom rng = Scenario.Instance.GetRNG();
		int count = 0;

		while(count < 30)
		{
			Vector3 cast = centre + rng.InsideUnitSphere() * range;
			cast = Grid.GridPosition(cast);
			NavMeshHit hit = new NavMeshHit();

			if(NavMesh.SamplePosition(cast, out hit, 1f, NavMesh.AllAreas) && !usedPositions.Contains(hit.position))
			{
				result = hit.position;
				usedPositions.Add(result);
				return true;
			}

			count++;
		}

		result = centre;
		return false;
	}

	/// <summary>
	/// Grows by one entry per successful placement until Reset.
	/// </summary>
	private static List<Vector3> usedPositions = new List<Vector3>();
}

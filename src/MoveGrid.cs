/*
 * Builds, over several frames, a list of standing cells around a character on a 2-unit grid, then
 * answers placement queries from that list. BuildMoveList casts down at each grid point within the
 * character's run distance and adds one pooled cell for every ground hit. Cells the character can
 * reach by a complete navmesh path no longer than run get a positive weight and their path length.
 * FindCell, GetFleePosition, GetChargePosition and LimitPath all read the shared moveList, so they
 * reflect the latest build.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.AI;

public class MoveGrid : MonoBehaviour
{
	public const float COVER_WEIGHT = 1f;
	public const float DISTANCE_WEIGHT = 0.5f;
	public const float DISTANCE_DEFENCE_WEIGHT = 0.1f;
	public const float RANGED_WEIGHT = 10f;

	private NavMeshHit hit;
	/// <summary>
	/// Returned by reference from GetMoveList, so callers see it cleared and refilled by every
	/// build.
	/// </summary>
	private List<MoveCell> moveList = new List<MoveCell>();
	private ObjectPool<MoveCell> objectPool;
	private BattleController battleController;
	private Ruleset ruleset;

	private void Awake()
	{
		objectPool = new ObjectPool<MoveCell>(225);
	}

	private MoveCell GetCell()
	{
		return objectPool.Get();
	}

	public List<MoveCell> GetMoveList()
	{
		return moveList;
	}

	public IEnumerator BuildMoveList(Character character)
	{
		// Controller and ruleset are looked up on the first build only; GetChargePosition uses
		// ruleset, so it needs a build on this grid first.
		if(!battleController)
		{
			GameObject battleObject = GameObject.FindGameObjectWithTag("BattleController");
			battleController = battleObject.GetComponent<BattleController>();
			ruleset = battleObject.GetComponent<Ruleset>();
		}

		DateTime startTime = DateTime.Now;
		objectPool.Reset();
		moveList.Clear();
		List<RaycastHit> terrainHits = new List<RaycastHit>();

		int count = 0;

		Vector3 origin = character.position;
		int run = character.GetRun();

		// Grid square spans origin ± run in steps of 2; e.g. run 5 at origin x 0 gives x = -5, -3,
		// -1, 1, 3, 5, and the circle test below trims the corners.
		float x0 = origin.x - run;
		float z0 = origin.z - run;

		for(float x = x0; x <= origin.x + run; x += 2f)
		{
			for(float z = z0; z <= origin.z + run; z += 2f)
			{
				if(run >= Vector3.Distance(origin, new Vector3(x, origin.y, z)))
				{
					terrainHits.Clear();
					// Rays start at height 50 and reach 50 units down on the Ground layer;
					// RaycastAll returns hits unordered, so they are sorted topmost first, and
					// stacked surfaces give several cells at one x,z.
					terrainHits.AddRange(Physics.RaycastAll(new Ray(new Vector3(x, 50f, z), Vector3.down), 50f, LayerMask.GetMask("Ground")));
					terrainHits.Sort(delegate(RaycastHit a, RaycastHit b) {
						return a.distance.CompareTo(b.distance);
					});

					for(int i = 0; i < terrainHits.Count; i++)
					{
						MoveCell cell = GetCell();
						RaycastHit terrainHit = terrainHits[i];
						// Pooled cells can carry earlier data, so actions, weight and length are
						// reset; length MaxValue marks unreachable.
						cell.actions.Clear();

						cell.position.x = x;
						cell.position.y = terrainHit.point.y;
						cell.position.z = z;

						cell.weight = 0f;
						cell.length = float.MaxValue;

						// Added before the navmesh checks, so unreachable cells stay in the list
						// with weight 0.
						moveList.Add(cell);

						if(NavMesh.SamplePosition(new Vector3(cell.position.x, terrainHit.point.y, cell.position.z), out hit, 0.5f, NavMesh.AllAreas))
						{
							cell.position.y = hit.position.y;

							// The navmesh point must lie within 0.1 horizontal units of the grid
							// point, or the cell keeps weight 0.
							if(DISTANCE_DEFENCE_WEIGHT < Vector2.Distance(new Vector2(cell.position.x, cell.position.z), new Vector2(hit.position.x, hit.position.z)))
							{
								continue;
							}

							NavMeshPath path = new NavMeshPath();
							if(character.NavAgent.CalculatePath(cell.position, path))
							{
								count++;

								// Yields a frame every tenth calculated path; after resuming, a
								// finished game clears the list and stops the build.
								if(count % 10 == 0)
								{
									yield return null;

									if(battleController.IsGameOver())
									{
										objectPool.Reset();
										moveList.Clear();
										yield break;
									}
								}

								if(path.status == NavMeshPathStatus.PathComplete)
								{
									cell.length = MoveLine.GetLength(path.corners);

									// Only paths no longer than run get weight; e.g. run 6 and
									// length 7.2 keep the length but weight 0.
									if(run >= cell.length)
									{
										cell.weight = MoveGrid.COVER_WEIGHT;
									}
								}
							}
						}
					}
				}
			}
		}

		TimeSpan elapsed = DateTime.Now - startTime;
		Debug.Log("pathCount: " + count + " buildMoveGridTime: " + (elapsed.Seconds * 1000 + elapsed.Milliseconds));
	}

	/// <summary>
	/// Linear nearest-cell search; strict less-than keeps the first of equal distances, and it
	/// returns null when the list is empty or, with onlyPositive, no weighted cell exists.
	/// </summary>
	public MoveCell FindCell(Vector3 position, bool onlyPositive = false)
	{
		MoveCell result = null;
		float distance = float.MaxValue;

		for(int i = 0; i < moveList.Count; i++)
		{
			float dist = Vector3.Distance(position, moveList[i].position);
			bool validCell = (onlyPositive) ? moveList[i].weight > 0f : true;

			if(dist < distance && validCell)
			{
				distance = dist;
				result = moveList[i];
			}
		}

		return result;
	}

	/// <summary>
	/// Scores every weighted cell by its mean distance to all opponents and returns the farthest;
	/// false when no cell has weight.
	/// </summary>
	public bool GetFleePosition(Character character, Character[] opponents, ref Vector3 result)
	{
		List<FleePoint> fleePoints = new List<FleePoint>();

		for(int i = 0; i < moveList.Count; i++)
		{
			MoveCell cell = moveList[i];

			if(cell.weight > 0f)
			{
				FleePoint fleePoint = new FleePoint();
				fleePoint.position = cell.position;
				float dist = 0f;

				for(int j = 0; j < opponents.Length; j++)
				{
					dist += Vector3.Distance(cell.position, opponents[j].position);
				}
				dist /= opponents.Length;

				fleePoint.score = dist;
				fleePoints.Add(fleePoint);
			}
		}

		// Negated comparison sorts descending, so index 0 has the highest score.
		fleePoints.Sort(delegate(FleePoint a, FleePoint b) {
			return a.score.CompareTo(b.score) * -1;
		});

		if(fleePoints.Count > 0)
		{
			result = fleePoints[0].position;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Samples points spaced 2 apart around the opponent, snaps each to the nearest cell of the
	/// character's own grid, keeps weighted cells within attack range plus opponent radius that
	/// pass AttackCheck, and picks the shortest path; e.g. reach 2 runs 6 steps per axis with
	/// offsets -4 to 6.
	/// </summary>
	public bool GetChargePosition(Pathfinder pathfinder, Character character, Character opponent, ref Vector3 pos, ref float length)
	{
		if((character.availableActions & Actions.Move) != 0)
		{
			List<MoveCell> cells = new List<MoveCell>();
			float reach = character.GetReach(1f);

			for(int x = 0; x < reach * 3f; x++)
			{
				for(int y = 0; y < reach * 3f; y++)
				{
					Vector3 position = opponent.position;
					position.x += -(reach * 2) + x * 2;
					position.z += -(reach * 2) + y * 2;

					MoveCell moveCell = character.player.moveGrid.FindCell(position);

					if(moveCell != null && moveCell.weight > 0f)
					{
						float distance = Vector3.Distance(opponent.position, moveCell.position);

						if(distance <= character.GetAttackRange() + opponent.GetRadius() &&
							this.ruleset.AttackCheck(moveCell.position, opponent.position, 1.5f, 1.5f))
						{
							cells.Add(moveCell);
						}
					}
				}
			}

			if(cells.Count > 0)
			{
				cells.Sort(delegate(MoveCell a, MoveCell b) {
					return a.length.CompareTo(b.length);
				});

				pos = cells[0].position;
				length = cells[0].length;

				return true;
			}
		}

		return false;
	}

	private void OnDrawGizmos()
	{
		for(int i = 0; i < moveList.Count; i++)
		{
			float weight = moveList[i].weight;
			Color color = Color.red;
				
			if(weight > DISTANCE_WEIGHT) color = Color.green;
			else if(weight > 0f) color = Color.yellow;

			Gizmos.color = color;
			Gizmos.DrawCube(moveList[i].position, new Vector3(2f, DISTANCE_DEFENCE_WEIGHT, 2f));
		}
	}

	/// <summary>
	/// Cuts a path at a horizontal length limit and snaps its end to the nearest weighted cell;
	/// e.g. points x 0, 4, 10 with limit 6 move the third point to x 6.
	/// </summary>
	public Vector3[] LimitPath(Vector3[] path, float limit) 
	{
		List<Vector3> trimPaths = new List<Vector3>(path);
		int trimIndex = trimPaths.Count;
		float lengthLimit = limit;
		float lengthCounter = 0;

		for(int i = 0 ; i < trimPaths.Count ; i++)
		{
			if(i + 1 < trimPaths.Count)
			{
				// Length counts only x and z, but the lerp below also interpolates height.
				float deltaLength = Vector3.Distance(new Vector3(trimPaths[i].x, 0, trimPaths[i].z), new Vector3(trimPaths[i+1].x, 0, trimPaths[i+1].z));

				if (lengthCounter + deltaLength >= lengthLimit) 
				{
					float deltaAtLimit = lengthLimit - lengthCounter;
					float lerpAtLimit = deltaAtLimit/deltaLength;
					Vector3 posAtLimit = Vector3.Lerp(trimPaths[i], trimPaths[i+1], lerpAtLimit);
					trimPaths[i+1] = posAtLimit;
					trimIndex = i+1;
					break;
				}
				else
				{
					lengthCounter += deltaLength;
				}
			}
		}

		//destroy rest of path
		if(trimIndex < trimPaths.Count)
		{
			// Keeps points up to and including trimIndex; when the limit is never reached,
			// trimIndex equals Count and nothing is removed.
			trimPaths.RemoveRange(trimIndex+1, trimPaths.Count-(trimIndex+1));
		}

		// If no weighted cell exists the end point stays where the trim left it.
		MoveCell movecell = FindCell(trimPaths[trimPaths.Count-1], true);

		if(movecell != null)
		{
			trimPaths[trimPaths.Count-1] = movecell.position;
		}

		return trimPaths.ToArray();
	}
}

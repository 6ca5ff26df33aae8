/*
 * Sets up a battle map: Awake creates the ghost checker, creates a game camera if none exists,
 * caches tagged Spawn and Edge components and hides child objectives; Start creates a
 * BattleController if needed. GetSpawn picks a strategy by Scenario.Instance.type and draws from
 * the scenario's RNG; the pair strategies share defenderSpawn, so the first call fixes one side
 * and later calls derive the other. Static cover tests sweep spheres against Ground and Obstacles,
 * and HideMapPieces swaps MapGhost materials on pieces hit by a box cast, restoring those no
 * longer hit.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map game area
/// Spawn points for each scenario
/// </summary>
public class Map : MonoBehaviour
{
#region VARS
    public Vector3 pickupSpawnOrigin = Vector3.zero;
    public float pickupSpawnRange = 0f;
    public GameObject streetfightObjects = null;
    public MissionData testMission = null;

    private bool showNavMeshes = false;
    private bool showCollision = false;
    private List<Spawn> spawns = new List<Spawn>();
    private bool[] used;
    private Edge[] edges;
    private Spawn defenderSpawn = null;
    private List<MapGhost> hiddenMapPieces = new List<MapGhost>();
    /// <summary>
    /// Rebuilt on each HideMapPieces call and compared with hiddenMapPieces, the set from the
    /// previous call.
    /// </summary>
    private List<MapGhost> newHidden = new List<MapGhost>();
    private GameObject ghostChecker;
    /// <summary>
    /// Cover tests start 1.75 units above the point and sweep a 0.25-radius sphere up to 2 units
    /// out to each side.
    /// </summary>
    const float coverTestHeight = 1.75f;
    const float coverTestLength = 2.0f;
    const float coverTestRadius = 0.25f;
#endregion

#region UNITY_API
    // Use this for initialization
    void Awake()
    {
        // When HideMapPieces' box cast hits this object first, that call hides nothing.
        ghostChecker = Instantiate(Resources.Load<GameObject>("GhostChecker"));

        if (null == GameObject.Find("GameCamera"))
        {
            Instantiate(Resources.Load<GameObject>("Prefabs/GameCamera"));
        }
        hiddenMapPieces.Clear();
        // find all spawn points
        var spawnObjects = GameObject.FindGameObjectsWithTag("Spawn");
        // used is sized from the same array that fills spawns, so used[i] belongs to spawns[i].
        used = new bool[spawnObjects.Length];
        for (int i = 0; i < spawnObjects.Length; i++)
        {
            spawns.Add(spawnObjects[i].GetComponent<Spawn>());
        }
        // find map rim edges
        var edgeObjects = GameObject.FindGameObjectsWithTag("Edge");
        edges = new Edge[edgeObjects.Length];
        for (int i = 0; i < edges.Length; i++)
        {
            edges[i] = edgeObjects[i].GetComponent<Edge>();
        }

        // setup objectives
        Component[] components = gameObject.GetComponentsInChildren(typeof(Objective), true);
        // Objectives in inactive children are included too, and every one starts hidden.
        for (int i = 0; i < components.Length; i++)
        {
            Objective objective = (Objective)components[i];
            objective.SetVisible(false);
        }
    }

    void Start()
    {
        LoadBattleController();
    }
#endregion

#region PUBLIC_API
    /// <summary>
    /// load the BattleController
    /// </summary>
    void LoadBattleController()
    {
        var battleControllerObject = GameObject.FindGameObjectWithTag("BattleController");
        // A new BattleController is loaded from Resources when none is found or the found one is
        // inactive.
        if (battleControllerObject == null || battleControllerObject.activeSelf == false)
        {
            Object.Instantiate((GameObject)Resources.Load("BattleController"));
        }
    }
    
    /// <summary>
    /// test if a point is in cover
    /// </summary>
    /// <param name="point"></param>
    /// <returns>returns true if point is in cover</returns>
    public static bool PointInCover(Vector3 point)
    {
        // Casts along +z, -z, -x and +x and returns at the first hit, so a blocker at the test
        // height on any one side counts as cover.
        var dirs = new Vector3[]{
            Vector3.forward,
            Vector3.back,
            Vector3.left,
            Vector3.right };
        for (int i = 0; i < dirs.Length; i++)
        {
            Debug.DrawRay(point + new Vector3(0, coverTestHeight, 0), dirs[i]);
            if (Physics.SphereCast(new Ray(point + new Vector3(0, coverTestHeight, 0), dirs[i]), coverTestRadius, coverTestLength, LayerMask.GetMask("Ground", "Obstacles")))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// test if a point is in cover and get the cover planes
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public static Plane[] GetCoverPlanes(Vector3 point)
    {
        var planes = new List<Plane>();
        var dirs = new Vector3[]{
            Vector3.forward,
            Vector3.back,
            Vector3.left,
            Vector3.right };
        for (int i = 0; i < dirs.Length; i++)
        {
            Debug.DrawRay(point + new Vector3(0, coverTestHeight, 0), dirs[i]);
            RaycastHit hit;
            if (Physics.SphereCast(new Ray(point + new Vector3(0, coverTestHeight, 0), dirs[i]), coverTestRadius, out hit, coverTestLength, LayerMask.GetMask("Ground", "Obstacles")))
            {
                // Each plane has the cast direction as its normal and passes through the hit
                // point, so the result holds zero to four planes; a wall 1 unit along +z gives a
                // plane with normal forward through that contact point.
                planes.Add(new Plane(dirs[i], hit.point));
            }
        }
        return planes.ToArray();
    }
    
    /// <summary>
    /// Get all spawns for scenario
    /// </summary>
    private List<Spawn> GetSpawnsForScenario(ScenarioType type)
    {
        // availableScenarios is a bit mask; a spawn qualifies when it shares any bit with type.
        return spawns.FindAll(x => (x.availableScenarios & type) != 0);
    }

    /// <summary>
    /// Get spawn for scenario
    /// </summary>
    public Spawn GetSpawnForScenario(ScenarioType type, bool defender)
    {
        // Returns the first match in spawn order, or null when none match.
        return spawns.Find(x => (x.availableScenarios & type) != 0 && x.defender == defender);
    }

    public Spawn GetSpawn()
    {
        // Only SurpriseAttack and DefendTheFind use the defender strategy; unlisted types fall
        // back to RandomSpawn.
        switch (Scenario.Instance.type)
        {
            case ScenarioType.StreetFight:
                return RandomSpawnPair();
            case ScenarioType.HiddenTreasure:
                return RandomSpawnPair();
            case ScenarioType.WyrdstoneHunt:
                return RandomSpawnPair();
            case ScenarioType.Occupy:
                return RandomSpawnPair();
            case ScenarioType.Skirmish:
                return RandomSpawnPair();
            case ScenarioType.Breakthrough:
                return RandomSpawnPair();
            case ScenarioType.SurpriseAttack:
                return DefenderRandomSpawnPair();
            case ScenarioType.ChanceEncounter:
                return RandomSpawnPair();
            case ScenarioType.DefendTheFind:
                return DefenderRandomSpawnPair();
            default:
                return RandomSpawn();
        }
    }

    /// <summary>
    /// Get two spawns for this area based on scenario type
    /// </summary>
    private Spawn RandomSpawnPair()
    {
        // The first call picks a random candidate and stores it in defenderSpawn; every later call
        // returns that spawn's oppositeSpawn.
        if (defenderSpawn != null)
        {
            return defenderSpawn.oppositeSpawn;
        }
        var candidates = GetSpawnsForScenario(Scenario.Instance.type);
        int i = Scenario.Instance.GetRNG().Range(0, candidates.Count);
        defenderSpawn = candidates[i];
        return defenderSpawn;
    }

    /// <summary>
    /// Get two spawns for this area but ensure attacker spawns in scenarios with defenders
    /// </summary>
    private Spawn DefenderRandomSpawnPair()
    {
        var type = Scenario.Instance.type;

        // Once a defender spawn is fixed, candidates are redrawn until one differs from it, so the
        // second side never shares the defender's spawn.
        if (defenderSpawn != null)
        {
            var candidates = GetSpawnsForScenario(type);
            int i = Scenario.Instance.GetRNG().Range(0, candidates.Count);
            var spawn = candidates[i];
            while (spawn == defenderSpawn)
            {
                i = Scenario.Instance.GetRNG().Range(0, candidates.Count);
                spawn = candidates[i];
            }
            return spawn;
        }

        // The first call draws only from spawns flagged defender that suit the scenario, and
        // records the result for later calls.
        var defenderSpawns = spawns.FindAll(x => x.defender == true && (x.availableScenarios & type) != 0);
        int index = Scenario.Instance.GetRNG().Range(0, defenderSpawns.Count);
        defenderSpawn = defenderSpawns[index];
        return defenderSpawn;
    }

    private Spawn RandomSpawn()
    {
        // Redraws until it lands on an index not yet marked used, then marks it, so no spawn is
        // returned twice by this method.
        int index = Scenario.Instance.GetRNG().Range(0, spawns.Count);
        while (used[index] == true)
        {
            index = Scenario.Instance.GetRNG().Range(0, spawns.Count);
        }
        used[index] = true;
        return spawns[index];
    }

    public void ToggleNavMeshes()
    {
        // Every NavMesh-tagged renderer is set to the new flag rather than flipped, so all end in
        // one state; ToggleCollision does the same for MapCollision.
        showNavMeshes = !showNavMeshes;
        var objs = GameObject.FindGameObjectsWithTag("NavMesh");
        for (int i = 0; i < objs.Length; i++)
        {
            var meshRenderer = objs[i].GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = showNavMeshes;
            }
        }
    }

    public void ToggleCollision()
    {
        showCollision = !showCollision;
        var objs = GameObject.FindGameObjectsWithTag("MapCollision");
        for (int i = 0; i < objs.Length; i++)
        {
            var meshRenderer = objs[i].GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = showCollision;
            }
        }
    }

    public void FillBlocks()
    {
    }

    /// <summary>
    /// Find the closest map edge to the given position
    /// </summary>
    public Edge FindNearestEdge(Vector3 position)
    {
        // Linear scan by straight-line distance to each edge's transform; with no edges it returns
        // null.
        Edge closest = null;
        float distance = float.MaxValue;
        for (int i = 0; i < edges.Length; i++)
        {
            float dist = Vector3.Distance(edges[i].transform.position, position);
            if (dist < distance)
            {
                distance = dist;
                closest = edges[i];
            }
        }
        return closest;
    }

    public void UpdateGhostChecker(Vector3 pos)
    {
        // Moving the checker changes what HideMapPieces finds as its nearest hit.
        ghostChecker.transform.position = pos;
    }

    /// <summary>
    /// Ghost map pieces that lie between the origin and the target so warriors stay visible
    /// </summary>
    public void HideMapPieces(Vector3 origin, Vector3 direction, Quaternion orientation, float distance, LayerMask mask)
    {
        newHidden.Clear();
        // The cast box is 4 by 4 units across and flat along its local z axis.
        Vector3 halfExtents = new Vector3(2, 2, 0.0f);
        bool hit = false;
        var hits = new List<RaycastHit>();
        var distanceComparer = new DistanceComparer();
        hits.AddRange(Physics.BoxCastAll(origin, halfExtents, direction.normalized, orientation, distance, mask));
        if (hits.Count > 0)
        {
            hit = true;
            // After sorting with DistanceComparer, only the first hit decides whether anything is
            // hidden; if it is the ghost checker, this call hides nothing.
            hits.Sort(distanceComparer);
            if (hits[0].collider.gameObject != ghostChecker)
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    // A collider's own enabled MapGhost is used; otherwise the MapGhost on its
                    // parent MapLayer, so one hit collider ghosts the whole layer.
                    var piece = hits[i].collider.GetComponent<MapGhost>();
                    if (piece && piece.enabled)
                    {
                        newHidden.Add(piece);
                        piece.Hide();
                    }
                    else
                    {
                        var layer = hits[i].collider.GetComponentInParent<MapLayer>();
                        if (layer)
                        {
                            piece = layer.GetComponent<MapGhost>();
                            if (piece && piece.enabled)
                            {
                                newHidden.Add(piece);
                                piece.Hide();
                            }
                        }
                    }
                }
            }
        }
        Debug.DrawRay(origin, direction, hit ? Color.green : Color.red);
        ExtDebug.DrawBoxCastBox(origin, halfExtents, orientation, direction, distance, Color.blue);

        // Pieces hidden last call but not hit now are shown again; pieces hit both times stay
        // hidden, and hiddenMapPieces becomes this call's set.
        for (int i = 0; i < hiddenMapPieces.Count; i++)
        {
            if (!newHidden.Contains(hiddenMapPieces[i]))
            {
                hiddenMapPieces[i].Show();
            }
        }
        hiddenMapPieces.Clear();
        hiddenMapPieces.AddRange(newHidden);
    }
    
    /// <summary>
    /// show or hide street fight objects (containers)
    /// </summary>
    public void ToggleStreetfightObjects(ScenarioType type)
    {
        if (streetfightObjects)
        {
            // The objects are active only for StreetFight and inactive for every other type.
            streetfightObjects.SetActive(type == ScenarioType.StreetFight ? true : false);
        }
    }

    public static void FitColliderToChildren(GameObject parentObject)
    {
        BoxCollider boxCollider = parentObject.GetComponent<BoxCollider>();
        if (boxCollider == null)
        {
            boxCollider = parentObject.AddComponent<BoxCollider>();
        }
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
        bool hasBounds = false;
        // Bounds start from the first active child renderer and grow to enclose the rest; inactive
        // renderers are skipped.
        Renderer[] renderers = parentObject.GetComponentsInChildren<Renderer>(false);
        foreach (Renderer renderer in renderers)
        {
            if (hasBounds)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            else
            {
                bounds = renderer.bounds;
                hasBounds = true;
            }
        }
        if (hasBounds)
        {
            // The centre is the world-space offset of the combined bounds from the parent's
            // position; the size is the bounds' world size.
            boxCollider.center = bounds.center - parentObject.transform.position;
            boxCollider.size = bounds.size;
        }
        else
        {
            // With no active renderers, the collider collapses to zero centre and size.
            boxCollider.size = boxCollider.center = Vector3.zero;
            boxCollider.size = Vector3.zero;
        }
    }
#endregion

#region DEBUG_ONLY
    /// <summary>
    /// Shows the pickup spawn area as a yellow wire sphere in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(pickupSpawnOrigin, pickupSpawnRange);
    }
#endregion
}

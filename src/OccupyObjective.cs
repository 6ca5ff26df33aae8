/*
 * Marks a circular occupy area with a LineRenderer polygon and a child particle system, both shown
 * or hidden by SetVisible. The outline is rebuilt whenever radius changes, checked in Start and
 * each Update. CharacterInRadius tests a character's capsule collider against a sphere of the same
 * radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class OccupyObjective : Objective
{
    public OccupyObjective()
    {
    }

    public int segments = 4;
    private float currentRadius;

    public float radius;
    private LineRenderer lineRenderer;
    private ParticleSystem particles;

    void OnEnable()
    {
        UpdateLine();
    }

    void GetRefs()
    {
        if (!particles)
        {
            particles = GetComponentInChildren<ParticleSystem>(true);
        }
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
    }

    void Awake()
    {
        GetRefs();
    }

    // Use this for initialization
    void Start()
    {
        particles.gameObject.SetActive(draw);
        lineRenderer.enabled = draw;
        // currentRadius starts at 0, so any non-zero radius redraws here and sets the particle
        // shape radius; later changes in Update redraw only the line.
        if (currentRadius != radius)
        {
            currentRadius = radius;
            UpdateLine();
            var p = particles.shape;
            p.radius = radius;
        }
    }


    void Update()
    {
        if (currentRadius != radius)
        {
            currentRadius = radius;
            UpdateLine();
        }
    }
    
    void UpdateLine()
    {
        // Places segments points evenly round the circle in XZ at the object's height, then
        // repeats the first to close it; segments 4 gives points at 0, 90, 180 and 270 degrees,
        // five positions. segments must be at least 1 for positions[0] to exist.
        float angle = 360f / segments;
        float x = 0;
        var positions = new List<Vector3>();
        for (int i = 0; i < segments; i++)
        {
            float dx = transform.position.x + radius * Mathf.Cos(x * Mathf.Deg2Rad);
            float dz = transform.position.z + radius * Mathf.Sin(x * Mathf.Deg2Rad);
            positions.Add(new Vector3(dx, transform.position.y, dz));
            x += angle;
        }
        positions.Add(positions[0]);
        lineRenderer.positionCount = positions.Count;
        lineRenderer.SetPositions(positions.ToArray());
    }

    public override void SetVisible(bool value)
    {
        base.SetVisible(value);
        // Map.Awake calls this on objectives in inactive children, whose Awake has not run, so
        // references are fetched here first.
        GetRefs();
        lineRenderer.enabled = draw;
        particles.gameObject.SetActive(draw);
    }

    /// <summary>
    /// Is target warriors position within radius of this objective
    /// </summary>
    public bool CharacterInRadius(Character character)
    {
        CapsuleCollider targetCollider = character.gameObject.GetComponent<CapsuleCollider>();
        // Only Player-layer colliders within radius of the centre are found; the character counts
        // when its own CapsuleCollider is among them.
        Collider[] hits = Physics.OverlapSphere(transform.position, radius, LayerMask.GetMask("Player"));
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i] == targetCollider)
            {
                return true;
            }
        }
        return false;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}

/*
 * Tests whether a character overlaps this box and gives random points inside it.
 */
using UnityEngine;

public class Edge : MonoBehaviour {

    BoxCollider boxCollider;

    void Awake() {
        boxCollider = GetComponent<BoxCollider>();
    }

    public bool CharacterInEdge(Character character) {
        var collider = character.gameObject.GetComponent<CapsuleCollider>();
        // Compares the axis-aligned bounds of the box and the character's capsule; the character
        // needs a CapsuleCollider.
        return boxCollider.bounds.Intersects(collider.bounds);
    }

    public Vector3 RandomPointInBounds() {
        Vector3 pos;
        Pathfinder.RandomPointInBounds(transform, boxCollider.bounds.extents, out pos);
        return pos;
    }
}

using UnityEngine;
using UnityEngine.AI;

public class Link : MonoBehaviour {

	public LinkType type;					// whether it is a jump, drop, climb, etc... used by AI to evaluate paths

	public bool overrideFacing;				// allows the character to adopt fixed rotation for this link
	public float rotation;					// specifies fixed rotation

	/// <summary>
	/// Returns null when the off-mesh link object has no Link component.
	/// </summary>
	public static Link GetLinkFromOffMesh (OffMeshLink offMesh) {
		return offMesh.gameObject.GetComponent<Link>();
	}

	public bool ApplyRotation (Transform target) {
		if (overrideFacing) {
			OffMeshLink link = this.gameObject.GetComponent<OffMeshLink> ();

			Vector3 endPosition = link.endTransform.position;

			// Keeps the target's own height so it turns only around the vertical axis toward the
			// link's end.
			target.LookAt(new Vector3(endPosition.x, target.transform.position.y, endPosition.z));
		}
		// Tells the caller whether facing was set here, so it can skip its own rotation.
		return overrideFacing;
	}
}

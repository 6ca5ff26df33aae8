using UnityEngine;

/// <summary>
/// Placeholder component with no behaviour.
/// </summary>
public class ShaderInit : MonoBehaviour {

    // Use this for initialization
    void Awake () {
    }
}

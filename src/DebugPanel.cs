using UnityEngine;

public class DebugPanel : MonoBehaviour {

	/// <summary>
	/// Flips the panel's own active state, so calling it twice returns the panel to where it
	/// started.
	/// </summary>
	public void Toggle()
	{
		gameObject.SetActive(!gameObject.activeSelf);
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

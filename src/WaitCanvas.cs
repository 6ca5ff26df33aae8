/*
 * Lazily creates one wait canvas that survives scene loads and fades it in or out; Hide before any
 * Show does nothing.
 */
using UnityEngine;

public class WaitCanvas : MonoBehaviour {
	private static GameObject instance;

	public static void Show () {
		if (!instance) {
			instance = Instantiate(Resources.Load<GameObject>("Prefabs/WaitCanvas"));
			DontDestroyOnLoad(instance);
		}

		instance.GetComponent<FadeAnim>().Show();
	}

	public static void Hide () {
		if (instance) {
			instance.GetComponent<FadeAnim>().Hide();
		}
	}
}

/*
 * Animates a Text counting from one integer to another over duration seconds; UpdateText stops any
 * running count before it starts a new one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CounterText : MonoBehaviour {

	public float duration = 0.1f;

	private Text textComponent;
	private Coroutine routine;

	private void Awake() {
		textComponent = GetComponent<Text>();
	}

	public void UpdateText(int start, int end) {
		if(routine!=null) {
			StopCoroutine(routine);
		}
		routine = StartCoroutine(Count(start, end));
	}

	private System.Collections.IEnumerator Count(int start, int end) {
		textComponent.text = start.ToString();
		for(float t=0; t<1; t+=Time.deltaTime / duration) {
			float val = Mathf.Lerp(start, end, t);
			int intVal = (int)val;
			textComponent.text = intVal.ToString();
			yield return null;
		}
		// The loop stops before t reaches 1, so the exact end value is written last.
		textComponent.text = end.ToString();
	}
}

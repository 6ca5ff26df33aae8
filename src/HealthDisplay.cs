/*
 * Animates a filled Image bar from the last value shown to a new health fraction over 0.25
 * seconds. Unless team colour is used, it colours the bar from red at 0 to green at 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class HealthDisplay : MonoBehaviour {

	public float offset = 1f;
	public Image healthBar;

	public bool showTeamColour;

	private Coroutine routine;
	private float lastAmount = 0;

	public void SetAmount(float amount) {
		lastAmount = amount;
	}

	public void SetColor(Color color) {
		healthBar.color = color;
	}

	public void Refresh(float amount) {
		if(routine!=null) {
			StopCoroutine(routine);
		}
		if(gameObject.activeInHierarchy) {
			routine = StartCoroutine(UpdateFill(lastAmount, amount, 0.25f));
		} else {
			// No coroutine can run while the object is inactive, so only the stored value changes,
			// and the next animated Refresh starts from it.
			SetAmount(amount);
		}
  	}

	private IEnumerator UpdateFill(float start, float end, float time) {
		for(float t=0; t<1; t+=Time.deltaTime / time) {
			float current = Mathf.Lerp(start, end, t);
			lastAmount = current;
			healthBar.fillAmount = Mathf.Lerp(0f, offset, current);
			if(!showTeamColour) {
				healthBar.color = Color.HSVToRGB(120 * current / 360.0f, 1.0f, 1.0f);
			}
			yield return null;
		}
		healthBar.fillAmount = Mathf.Lerp(0f, offset, end);
		if(!showTeamColour) {
			healthBar.color = Color.HSVToRGB(120 * end / 360.0f, 1.0f, 1.0f);
		}
		lastAmount = end;
	}
}

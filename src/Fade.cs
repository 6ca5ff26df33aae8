/*
 * Coroutines that move the alpha of a CanvasGroup, Image or Text linearly from its current value
 * to a target over roughly aTime seconds, one step per frame, then set the exact target.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

public class Fade
{
	public static IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float aValue, float aTime)
	{
		float alpha = canvasGroup.alpha;
		// t advances by the frame's share of aTime, e.g. aTime 0.5 at 0.1 s frames gives t 0, 0.2,
		// ..., 0.8; the loop exits before t reaches 1, hence the final assignment below.
		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{
			float a = Mathf.Lerp(alpha, aValue, t);
			canvasGroup.alpha = a;
			yield return null;
		}

		canvasGroup.alpha = aValue;
	}

	public static IEnumerator FadeImage(Image image, float aValue, float aTime)
	{
		Color current = image.color;
		float alpha = current.a;
		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{
			float a = Mathf.Lerp(alpha, aValue, t);
			image.color = new Color(current.r, current.g, current.b, a);
			yield return null;
		}

		image.color = new Color(current.r, current.g, current.b, aValue);
	}

	public static IEnumerator FadeText(Text text, float aValue, float aTime)
	{
		Color current = text.color;
		float alpha = current.a;
		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{
			float a = Mathf.Lerp(alpha, aValue, t);
			text.color = new Color(current.r, current.g, current.b, a);
			yield return null;
		}

		text.color = new Color(current.r, current.g, current.b, aValue);
	}
}

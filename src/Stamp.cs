/*
 * Plays a stamp animation each time the object is enabled. It plays the sound, hides the object,
 * waits for delay, then over duration fades alpha in with an ease-in while scaling from startSize
 * down to 1. It needs a CanvasGroup on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Stamp : MonoBehaviour
{
	public float duration = 1f;
	public float delay = 0.25f;
	public float startSize = 1f;

	private CanvasGroup canvasGroup;
	private Coroutine routine;
	private AudioSource audioSource;

	private void Awake()
	{
		this.canvasGroup = this.GetComponent<CanvasGroup>();
		this.audioSource = this.GetComponent<AudioSource>();
	}

	private void OnEnable()
	{
		// Stops any earlier run so re-enabling restarts the animation instead of running two at
		// once.
		if (routine != null)
			StopCoroutine(routine);
		routine = StartCoroutine(Animate());
	}

	private void OnDisable()
	{
		if (routine != null)
			StopCoroutine(routine);
	}

	public IEnumerator Animate()
	{
		if (audioSource)
			audioSource.Play();
			
		canvasGroup.alpha = 0f;

		yield return new WaitForSeconds(delay);

		float t = 0;
		while (t < 1)
		{
			float alpha = Mathf.Lerp(0f, 1f, EaseIn(t));
			float scale = Mathf.Lerp(startSize, 1f, t);

			canvasGroup.alpha = alpha;
			this.transform.localScale = new Vector3(scale, scale, scale);

			yield return null;
			// Added after the yield so the first frame draws at t = 0. At duration 1 and 60 frames
			// per second this takes about 60 frames.
			t += Time.deltaTime / duration;
		}

		// The loop exits on a frame before t reaches 1, so the final values are set exactly here.
		canvasGroup.alpha = 1f;
		this.transform.localScale = new Vector3(1f, 1f, 1f);
	}

	private float EaseIn(float t)
	{
		// Example: t = 0.5 gives 1 - cos(π/4) ≈ 0.29, so alpha rises slowly at first.
		return 1 - Mathf.Cos(t * Mathf.PI * 0.5f);
	}
}

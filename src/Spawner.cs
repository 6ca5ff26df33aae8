/*
 * Each time the object is enabled, spreads amount prefab instances over duration seconds under
 * parent, then optionally disables itself.
 */
using UnityEngine;
using System.Collections;

public class Spawner : MonoBehaviour
{
	public GameObject prefab;
	public GameObject parent;
	public float amount;
	public float duration = 1;

	public bool disableOnFinish = true;

	void OnEnable()
	{
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}
		
	IEnumerator Animate()
	{
		float spawnTime = duration / amount;
		float time = spawnTime;
		float t = 0;

		while(t < duration)
		{
			t += Time.deltaTime;
			// At most one spawn per frame: with duration 1 and amount 4 they fall after 0.25, 0.5,
			// 0.75 and 1, so a slow frame can leave fewer than amount.
			if(t > time)
			{
				time += spawnTime;
				GameObject go = Instantiate(prefab, parent.transform, false);
				go.SetActive(true);
			}
			yield return null;
		}
		if(disableOnFinish == true)
			gameObject.SetActive(false);
	}
}

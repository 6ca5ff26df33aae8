/*
 * Persistent singleton that runs coroutines for code without its own MonoBehaviour; Init must be
 * called before StartRoutine.
 */
using UnityEngine;
using System.Collections;

public class Scheduler : MonoBehaviour
{
	private static Scheduler instance;

	public static void Init()
	{
		if (instance == null)
		{
			instance = new GameObject ("Scheduler").AddComponent<Scheduler> (); 
			DontDestroyOnLoad(instance.gameObject);
		}
	}

	public static Coroutine StartRoutine(IEnumerator routine)
	{
		return instance.StartCoroutine (routine);
	}
}
